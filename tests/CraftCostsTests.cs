/*
 * Tests the crafting cost factor, which is built from the registered discount providers, and the
 * Harmony prefixes that rewrite CraftMenu._craftingCosts in place. The menu test builds the recipe
 * dictionary by hand, installs from two mod identities, and then calls Open, RefreshCostItems and
 * TryPurchase as the game would.
 */
namespace LanteFen.Tests;

using System;
using HarmonyLib;
using Il2CppSystem.Collections.Generic;
using Xunit;

public class CraftCostsTests {
    [Fact]
    public void DiscountsCombineClampedAndFloored() {
        Host.Clear("evrivik.craft.providers");
        Assert.Equal(1f, CraftCosts.Factor);
        CraftCosts.RegisterDiscount("forge", () => 0.2f);
        CraftCosts.RegisterDiscount("atelier", () => 0.5f);
        // Discounts multiply: (1 − 0.2) × (1 − 0.5) = 0.4.
        Assert.Equal(0.4f, CraftCosts.Factor, 5);

        // Registering "atelier" again replaces it. A discount of -1 counts as 0 and the throwing
        // provider is skipped, which leaves 0.8.
        CraftCosts.RegisterDiscount("atelier", () => -1f);
        CraftCosts.RegisterDiscount("cassé", () => throw new InvalidOperationException());
        Assert.Equal(0.8f, CraftCosts.Factor, 5);

        // A discount of 5 would push the factor to zero or below. The expected 0.25 shows that the
        // factor is never allowed to go below that floor.
        CraftCosts.RegisterDiscount("atelier", () => 5f);
        Assert.Equal(0.25f, CraftCosts.Factor, 5);
    }

    private static int[] Quantities(BuildType type) {
        var recipe = CraftMenu._craftingCosts[type];
        var quantities = new int[recipe.Count];
        for (var i = 0; i < recipe.Count; i++) {
            quantities[i] = recipe[i].quantity;
        }

        return quantities;
    }

    [Fact]
    public void OneOwnerPatchesTheMenuWhichShowsDiscountedRecipes() {
        Host.Clear("evrivik.craft.owner", "evrivik.craft.providers");
        var drill = new List<Build.ResourceTypeQuantity>();
        drill.Add(new Build.ResourceTypeQuantity { resourceType = ResourceType.Iron, quantity = 10 });
        drill.Add(new Build.ResourceTypeQuantity { resourceType = ResourceType.Diamond, quantity = 3 });
        CraftMenu._craftingCosts = new Dictionary<BuildType, List<Build.ResourceTypeQuantity>>();
        CraftMenu._craftingCosts[BuildType.Drill] = drill;
        var discount = 0.5f;
        CraftCosts.RegisterDiscount("mod A", () => discount);

        // A second Install, under another Harmony id and another owner name, must not add
        // prefixes. Each of the three menu methods is left with exactly one prefix.
        CraftCosts.Install(new Harmony("evrivik.test.a"), "mod A");
        CraftCosts.Install(new Harmony("evrivik.test.b"), "mod B");
        foreach (var name in new[] { "Open", "RefreshCostItems", "TryPurchase" }) {
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(CraftMenu), name)).Prefixes);
        }

        var menu = new CraftMenu();
        // At factor 0.5, 10 becomes 5 and 3 becomes 1.5, which is shown as 2. RefreshCostItems
        // then still shows 5 and 2, not 3 and 1, so the factor is applied to the base costs and
        // does not compound.
        menu.Open();
        Assert.Equal(new[] { 5, 2 }, Quantities(BuildType.Drill));
        menu.RefreshCostItems();
        Assert.Equal(new[] { 5, 2 }, Quantities(BuildType.Drill));

        discount = 0.9f;
        // At discount 0.9 the factor hits its 0.25 floor. Rounding up gives 10 → 3 (from 2.5), 3 →
        // 1, 8 → 2 and 1 → 1, and the Forge recipe added before the purchase is discounted too.
        CraftCosts.AddRecipe(BuildType.Forge, (ResourceType.Iron, 8), (ResourceType.Credit, 1));
        menu.TryPurchase();
        Assert.Equal(new[] { 3, 1 }, Quantities(BuildType.Drill));
        Assert.Equal(new[] { 2, 1 }, Quantities(BuildType.Forge));

        // A factor of 1 restores 10, 3 and 8, 1, so the base quantities are kept separately from
        // the shown ones.
        discount = 0f;
        menu.RefreshCostItems();
        Assert.Equal(new[] { 10, 3 }, Quantities(BuildType.Drill));
        Assert.Equal(new[] { 8, 1 }, Quantities(BuildType.Forge));
    }
}
