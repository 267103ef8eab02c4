namespace LanteFen;

using System;
using System.Threading;
using UnityEngine;

// Plusieurs exemplaires du jeu sur la même machine partagent le même dossier
// persistentDataPath. Chaque exemplaire additionnel reçoit sa propre
// sauvegarde (copie au démarrage, chemins redirigés). L'exemplaire principal
// n'est JAMAIS touché : ni déplacé, ni réécrit, pour ne pas perdre une partie.
internal static class GameInstance {
    private const string IndexKey = "evrivik.instance.index";
    private const string MutexKey = "evrivik.instance.mutex";
    private const string ErrorKey = "evrivik.instance.error";
    private const string MutexName = "EVRIVIK_SpaceCatDigger_Instance_";

    public const int Max = 4;

    // Le mutex doit vivre toute la session : gardé dans les données
    // d'AppDomain, pas dans un static.
    public static int Index {
        get {
            // Computed once per process. Later reads return the cached index.
            if (AppDomain.CurrentDomain.GetData(IndexKey) is int cached) {
                return cached;
            }

            var owned = 0;
            Mutex? ownedMutex = null;
            for (; owned < Max; owned++) {
                // created is false when another process already holds this name. The loop then
                // disposes that handle and tries the next index.
                var candidate = new Mutex(false, MutexName + owned, out var created);
                if (created) {
                    ownedMutex = candidate;
                    break;
                }

                candidate.Dispose();
            }

            // When all Max names are taken, the index is Max and no mutex is held.
            AppDomain.CurrentDomain.SetData(MutexKey, ownedMutex);
            AppDomain.CurrentDomain.SetData(IndexKey, owned);
            if (owned > 0) {
                PrepareTestSaves(owned);
            }

            return owned;
        }
    }

    public static bool IsTest => Index > 0;

    /// <summary>
    /// Index 1 gives "_test2". The suffix and the folder name both add 1 to the index.
    /// </summary>
    public static string Suffix => IsTest ? $"_test{Index + 1}" : "";

    // Dossier d'exemplaire : l'instance 0 garde la sauvegarde principale, les
    // autres ont chacune la leur (copie faite au démarrage).
    public static string SaveDirectory => DirectoryOf(Index);

    public static string? Error => AppDomain.CurrentDomain.GetData(ErrorKey) as string;

    private static string DirectoryOf(int index) => index <= 0
        ? Application.persistentDataPath
        : System.IO.Path.Combine(Application.persistentDataPath, $"coop_test_{index + 1}");

    // Nombre d'autres exemplaires du jeu en cours sur ce PC.
    public static int OthersRunning() {
        var own = Index;
        var count = 0;
        for (var i = 0; i < Max; i++) {
            if (i == own) {
                continue;
            }

            // Opening succeeds only while another process still holds that mutex.
            if (Mutex.TryOpenExisting(MutexName + i, out var other)) {
                other.Dispose();
                count++;
            }
        }

        return count;
    }

    // Copie la sauvegarde persistante et les fichiers evrivik_ dans le dossier de
    // l'exemplaire, puis y redirige les chemins de sauvegarde du jeu.
    private static void PrepareTestSaves(int index) {
        var log = BepInEx.Logging.Logger.CreateLogSource("EVRIVIK Instance");
        try {
            var main = Application.persistentDataPath;
            var directory = DirectoryOf(index);
            System.IO.Directory.CreateDirectory(directory);
            // Files left over from an earlier session are removed before the fresh copy.
            foreach (var old in System.IO.Directory.GetFiles(directory)) {
                System.IO.File.Delete(old);
            }

            foreach (var file in System.IO.Directory.GetFiles(main)) {
                var name = System.IO.Path.GetFileName(file);
                if (name == "persistent.save" || name.StartsWith(SaveSlotApi.Prefix, StringComparison.Ordinal)) {
                    System.IO.File.Copy(file, System.IO.Path.Combine(directory, name), true);
                }
            }

            // game.save is not copied. Only persistent.save and files starting with
            // SaveSlotApi.Prefix are.
            var game = directory + "/game.save";
            var persistent = directory + "/persistent.save";
            SaveSystem.GameFileName = game;
            SaveSystem.PersistentFileName = persistent;
            // Reads the paths back, so a setter that ignores the assignment counts as a failure
            // instead of passing silently.
            if (SaveSystem.GameFileName != game || SaveSystem.PersistentFileName != persistent) {
                throw new InvalidOperationException("chemins de sauvegarde du jeu non modifiables");
            }

            log.LogInfo($"Exemplaire n° {index + 1} du jeu sur ce PC : sauvegarde de test dans {directory}");
        } catch (Exception ex) {
            // Error exposes this message. In that case the game's save paths may still point at
            // the main save.
            AppDomain.CurrentDomain.SetData(ErrorKey, ex.Message);
            log.LogError($"Exemplaire n° {index + 1} : sauvegarde de test impossible ({ex.Message}). CET EXEMPLAIRE ÉCRIT DANS LA VRAIE SAUVEGARDE.");
        }
    }

}
