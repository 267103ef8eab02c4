namespace LanteFen;

using System;

// « Jeu de base » : le mod possesseur de la sauvegarde publie la valeur ; les
// autres la lisent.
internal static class Vanilla {
    private const string Key = "evrivik.vanilla";
    /// <summary>
    /// False when the value is unset or is not a bool.
    /// </summary>
    public static bool Active => AppDomain.CurrentDomain.GetData(Key) is bool v && v;
    public static void Set(bool active) => AppDomain.CurrentDomain.SetData(Key, active);
}
