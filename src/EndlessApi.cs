namespace LanteFen;

using System;

// Contrat entre le mod qui POSSÈDE la sauvegarde (qui connaît le vrai palier)
// et les modules de contenu (qui doivent afficher ou calculer quel palier
// appliquer).
internal static class EndlessApi {
    private const string TierKey = "evrivik.endless.tier";

    // 0 = aucun palier publié.
    public static int Tier {
        // Read through the published getter, so each access returns the producer's current value.
        get { return AppDomain.CurrentDomain.GetData(TierKey) is Func<int> get ? get() : 0; }
    }

    // Toujours le palier le plus élevé.
    public static int EffectiveTier(int saveTier) => Math.Max(saveTier, Tier);

    public static void Publish(Func<int> tier) {
        AppDomain.CurrentDomain.SetData(TierKey, tier);
    }
}
