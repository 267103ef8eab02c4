/*
 * Tests how a copy of the game that finds another copy's named mutex already held is given a test
 * index and its own save folder. Host.NewGame creates a fresh data folder and disposes the cached
 * mutex and index, so each test starts as a copy that has not yet picked its index.
 */
namespace LanteFen.Tests;

using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class GameInstanceTests {
    /// <summary>
    /// This is the mutex the first copy holds. The tests create it themselves to play that first
    /// copy.
    /// </summary>
    private const string FirstMutex = "EVRIVIK_SpaceCatDigger_Instance_0";

    [Fact]
    public void TheFirstCopyKeepsTheMainSaveUntouched() {
        var folder = Host.NewGame();
        SaveSystem.GameFileName = "principal";
        Assert.Equal(0, GameInstance.Index);
        Assert.False(GameInstance.IsTest);
        Assert.Equal("", GameInstance.Suffix);
        Assert.Equal(folder, GameInstance.SaveDirectory);
        Assert.Equal("principal", SaveSystem.GameFileName);
        // The first copy creates nothing in the data folder and leaves the save name untouched.
        Assert.Empty(Directory.GetFileSystemEntries(folder));
    }

    [Fact]
    public void ACopyThatFindsTheFirstMutexHeldGetsItsOwnSave() {
        var folder = Host.NewGame();
        // The main folder holds progress, options and a run save. A stale coop_test_2 folder
        // already holds an old file.
        File.WriteAllText(Path.Combine(folder, "persistent.save"), "progrès");
        File.WriteAllText(Path.Combine(folder, "evrivik_options.json"), "{}");
        File.WriteAllText(Path.Combine(folder, "game.save"), "partie");
        var directory = Path.Combine(folder, "coop_test_2");
        Directory.CreateDirectory(directory);
        File.WriteAllText(Path.Combine(directory, "périmé.save"), "");

        // Holding index 0 makes this copy index 1. Its suffix and its folder both use the number
        // 2.
        using var first = new Mutex(false, FirstMutex, out _);
        Assert.Equal(1, GameInstance.Index);
        Assert.True(GameInstance.IsTest);
        Assert.Equal("_test2", GameInstance.Suffix);
        Assert.Equal(directory, GameInstance.SaveDirectory);
        // Only the progress and options files are copied into the test folder. The run save is not
        // copied, and the stale file is gone.
        Assert.Equal(new[] { "evrivik_options.json", "persistent.save" },
            Directory.GetFiles(directory).Select(Path.GetFileName).Order());
        Assert.Equal(directory + "/game.save", SaveSystem.GameFileName);
        Assert.Equal(directory + "/persistent.save", SaveSystem.PersistentFileName);
        Assert.Equal(Path.Combine(directory, "evrivik_x.json"), SaveSlotApi.PathOf("x.json"));
        // The mutex held by this test counts as one other copy running.
        Assert.Equal(1, GameInstance.OthersRunning());
        Assert.Null(GameInstance.Error);
    }

    [Fact]
    public void AFailedCopyIsReportedAndLogged() {
        var folder = Host.NewGame();
        // A file named coop_test_2 blocks creation of the folder. The index is still 1, and the
        // same error text is stored and logged.
        File.WriteAllText(Path.Combine(folder, "coop_test_2"), "un fichier à la place du dossier");

        using var first = new Mutex(false, FirstMutex, out _);
        var log = Host.Captured(() => Assert.Equal(1, GameInstance.Index));
        Assert.NotNull(GameInstance.Error);
        Assert.Contains(GameInstance.Error, log);
        Assert.Contains("sauvegarde de test impossible", log);
    }
}
