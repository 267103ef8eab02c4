namespace LanteFen;

using System;
using UnityEngine;

// Contrat entre le mod de difficulté (producteur, seul à connaître les
// coefficients) et ses consommateurs. Aucune classe du jeu n'est exposée :
// seulement un nom et un coefficient.
internal static class DifficultyApi {
    private const string NameKey = "evrivik.difficulty.name";
    private const string OresKey = "evrivik.difficulty.ores";
    private const string LevelsKey = "evrivik.difficulty.levels";
    private const string SetterKey = "evrivik.difficulty.set";

    public const string Normal = "Normal";

    /// <summary>
    /// Only the levels slot decides whether the producer is present. Publish fills it after the
    /// name and ores slots.
    /// </summary>
    public static bool Installed => AppDomain.CurrentDomain.GetData(LevelsKey) is string[];

    public static string Name {
        get {
            // Returns Normal when nothing has been published or when the getter returns null.
            return AppDomain.CurrentDomain.GetData(NameKey) is Func<string> get
                ? get() ?? Normal
                : Normal;
        }
    }

    public static float OreFactor {
        get {
            // Returns 1 (no change) when no producer has published.
            return AppDomain.CurrentDomain.GetData(OresKey) is Func<float> get ? get() : 1f;
        }
    }

    public static string[] Levels {
        get { return AppDomain.CurrentDomain.GetData(LevelsKey) as string[] ?? Array.Empty<string>(); }
    }

    // Passe par le mod producteur, qui est le seul à connaître les coefficients
    // et sait refuser un changement impossible.
    public static void Set(string level) {
        // Does nothing when no setter has been published.
        if (AppDomain.CurrentDomain.GetData(SetterKey) is Action<string> set) {
            set(level);
        }
    }

    public static void Publish(Func<string> name, Func<float> ores, string[] levels, Action<string> setter) {
        AppDomain.CurrentDomain.SetData(NameKey, name);
        AppDomain.CurrentDomain.SetData(OresKey, ores);
        AppDomain.CurrentDomain.SetData(LevelsKey, levels);
        AppDomain.CurrentDomain.SetData(SetterKey, setter);
    }

    // Un montant positif ne tombe jamais sous 1.
    public static int ScaleCount(int count, float factor) {
        // Zero and negative counts come back unchanged. 3 × 0.1 rounds to 0 and is raised to 1.
        // RoundToInt rounds half to even, so 5 × 0.5 gives 2.
        return count <= 0 ? count : Mathf.Max(1, Mathf.RoundToInt(count * factor));
    }
}
