// Les contrats partagent les données d'AppDomain et des états statiques : aucun
// test ne tourne en parallèle d'un autre.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LanteFen.Tests;

using System;
using System.IO;
using UnityEngine;

// La part de l'hôte que les tests jouent : données d'AppDomain, dossier de
// sauvegarde, console où écrivent les journaux de BepInEx.
internal static class Host {
    public static void Clear(params string[] keys) {
        foreach (var key in keys) {
            // Setting null makes GetData return null, just as for a key never set.
            AppDomain.CurrentDomain.SetData(key, null);
        }
    }

    public static string Captured(Action action) {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try {
            action();
        } finally {
            // Console output is restored even if the action throws.
            Console.SetOut(console);
        }

        return output.ToString();
    }

    // Un nouveau dossier de données du jeu, et un exemplaire du jeu qui n'a
    // pas encore pris de mutex.
    public static string NewGame() {
        var folder = Path.Combine(Path.GetTempPath(), "lantefen-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Application.persistentDataPath = folder;
        (AppDomain.CurrentDomain.GetData("evrivik.instance.mutex") as IDisposable)?.Dispose();
        Clear("evrivik.instance.mutex", "evrivik.instance.index", "evrivik.instance.error");
        return folder;
    }
}
