using System;
using System.IO;

namespace LanteFen;

/// <summary>
/// Emplacement des fichiers de données des mods, dans le dossier de
/// sauvegarde du jeu.
/// </summary>
internal static class SaveSlotApi
{
    private const string VersionKey = "evrivik.saveslot.version";

    /// <summary>Les fichiers des mods portent ce préfixe.</summary>
    public const string Prefix = "evrivik_";

    /// <summary>Même dossier de sauvegarde que le jeu.</summary>
    public static string Directory => GameInstance.SaveDirectory;

    /// <summary>
    /// PathOf("x.json") gives the save directory joined with "evrivik_x.json".
    /// </summary>
    public static string PathOf(string name) => Path.Combine(Directory, Prefix + name);

    /// <summary>Version du contrat, partagée entre les copies embarquées par
    /// l'AppDomain.</summary>
    public static int Version => AppDomain.CurrentDomain.GetData(VersionKey) is int version ? version : 0;

    /// <summary>
    /// The version is a boxed int in the AppDomain. An absent value reads 0, so the first bump sets
    /// 1.
    /// </summary>
    public static void BumpVersion() =>
        AppDomain.CurrentDomain.SetData(VersionKey, Version + 1);

    /// <summary>Déplace un fichier vers le dossier des données du jeu, s'il
    /// n'y est pas déjà.</summary>
    public static void Migrate(string oldPath, string name)
    {
        try
        {
            var target = PathOf(name);
            // An existing target is never overwritten. If both files exist, the old one stays in
            // place.
            if (File.Exists(oldPath) && !File.Exists(target))
                File.Move(oldPath, target);
        }
        catch (Exception)
        {
        }
    }
}
