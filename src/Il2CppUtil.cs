/*
 * Thin helpers over the BepInEx IL2CPP domain: a driller type check via TryCast, a plugin's GUID
 * from its metadata, and enumeration of loaded chainloader plugins.
 */
namespace LanteFen;

using System.Collections.Generic;
using BepInEx;
using BepInEx.Unity.IL2CPP;

// Adaptateurs d'interopérabilité pour le domaine Il2Cpp de BepInEx 6.
internal static class Il2CppUtil {
    public static bool IsPlayer(Driller driller) => driller is not null
        && driller.TryCast<Player>() != null;

    public static string Guid(BasePlugin plugin) => MetadataHelper.GetMetadata(plugin).GUID;

    public static IEnumerable<PluginInfo> Plugins() {
        // With no chainloader instance yet, the sequence is empty instead of failing.
        if (IL2CPPChainloader.Instance is null) {
            yield break;
        }

        foreach (var plugin in IL2CPPChainloader.Instance.Plugins.Values) {
            yield return plugin;
        }
    }
}
