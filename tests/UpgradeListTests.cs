/*
 * Fills UpgradeManager.Upgrades with three upgrades and checks that Il2CppUpgradeList reads them
 * by raw element layout, finds each type's index and reports what the interop wrapper sees.
 * Expected offsets are built from IntPtr.Size, so the test fits either pointer width.
 */
namespace LanteFen.Tests;

using System;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppSystem.Collections.Generic;
using Xunit;

public class UpgradeListTests {
    /// <summary>
    /// costs gets one slot more than values, so two tiers show as values=2, costs=3.
    /// </summary>
    private static UpgradeManager.UpgradeData Upgrade(UpgradeType type, int tiers) => new() {
        upgradeType = type,
        values = new Il2CppStructArray<float>(new float[tiers]),
        costs = new Il2CppStructArray<int>(new int[tiers + 1]),
        availableTiers = tiers,
    };

    [Fact]
    public void ReadsTheNativeListByItsRealLayout() {
        UpgradeManager.Upgrades = new List<UpgradeManager.UpgradeData>();
        var types = new[] { UpgradeType.Light, UpgradeType.DrillSpeed, UpgradeType.Armor };
        foreach (var type in types) {
            UpgradeManager.Upgrades.Add(Upgrade(type, 2));
        }

        Assert.True(Il2CppUpgradeList.LayoutValid);
        var pointer = IntPtr.Size;
        Assert.Equal($"élément {4 * pointer} octets, type +0, values +{pointer}, costs +{2 * pointer}, availableTiers +{3 * pointer}, contrôle OK",
            Il2CppUpgradeList.Layout);
        Assert.Equal(3, Il2CppUpgradeList.Count);
        for (var i = 0; i < types.Length; i++) {
            Assert.Equal(i, Il2CppUpgradeList.IndexOf(types[i]));
        }

        Assert.Equal(-1, Il2CppUpgradeList.IndexOf(UpgradeType.Cargo));
        Assert.Equal("interop lit type=3, values=2, costs=3", Il2CppUpgradeList.InteropView(0));
        // Index 3 equals Count; the failure comes back as text naming the exception instead of
        // being thrown.
        Assert.Equal("interop : ArgumentOutOfRangeException", Il2CppUpgradeList.InteropView(3));
    }
}
