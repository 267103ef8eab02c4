// Substitut de BepInEx 6 (cœur et BepInEx.Unity.IL2CPP) : journaux sur la
// console, métadonnées des plugins et chargeur, que l'hôte remplit.
using System;
using System.Collections.Generic;

namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute {
        /// <summary>
        /// Name and Version are ignored in this stub; the BepInEx attribute also keeps them as
        /// properties.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) {
            this.GUID = GUID;
        }

        public string GUID { get; }
    }

    public static class MetadataHelper {
        public static BepInPlugin GetMetadata(object plugin) =>
            (BepInPlugin)Attribute.GetCustomAttribute(plugin.GetType(), typeof(BepInPlugin));
    }

    public class PluginInfo {
    }
}

namespace BepInEx.Logging {
    public class ManualLogSource {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{_sourceName,10}] {data}");
    }

    public static class Logger {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }
}

namespace BepInEx.Unity.IL2CPP {
    public abstract class BasePlugin {
    }

    public class IL2CPPChainloader {
        public static IL2CPPChainloader Instance { get; set; }
        public Dictionary<string, PluginInfo> Plugins { get; } = new();
    }
}
