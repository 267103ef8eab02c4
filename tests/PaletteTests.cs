/*
 * Checks that each colour helper hands back the caller's colour under normal vision and
 * substitutes fixed colours under the red-green and tritan settings. The second and third tests
 * set their vision through AppDomain data before reading Palette, and the first clears both keys
 * with Host.Clear, so all three read and write the same settings.
 */
namespace LanteFen.Tests;

using System;
using UnityEngine;
using Xunit;

public class PaletteTests {
    /// <summary>
    /// Passed as the fallback to each helper, so an assertion that gets it back shows the helper
    /// kept the caller's colour.
    /// </summary>
    private static readonly Color Usual = new(0.1f, 0.2f, 0.3f);

    /// <summary>
    /// Writes redundant even when it is null, replacing any value left by an earlier test;
    /// Deuteranopia leaves it null yet reads Redundant as true.
    /// </summary>
    private static void Vision(ColorVision vision, bool? redundant = null) {
        AppDomain.CurrentDomain.SetData(Palette.VisionKey, (int)vision);
        AppDomain.CurrentDomain.SetData(Palette.RedundantKey, redundant);
    }

    [Fact]
    public void NormalVisionKeepsTheUsualColours() {
        Host.Clear(Palette.VisionKey, Palette.RedundantKey);
        Assert.Equal(ColorVision.Normal, Palette.Vision);
        Assert.Equal(Usual, Palette.Good(Usual));
        Assert.Equal(Usual, Palette.Ore(ResourceType.Diamond, Usual));
        Assert.Equal(Usual, Palette.Tier(2, Usual));
        Assert.Equal(Usual, Palette.Marker(1, Usual));
        Assert.Equal("80ff80", Palette.GoodHex());
        Assert.False(Palette.Redundant);
        Assert.Equal(1f, Palette.Blink());
    }

    [Fact]
    public void RedGreenVisionUsesTheBlueOrangePalette() {
        Vision(ColorVision.Deuteranopia);
        Assert.Equal("56B4E9", Palette.GoodHex());
        Assert.Equal("0072B2", Palette.Hex(Palette.Ore(ResourceType.Diamond, Usual)));
        Assert.Equal(Usual, Palette.Ore(ResourceType.Iron, Usual));
        Assert.Equal("E69F00", Palette.Hex(Palette.Tier(2, Usual)));
        Assert.Equal("F0E442", Palette.Hex(Palette.Tier(9, Usual)));
        // Tier 0 keeps the fallback under Deuteranopia, while tiers 2 and 9 are replaced, each
        // with a different colour.
        Assert.Equal(Usual, Palette.Tier(0, Usual));
        Assert.Equal("56B4E9", Palette.Hex(Palette.Marker(-1, Usual)));
        Assert.True(Palette.Redundant);
    }

    [Fact]
    public void TritanopiaHasItsOwnVariants() {
        Vision(ColorVision.Tritanopia, redundant: false);
        Assert.Equal("009E73", Palette.Hex(Palette.Good(Usual)));
        Assert.Equal("D55E00", Palette.Hex(Palette.Ore(ResourceType.Diamond, Usual)));
        Assert.Equal("56B4E9", Palette.Hex(Palette.Tier(1, Usual)));
        Assert.Equal("56B4E9", Palette.Hex(Palette.Marker(-7, Usual)));
        Assert.False(Palette.Redundant);
        Assert.Equal(1f, Palette.Blink());
    }
}
