namespace LanteFen;

using System;
using UnityEngine;

// Palettes adaptées aux déficiences de la vision des couleurs. Un mod n'adapte
// QUE les couleurs qu'il tient, en passant par ici. Palette de Wong
// (Nature Methods 2011).
//
// Redondance des états : chaque « bien / pas bien » doit AUSSI porter une
// forme, une icône ou un mot, pas seulement une couleur.
internal static class Palette {
    public const string VisionKey = "evrivik.colorblind.vision";
    public const string RedundantKey = "evrivik.colorblind.redundant";

    /// <summary>
    /// An unset slot, or a value that is not an int, means normal vision.
    /// </summary>
    public static ColorVision Vision => AppDomain.CurrentDomain.GetData(VisionKey) is int value
        ? (ColorVision)value
        : ColorVision.Normal;

    public static bool Adapted => Vision != ColorVision.Normal;

    // Mot ET son, là où la couleur ne passe pas. Par défaut oui, tant que
    // rien n'a été déclaré.
    public static bool Redundant => Adapted
        && (AppDomain.CurrentDomain.GetData(RedundantKey) is not bool on || on);

    private static readonly Color Black = C(0x000000);
    private static readonly Color Orange = C(0xE69F00), SkyBlue = C(0x56B4E9);
    private static readonly Color Green = C(0x009E73), Yellow = C(0xF0E442);
    private static readonly Color Blue = C(0x0072B2), Vermillion = C(0xD55E00);
    private static readonly Color Purple = C(0xCC79A7), White = C(0xFFFFFF);
    private static readonly Color Grey = C(0x6E6E6E);

    // Rouge et vert sont confondus dans ces deux déficiences.
    private static bool RedGreen => Vision is ColorVision.Protanopia or ColorVision.Deuteranopia;

    public static Color Good(Color usual) => Adapted ? (RedGreen ? SkyBlue : Green) : usual;
    public static Color Bad(Color usual) => Adapted ? Vermillion : usual;
    public static Color Warning(Color usual) => Adapted ? (RedGreen ? Yellow : Orange) : usual;
    public static Color Danger(Color usual) => Adapted ? (RedGreen ? Vermillion : C(0xFF2020)) : usual;
    public static Color Accent(Color usual) => Adapted ? (RedGreen ? SkyBlue : Purple) : usual;

    // Notation hexadécimale, pour les textes enrichis du jeu qui ne lisent que
    // ce format.
    public static string GoodHex(string usual = "80ff80") => Adapted ? Hex(Good(White)) : usual;
    public static string BadHex(string usual = "ff8080") => Adapted ? Hex(Bad(White)) : usual;
    public static string WarningHex(string usual = "ffcc66") => Adapted ? Hex(Warning(White)) : usual;

    // Couleur d'un minerai, avec une variante pour la tritanopie.
    public static Color Ore(ResourceType type, Color usual) {
        if (!Adapted) {
            return usual;
        }

        var tritanopia = Vision == ColorVision.Tritanopia;
        return type switch {
            ResourceType.RainbowBomb => Grey,
            ResourceType.Diamond => tritanopia ? Vermillion : Blue,
            ResourceType.Uranium => Orange,
            ResourceType.Credit => White,
            ResourceType.Redstone => tritanopia ? C(0xFFB0B0) : Yellow,
            ResourceType.Iridium => SkyBlue,
            ResourceType.Xenocrystal => tritanopia ? Blue : Purple,
            ResourceType.Pyxis => tritanopia ? C(0x7F0000) : Green,
            ResourceType.Void => tritanopia ? Black : Vermillion,
            _ => usual,
        };
    }

    // Paliers 1 à 4, au-delà la dernière couleur.
    public static Color Tier(int level, Color usual) {
        if (!Adapted || level <= 0) {
            return usual;
        }

        //   1/2/3/4 : bleu, orange, blanc, jaune / ciel, vermillon, blanc, violet.
        var palette = Vision == ColorVision.Tritanopia
            ? new[] { SkyBlue, Vermillion, White, Purple }
            : new[] { Blue, Orange, White, Yellow };
        // Level 6 is clamped to 4 and takes the last colour.
        return palette[Mathf.Clamp(level, 1, palette.Length) - 1];
    }

    // Marqueurs distincts, attribués en boucle sur 5 couleurs.
    public static Color Marker(int index, Color usual) {
        if (!Adapted) {
            return usual;
        }

        var palette = Vision == ColorVision.Tritanopia
            ? new[] { Vermillion, White, SkyBlue, C(0xFFB0B0), Green }
            : new[] { Yellow, SkyBlue, Orange, White, Purple };
        // Negative indices wrap by their absolute value: -7 gives 7 % 5 = 2.
        return palette[Math.Abs(index) % palette.Length];
    }

    // Multiplicateur de couleur pour faire clignoter les alertes quand la
    // redondance est demandée.
    public static float Blink(float speed = 3f) => Redundant
        ? 0.45f + 0.55f * Mathf.Abs(Mathf.Sin(Time.unscaledTime * speed))
        : 1f;

    // 6 caractères majuscules, sans alpha.
    public static string Hex(Color c) =>
        $"{Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255):X2}"
        + $"{Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255):X2}"
        + $"{Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255):X2}";

    /// <summary>
    /// Splits a 0xRRGGBB integer into three bytes and divides each by 255.
    /// </summary>
    private static Color C(int rgb) => new(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f);
}
