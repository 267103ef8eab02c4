namespace LanteFen;

using System;
using UnityEngine.Localization.Settings;

// Le jeu change de langue en direct : la langue active est relue à chaque appel.
internal static class Lang {
    public static bool IsFrench {
        get {
            try {
                var code = LocalizationSettings.SelectedLocale?.Identifier.Code;
                // Matches any French locale, such as fr-FR or fr-CA. Any failure falls back to
                // English.
                return code != null && code.StartsWith("fr", StringComparison.OrdinalIgnoreCase);
            } catch (Exception) {
                return false;
            }
        }
    }

    public static string Pick(string fr, string en) => IsFrench ? fr : en;
}
