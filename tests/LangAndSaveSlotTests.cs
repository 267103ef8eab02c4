/*
 * Tests how the language is chosen from the selected locale, and the save-slot helpers that place
 * and move this mod's files inside the game's save folder.
 */
namespace LanteFen.Tests;

using System.IO;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

public class LangAndSaveSlotTests {
    [Fact]
    public void LanguageIsReadFromTheSelectedLocale() {
        // "fr-FR" counts as French and "en" picks the English text. A null locale reads as not
        // French rather than throwing.
        LocalizationSettings.SelectedLocale = new Locale { Identifier = new LocaleIdentifier("fr-FR") };
        Assert.True(Lang.IsFrench);
        Assert.Equal("oui", Lang.Pick("oui", "yes"));

        LocalizationSettings.SelectedLocale = new Locale { Identifier = new LocaleIdentifier("en") };
        Assert.Equal("yes", Lang.Pick("oui", "yes"));

        LocalizationSettings.SelectedLocale = null;
        Assert.False(Lang.IsFrench);
    }

    [Fact]
    public void SaveSlotFilesLiveInTheGameSaveFolder() {
        var folder = Host.NewGame();
        // PathOf prefixes the name with "evrivik_" inside the folder set by Host.NewGame.
        Assert.Equal(Path.Combine(folder, "evrivik_options.json"), SaveSlotApi.PathOf("options.json"));

        // The version is compared with the value read just before, since the counter carries over
        // between tests.
        var version = SaveSlotApi.Version;
        SaveSlotApi.BumpVersion();
        Assert.Equal(version + 1, SaveSlotApi.Version);
    }

    [Fact]
    public void MigrateMovesOnlyWhenTheTargetIsAbsent() {
        var folder = Host.NewGame();
        var old = Path.Combine(folder, "ancien.json");
        File.WriteAllText(old, "ancien");
        // The first Migrate moves the file because the target is absent. The second leaves the old
        // file in place and keeps the target's content.
        SaveSlotApi.Migrate(old, "a.json");
        Assert.False(File.Exists(old));
        Assert.Equal("ancien", File.ReadAllText(SaveSlotApi.PathOf("a.json")));

        File.WriteAllText(old, "autre");
        SaveSlotApi.Migrate(old, "a.json");
        Assert.True(File.Exists(old));
        Assert.Equal("ancien", File.ReadAllText(SaveSlotApi.PathOf("a.json")));
    }
}
