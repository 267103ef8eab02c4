namespace LanteFen;

using System;
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime;

// Disposition réelle de UpgradeManager.UpgradeData, lue une fois à
// l'exécution, et lecture directe des éléments dans le tableau natif.
internal static partial class Il2CppUpgradeList {
    // IL2CPP rapporte les offsets des champs d'un type valeur après l'en-tête
    // d'objet (classe, moniteur).
    private static readonly int ObjectHeader = 2 * IntPtr.Size;

    /// <summary>
    /// Runs once: _layoutReady is set even when a field lookup throws, so a failed lookup is not
    /// retried and _layoutValid stays false.
    /// </summary>
    private static void EnsureLayout() {
        if (_layoutReady) {
            return;
        }

        try {
            var cls = Il2CppClassPointerStore<UpgradeManager.UpgradeData>.NativeClassPtr;
            uint align = 0;
            _elementSize = IL2CPP.il2cpp_class_value_size(cls, ref align);
            _offType = FieldOffset(cls, "upgradeType") - ObjectHeader;
            _offValues = FieldOffset(cls, "values") - ObjectHeader;
            _offCosts = FieldOffset(cls, "costs") - ObjectHeader;
            _offTiers = FieldOffset(cls, "availableTiers") - ObjectHeader;
            // LayoutConsistent reads native elements with these offsets, so every offset must be
            // set before this call.
            _layoutValid = LayoutConsistent();
        } catch (Exception) {
            // Champ absent : la disposition n'est pas utilisée.
            _layoutValid = false;
        }

        _layoutReady = true;
    }

    // Une disposition fausse se voit : champ hors de l'élément, référence mal
    // alignée, champs qui se chevauchent, type d'amélioration inconnu.
    private static bool LayoutConsistent() {
        var fields = new[] {
            (offset: _offType, size: sizeof(int)),
            (offset: _offValues, size: IntPtr.Size),
            (offset: _offCosts, size: IntPtr.Size),
            (offset: _offTiers, size: sizeof(int)),
        };
        for (var i = 0; i < fields.Length; i++) {
            var (offset, size) = fields[i];
            // Each field must lie inside the element and sit at a multiple of its own size, which
            // is 4 or the pointer size.
            if (offset < 0 || offset + size > _elementSize || offset % size != 0) {
                return false;
            }

            for (var j = 0; j < i; j++) {
                // Half-open ranges overlap when each starts before the other ends: type at 0 (4
                // bytes) and values at 2 (8 bytes) fail, because 2 < 4 and 0 < 10.
                if (offset < fields[j].offset + fields[j].size && fields[j].offset < offset + size) {
                    return false;
                }
            }
        }

        // An empty list passes on the field checks alone.
        for (var i = 0; i < Count; i++) {
            if (!Enum.IsDefined(typeof(UpgradeType), RawTypeAt(i))) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Element i starts at ArrayHeader + i × _elementSize: with a 32-byte element, index 2 is read
    /// at ArrayHeader + 64 + _offType.
    /// </summary>
    private static UpgradeType RawTypeAt(int index) =>
        (UpgradeType)Marshal.ReadInt32(UpgradeManager.Upgrades._items.Pointer + ArrayHeader + index * _elementSize + _offType);

    private static UpgradeType TypeAt(int index) =>
        LayoutValid ? RawTypeAt(index) : UpgradeManager.Upgrades[index].upgradeType;
}
