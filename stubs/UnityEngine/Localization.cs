// Substitut de Unity Localization : la langue choisie, que l'hôte pose.
namespace UnityEngine.Localization {
    public struct LocaleIdentifier {
        public LocaleIdentifier(string code) {
            Code = code;
        }

        public string Code { get; }
    }

    public class Locale {
        public LocaleIdentifier Identifier { get; set; }
    }
}

namespace UnityEngine.Localization.Settings {
    public static class LocalizationSettings {
        public static Locale SelectedLocale { get; set; }
    }
}
