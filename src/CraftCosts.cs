namespace LanteFen;

using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

internal static class CraftCosts {
    private const string OwnerKey = "evrivik.craft.owner";
    private const string ProvidersKey = "evrivik.craft.providers";
    private const float MinFactor = 0.25f;
    private const int MaxBuildId = 512;
    private static bool _isOwner;
    private static readonly Dictionary<int, int[]> Originals = new();
    private static float _appliedFactor = 1f;

    // Chaque mod PORTE ses remises et des mods tiers ne dépendent que de
    // cette API.
    public static void RegisterDiscount(string id, Func<float> discount) {
        // Every mod carries its own copy of this class, so statics are not shared between them.
        // The shared AppDomain object serves as the lock, and its data slots serve as the store
        // that all copies see.
        lock (AppDomain.CurrentDomain) {
            var providers = AppDomain.CurrentDomain.GetData(ProvidersKey) as Dictionary<string, Func<float>> ?? new Dictionary<string, Func<float>>();
            // Registering the same id again replaces that discount instead of stacking a second
            // one.
            providers[id] = discount;
            AppDomain.CurrentDomain.SetData(ProvidersKey, providers);
        }
    }

    // Produit des remises. Borné pour garder des coûts cohérents ; recalculé
    // à chaque lecture.
    public static float Factor {
        get {
            var factor = 1f;
            if (AppDomain.CurrentDomain.GetData(ProvidersKey) is Dictionary<string, Func<float>> providers) {
                foreach (var discount in providers.Values) {
                    try {
                        // Each discount is clamped to [0, 0.9] and multiplied in. With 0.2 and 0.5
                        // the factor is 0.8 × 0.5 = 0.4. A provider that throws is skipped.
                        factor *= 1f - Mathf.Clamp(discount(), 0f, 0.9f);
                    } catch (Exception) {
                    }
                }
            }

            // Three discounts of 0.9 would give 0.001, but the floor raises the factor to 0.25.
            return Mathf.Max(MinFactor, factor);
        }
    }

    // UN seul hôte pour tous les EVRIVIK : sinon deux Install inscriraient les
    // Open/RefreshCostItems/TryPurchase deux fois et chaque recette serait
    // remise deux fois. Le premier installé porte les patchs ; les autres
    // se contentent d'enregistrer leurs remises.
    public static void Install(Harmony harmony, string owner) {
        lock (AppDomain.CurrentDomain) {
            // The first caller stores its owner name. Every later caller returns here with
            // _isOwner left false, so its Sync does nothing.
            if (AppDomain.CurrentDomain.GetData(OwnerKey) != null) {
                return;
            }

            AppDomain.CurrentDomain.SetData(OwnerKey, owner);
            _isOwner = true;
        }

        var sync = new HarmonyMethod(typeof(CraftCosts), nameof(SyncPrefix));
        foreach (var name in new[] { "Open", "RefreshCostItems", "TryPurchase" }) {
            var method = AccessTools.Method(typeof(CraftMenu), name);
            // A CraftMenu method that cannot be found is simply not patched.
            if (method != null) {
                harmony.Patch(method, prefix: sync);
            }
        }
    }

    private static void SyncPrefix() => Safe.Run("Coûts de craft", () => Sync());

    // Appelé avant chaque Open/RefreshCostItems/TryPurchase : recalcule
    // TOUJOURS depuis les originaux, jamais depuis un montant déjà remis.
    public static void Sync() {
        if (!_isOwner) {
            return;
        }

        var costs = CraftMenu._craftingCosts;
        if (costs == null) {
            return;
        }

        var factor = Factor;
        // The recipes are rewritten only when the factor has moved or a recipe has just been
        // captured.
        var reapply = !Mathf.Approximately(factor, _appliedFactor);

        // Only BuildType values below MaxBuildId are scanned.
        for (var key = 0; key < MaxBuildId; key++) {
            var buildType = (BuildType)key;
            if (!costs.ContainsKey(buildType)) {
                continue;
            }

            var recipe = costs[buildType];
            // The originals are captured the first time a recipe is seen, and captured again when
            // its ingredient count changes.
            if (!Originals.TryGetValue(key, out var originals) || originals.Length != recipe.Count) {
                originals = new int[recipe.Count];
                for (var i = 0; i < recipe.Count; i++) {
                    originals[i] = recipe[i].quantity;
                }

                Originals[key] = originals;
                reapply = true;
            }

            if (!reapply) {
                continue;
            }

            for (var i = 0; i < recipe.Count; i++) {
                var cost = recipe[i];
                // With factor 0.4, an original 3 becomes ceil(1.2) = 2. With factor 0.25, an
                // original 1 becomes 1. An ingredient never drops to 0.
                cost.quantity = factor >= 1f
                    ? originals[i]
                    : Mathf.Max(1, Mathf.CeilToInt(originals[i] * factor));
                recipe[i] = cost;
            }
        }

        _appliedFactor = factor;
    }

    // Fonderie : recettes inédites, intégrées au jeu comme les natives.
    public static void AddRecipe(BuildType type, params (ResourceType res, int qty)[] ingredients) {
        var costs = CraftMenu._craftingCosts;
        var recipe = new Il2CppSystem.Collections.Generic.List<Build.ResourceTypeQuantity>();
        foreach (var (res, qty) in ingredients) {
            recipe.Add(new Build.ResourceTypeQuantity { resourceType = res, quantity = qty });
        }

        // Assigning by key replaces any existing recipe of that type.
        costs[type] = recipe;
    }
}
