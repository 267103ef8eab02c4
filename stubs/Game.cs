// Substitut des classes du jeu Space Cat Digger (espace de noms global) : leurs
// champs et méthodes que src/ lit, écrit ou patche, sans la logique du jeu.
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public enum BuildType {
    Drill = 1,
    Turret = 2,
    Lamp = 3,
    Forge = 40,
}

public enum ResourceType {
    Iron,
    RainbowBomb,
    Diamond,
    Uranium,
    Credit,
    Redstone,
    Iridium,
    Xenocrystal,
    Pyxis,
    Void,
}

public enum UpgradeType {
    DrillSpeed = 1,
    Armor = 2,
    Light = 3,
    Cargo = 7,
}

public class Build : Component {
    public struct ResourceTypeQuantity {
        public ResourceType resourceType;
        public int quantity;
    }
}

// Les recettes du menu de fabrication. Les méthodes sont celles que le jeu
// appelle à l'ouverture, au rafraîchissement et à l'achat : Harmony les patche,
// elles ne doivent donc pas être incorporées par le JIT.
public class CraftMenu : Component {
    public static Dictionary<BuildType, List<Build.ResourceTypeQuantity>> _craftingCosts;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Open() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshCostItems() {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryPurchase() {
    }
}

public class Game : Component {
    public bool _runEnded;
    public bool paused;
    public bool started;
    public float _runTimer;
    public float _runTimerTick;
}

public static class SaveSystem {
    public static string GameFileName;
    public static string PersistentFileName;
}

public class UpgradeManager : Component {
    public static List<UpgradeData> Upgrades = new();

    public struct UpgradeData {
        public UpgradeType upgradeType;
        public Il2CppStructArray<float> values;
        public Il2CppStructArray<int> costs;
        public int availableTiers;
    }
}

public class Driller : Component {
}

public class Player : Driller {
}

public class LightEmitter : Component {
    public Component lightRenderer;
    public Component smallLightRenderer;
    public Component smallMask;
    public Component bigMask;
    public Component shadowMask;
    public Component backgroundMask;
}
