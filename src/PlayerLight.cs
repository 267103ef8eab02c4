namespace LanteFen;

using System.Collections.Generic;

// Agrandit la lumière portée par le joueur ; les émetteurs rattachés à une
// construction ne sont pas touchés.
internal static class PlayerLight {
    private static readonly Dictionary<nint, bool> IsPlayerEmitter = new();
    private static readonly List<nint> Scaled = new(8);

    public static void Scale(LightEmitter emitter, float multiplier) {
        // The parent lookup runs once per emitter pointer. After that, the cached answer is
        // reused.
        if (!IsPlayerEmitter.TryGetValue(emitter.Pointer, out var player)) {
            // An emitter with no Build among its parents counts as the player's.
            player = emitter.gameObject.GetComponentInParent<Build>() == null;
            IsPlayerEmitter[emitter.Pointer] = player;
        }

        if (!player) {
            return;
        }

        // Le même Transform peut être exposé par plusieurs champs de l'interop ;
        // il n'est mis à l'échelle qu'une fois par appel.
        Scaled.Clear();
        Apply(emitter.lightRenderer, multiplier);
        Apply(emitter.smallLightRenderer, multiplier);
        Apply(emitter.smallMask, multiplier);
        Apply(emitter.bigMask, multiplier);
        Apply(emitter.shadowMask, multiplier);
        Apply(emitter.backgroundMask, multiplier);
    }

    private static void Apply(UnityEngine.Component component, float multiplier) {
        if (component == null) {
            return;
        }

        var transform = component.transform;
        if (Scaled.Contains(transform.Pointer)) {
            return;
        }

        Scaled.Add(transform.Pointer);
        // Each call multiplies the current scale. Two calls with 1.5 give 2.25.
        transform.localScale *= multiplier;
    }
}
