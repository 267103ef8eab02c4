namespace LanteFen;

using System;
using System.Collections.Generic;

// Enveloppe d'isolation des patchs Harmony de la suite.
//
// L'exception d'un patch est attrapée, loguée UNE fois par site fautif, et le
// jeu continue comme si ce patch n'avait rien fait.
internal static class Safe {
    /// <summary>
    /// Reported lives for the whole process, so a site that fails repeatedly with the same error is
    /// logged only once.
    /// </summary>
    private static readonly BepInEx.Logging.ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("EVRIVIK Safe");
    private static readonly HashSet<string> Reported = new();

    // postfix observateur, mise à jour d'affichage.
    public static void Run(string where, Action action) {
        try {
            action();
        } catch (Exception ex) {
            Report(where, ex);
        }
    }

    // préfixe à retour booléen : comportement jeu intact en cas d'échec.
    public static bool Prefix(string where, Func<bool> prefix) {
        try {
            return prefix();
        } catch (Exception ex) {
            Report(where, ex);
            // Returning true lets Harmony run the original method after the prefix fails.
            return true;
        }
    }

    private static void Report(string where, Exception e) {
        // The key combines site, exception type and message. The same site with a different
        // message is logged again.
        if (Reported.Add(where + e.GetType().Name + e.Message)) {
            Log.LogError($"{where} : {e.GetType().Name} : {e.Message} (ignoré, le jeu continue)\n{e.StackTrace}");
        }
    }
}
