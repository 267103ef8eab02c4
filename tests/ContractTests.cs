/*
 * Checks the contracts that mods share through AppDomain data: the difficulty, the endless tier,
 * the vanilla flag, the refund bonuses, and the Safe wrapper that catches exceptions from patches.
 * Each test first calls Host.Clear on the keys it reads, so values left by an earlier test cannot
 * leak in. Because Host.cs turns off parallel runs, tests never touch the same keys at the same
 * time.
 */
namespace LanteFen.Tests;

using System;
using Xunit;

public class ContractTests {
    [Fact]
    public void DifficultyDefaultsUntilPublishedThenGoesThroughThePublisher() {
        Host.Clear("evrivik.difficulty.name", "evrivik.difficulty.ores", "evrivik.difficulty.levels", "evrivik.difficulty.set");
        Assert.Equal(DifficultyApi.Normal, DifficultyApi.Name);
        Assert.Equal(1f, DifficultyApi.OreFactor);
        Assert.Empty(DifficultyApi.Levels);
        Assert.False(DifficultyApi.Installed);
        // Calling Set with no publisher must not throw. The later read of "Difficile" comes only
        // from the second Set.
        DifficultyApi.Set("Difficile");

        var level = "Facile";
        // Publish takes a getter for the name, a getter for the ore factor, the list of levels and
        // a setter. The lambdas close over level, so the test can change what the publisher
        // reports. Any name other than "Facile" gives a factor of 0.5.
        DifficultyApi.Publish(() => level, () => level == "Facile" ? 1.5f : 0.5f, new[] { "Facile", "Difficile" }, set => level = set);
        DifficultyApi.Set("Difficile");
        Assert.True(DifficultyApi.Installed);
        Assert.Equal("Difficile", DifficultyApi.Name);
        Assert.Equal(0.5f, DifficultyApi.OreFactor);
        Assert.Equal(new[] { "Facile", "Difficile" }, DifficultyApi.Levels);

        // Name is read again through the getter each time, and a null name falls back to Normal.
        level = null;
        Assert.Equal(DifficultyApi.Normal, DifficultyApi.Name);
    }

    [Fact]
    public void ScaleCountKeepsAPositiveCountAtLeastOne() {
        // 3 × 0.01 = 0.03 still gives 1, so a positive count is kept at one or more. 5 × 0.5 = 2.5
        // gives 2. Zero stays zero, and -4 comes back unchanged even with a factor of 2.
        Assert.Equal(1, DifficultyApi.ScaleCount(3, 0.01f));
        Assert.Equal(2, DifficultyApi.ScaleCount(5, 0.5f));
        Assert.Equal(0, DifficultyApi.ScaleCount(0, 2f));
        Assert.Equal(-4, DifficultyApi.ScaleCount(-4, 2f));
    }

    [Fact]
    public void EndlessTierIsTheHigherOfSaveAndPublished() {
        // With no publisher, Tier is 0 and the save's tier is used. With 5 published, the result
        // is the higher value: save 3 gives 5, save 7 gives 7.
        Host.Clear("evrivik.endless.tier");
        Assert.Equal(0, EndlessApi.Tier);
        Assert.Equal(3, EndlessApi.EffectiveTier(3));

        EndlessApi.Publish(() => 5);
        Assert.Equal(5, EndlessApi.EffectiveTier(3));
        Assert.Equal(7, EndlessApi.EffectiveTier(7));
    }

    [Fact]
    public void VanillaFlagFollowsItsPublisher() {
        Host.Clear("evrivik.vanilla");
        Assert.False(Vanilla.Active);
        Vanilla.Set(true);
        Assert.True(Vanilla.Active);
        Vanilla.Set(false);
        Assert.False(Vanilla.Active);
    }

    [Fact]
    public void RefundBonusSumsTheValidBonusesAndIsActiveAsSoonAsOneIs() {
        Host.Clear("evrivik.refund.providers", "evrivik.refund.active");
        Assert.Equal(0f, RefundBonus.Total);
        Assert.False(RefundBonus.SalvageActive);

        // Register takes a name, a bonus getter and a salvage getter. The bonus of -1 and the
        // throwing getter are both left out of Total, which stays 0.25. The throwing salvage
        // getter does not turn SalvageActive on.
        RefundBonus.Register("recyclage", () => 0.25f, () => false);
        RefundBonus.Register("négatif", () => -1f, () => throw new InvalidOperationException());
        RefundBonus.Register("cassé", () => throw new InvalidOperationException(), () => false);
        Assert.Equal(0.25f, RefundBonus.Total);
        Assert.False(RefundBonus.SalvageActive);

        RefundBonus.Register("ferraille", () => 0.5f, () => true);
        Assert.Equal(0.75f, RefundBonus.Total);
        Assert.True(RefundBonus.SalvageActive);
    }

    [Fact]
    public void SafeSwallowsAndLogsEachFaultOnce() {
        // Two identical faults under one label must log a single line. Prefix returns true when
        // its body throws and otherwise returns the body's own result. A label that never fails
        // writes nothing.
        var log = Host.Captured(() => {
            Safe.Run("Patch A", () => throw new InvalidOperationException("boum"));
            Safe.Run("Patch A", () => throw new InvalidOperationException("boum"));
            Assert.True(Safe.Prefix("Patch B", () => throw new ArgumentException("raté")));
            Assert.False(Safe.Prefix("Patch C", () => false));
        });

        Assert.Single(log.Split('\n'), line => line.Contains("Patch A : InvalidOperationException : boum"));
        Assert.Contains("Patch B : ArgumentException : raté", log);
        Assert.DoesNotContain("Patch C", log);
    }
}
