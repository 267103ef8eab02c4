namespace LanteFen;

using System;
using Il2CppInterop.Runtime;

// Liste d'améliorations lue par les offsets réels des champs, sans passer par
// la disposition figée de l'interop du jeu. Une disposition qui ne passe pas
// le contrôle n'est pas utilisée.
internal static partial class Il2CppUpgradeList {
    /// <summary>
    /// An Il2Cpp array starts with four pointer-sized fields, which is 32 bytes on 64-bit, before
    /// its first element.
    /// </summary>
    private static readonly int ArrayHeader = 4 * IntPtr.Size;

    private static bool _layoutReady;
    private static bool _layoutValid;
    private static int _elementSize;
    private static int _offType;
    private static int _offValues;
    private static int _offCosts;
    private static int _offTiers;

    public static bool LayoutValid {
        get { EnsureLayout(); return _layoutValid; }
    }

    // Offset en octets d'un champ, lu par l'API de l'interop elle-même.
    private static int FieldOffset(nint cls, string name) {
        var field = IL2CPP.il2cpp_class_get_field_from_name(cls, name);
        // A field the runtime does not know throws, and the layout is not used.
        if (field == IntPtr.Zero) {
            throw new MissingFieldException("UpgradeManager.UpgradeData", name);
        }

        return (int)IL2CPP.il2cpp_field_get_offset(field);
    }

    public static string Layout {
        get {
            EnsureLayout();
            return $"élément {_elementSize} octets, type +{_offType}, values +{_offValues}, costs +{_offCosts}, availableTiers +{_offTiers}, contrôle {(_layoutValid ? "OK" : "ÉCHEC")}";
        }
    }

    /// <summary>
    /// Uses the list's _size, meaning the elements in use, not the capacity.
    /// </summary>
    public static int Count => UpgradeManager.Upgrades._size;

    // Sans exception : un id absent n'est pas une erreur, c'est une case vide.
    public static int IndexOf(UpgradeType type) {
        var count = Count;
        for (var i = 0; i < count; i++) {
            if (TypeAt(i) == type) {
                return i;
            }
        }

        // -1 means the type is absent. Callers must check for it before indexing.
        return -1;
    }

    // Témoin de l'autre côté : ce que l'interop lit, par la disposition d'origine.
    public static string InteropView(int index) {
        try {
            var data = UpgradeManager.Upgrades[index];
            return $"interop lit type={(int)data.upgradeType}, values={data.values?.Length}, costs={data.costs?.Length}";
        } catch (Exception ex) {
            return "interop : " + ex.GetType().Name;
        }
    }
}
