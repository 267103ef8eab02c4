using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanteFen;

/// <summary>
/// Bonus de remboursement à la vente d'une tour. Chaque mod s'enregistre pour
/// y ajouter sa part ; les enregistrements sont partagés par l'AppDomain.
/// </summary>
internal static class RefundBonus
{
    private const string ProvidersKey = "evrivik.refund.providers";
    private const string ActiveKey = "evrivik.refund.active";

    public static void Register(string id, Func<float> bonus, Func<bool> active)
    {
        // The lock is on the shared AppDomain object, so copies of this class loaded by different
        // mods serialize with each other.
        lock (AppDomain.CurrentDomain)
        {
            // Both dictionaries use core-library types, so a copy of this class in another mod
            // casts them successfully.
            var providers = AppDomain.CurrentDomain.GetData(ProvidersKey) as Dictionary<string, Func<float>>
                            ?? new Dictionary<string, Func<float>>();
            // Registering an id again replaces its earlier entries.
            providers[id] = bonus;
            AppDomain.CurrentDomain.SetData(ProvidersKey, providers);

            var actives = AppDomain.CurrentDomain.GetData(ActiveKey) as Dictionary<string, Func<bool>>
                          ?? new Dictionary<string, Func<bool>>();
            actives[id] = active;
            AppDomain.CurrentDomain.SetData(ActiveKey, actives);
        }
    }

    /// <summary>Vrai dès qu'un des mods enregistrés déclare son bonus actif.</summary>
    public static bool SalvageActive
    {
        get
        {
            if (AppDomain.CurrentDomain.GetData(ActiveKey) is not Dictionary<string, Func<bool>> actives)
                return false;
            foreach (var active in actives.Values)
            {
                try
                {
                    // A provider that throws is skipped, and the others still count.
                    if (active()) return true;
                }
                catch (Exception)
                {
                }
            }

            return false;
        }
    }

    public static float Total
    {
        get
        {
            var total = 0f;
            if (AppDomain.CurrentDomain.GetData(ProvidersKey) is Dictionary<string, Func<float>> providers)
                foreach (var bonus in providers.Values)
                {
                    try
                    {
                        // Negative bonuses are clamped to 0, so no provider can lower the total.
                        total += Mathf.Max(0f, bonus());
                    }
                    catch (Exception)
                    {
                        // Un bonus défaillant ne doit pas affecter la vente d'une tour.
                    }
                }

            return total;
        }
    }
}
