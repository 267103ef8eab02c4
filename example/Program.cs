/*
 * Runs a console demonstration of a mod built on the stub game. It fills the drill recipe into
 * CraftMenu._craftingCosts and prints it. It then registers a discount, installs the Harmony
 * patches and opens the craft menu, and prints the same list again. Next it publishes a difficulty
 * setting and prints the values read back. Last, it draws one options window for a single repaint
 * event and prints every rectangle and text that GUI.Drawn recorded.
 */
namespace LanteFen.Example;

using System;
using System.Linq;
using HarmonyLib;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

// Ce que fait un mod avec LanteFen, sur le jeu de substitution de stubs/.
internal static class Program {
    private static void Main() {
        // La recette du jeu : une foreuse.
        var drill = new List<Build.ResourceTypeQuantity>();
        // The stub list starts with room for four items, so these two entries fit without growing
        // its native array.
        drill.Add(new Build.ResourceTypeQuantity { resourceType = ResourceType.Iron, quantity = 10 });
        drill.Add(new Build.ResourceTypeQuantity { resourceType = ResourceType.Diamond, quantity = 3 });
        // A new table replaces any earlier one, so Drill is the only key the craft menu can find
        // here.
        CraftMenu._craftingCosts = new Dictionary<BuildType, List<Build.ResourceTypeQuantity>>();
        CraftMenu._craftingCosts[BuildType.Drill] = drill;
        // The list object in drill is the one stored in the table, so the second print shows any
        // change made to that table entry.
        Console.WriteLine("Foreuse avant la remise : " + Recipe(drill));

        // The discount is passed as a function under the id "exemple", the same id later given to
        // Install.
        CraftCosts.RegisterDiscount("exemple", () => 0.3f);
        CraftCosts.Install(new Harmony("evrivik.exemple"), "exemple");
        new CraftMenu().Open();
        Console.WriteLine("Foreuse avec 30 % de remise : " + Recipe(drill));

        DifficultyApi.Publish(() => "Difficile", () => 0.75f, new[] { "Facile", "Normal", "Difficile" }, _ => { });
        Console.WriteLine($"Difficulté : {DifficultyApi.Name}, minerais × {DifficultyApi.OreFactor} (12 minerais → {DifficultyApi.ScaleCount(12, DifficultyApi.OreFactor)})");

        // The layout lambda captures these locals, and on each draw it writes back the values
        // returned by Toggle and Slider.
        var sound = true;
        var volume = 0.5f;
        var window = new EvrivikWindow(1, new Rect(40f, 30f, 260f, 160f), () => "Options", layout => {
            layout.Label("Réglages");
            sound = layout.Toggle(sound, "Son");
            volume = layout.Slider(volume, 0f, 1f);
            layout.Button("Fermer");
        });
        // The stub GUI reads Event.current, so it must be set before OnGUI; a Repaint event is not
        // a MouseDrag, so GUI.DragWindow does not move the window.
        Event.current = new Event { type = EventType.Repaint };
        window.OnGUI();
        Console.WriteLine("La fenêtre a dessiné :");
        // Drawn rectangles are in screen coordinates, because GUI.Draw adds the current group
        // origin: with the window at (40, 30), an item placed at (5, 20) inside it prints as (45,
        // 50). Nothing clears Drawn here, so it holds every item drawn since start-up.
        foreach (var drawn in GUI.Drawn) {
            Console.WriteLine($"  ({drawn.Rect.x}, {drawn.Rect.y}) {drawn.Rect.width} × {drawn.Rect.height} « {drawn.Text} »");
        }
    }

    /// <summary>
    /// The stub list has no enumerator, so the recipe is read through Count and the indexer.
    /// </summary>
    private static string Recipe(List<Build.ResourceTypeQuantity> recipe) =>
        string.Join(", ", Enumerable.Range(0, recipe.Count).Select(i => $"{recipe[i].resourceType} × {recipe[i].quantity}"));
}
