/*
 * Drives EvrivikWindow one frame at a time and checks the rectangles its layout draws, how mouse
 * and key events move its controls, scrolling, error reporting, dragging and the styles EvrivikGui
 * builds. Each frame clears the shared GUI.Drawn list, sets Event.current and calls OnGUI, so the
 * content delegate runs once per frame and sees only that event. Slider drags, typing focus and
 * the box size carry from one frame to the next, which several tests exercise.
 */
namespace LanteFen.Tests;

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Fenêtre en (100, 50) : le contenu commence à (108, 72) sur l'écran.
public class WindowTests {
    private static EvrivikWindow Window(int id, Action<EvrivikLayout> content, bool modal = false) =>
        new(id, new Rect(100f, 50f, 300f, 400f), () => "Fenêtre", content, modal);

    private static List<GUIDrawn> Frame(EvrivikWindow window, EventType type = EventType.Repaint, float x = 0f, float y = 0f) =>
        Frame(window, new Event { type = type, mousePosition = new Vector2(x, y) });

    /// <summary>
    /// Copies the list because the next frame clears the same GUI.Drawn.
    /// </summary>
    private static List<GUIDrawn> Frame(EvrivikWindow window, Event e) {
        GUI.Drawn.Clear();
        Event.current = e;
        window.OnGUI();
        return GUI.Drawn.ToList();
    }

    private static Rect At(List<GUIDrawn> drawn, string text) => drawn.Single(d => d.Text == text).Rect;

    [Fact]
    public void OneFrameDrawsWhereTheLayoutPutsIt() {
        var window = Window(1, l => {
            l.Label("titre");
            l.Label("a\nb");
            l.BeginHorizontal();
            l.Label("g", 100f);
            l.Label("d");
            l.EndHorizontal();
            l.BeginHorizontal();
            l.BeginColumn(140f);
            l.Label("c1");
            l.Label("c2");
            l.EndColumn();
            l.BeginColumn();
            l.Label("c3");
            l.EndColumn();
            l.EndHorizontal();
            l.BeginBox();
            l.Label("dans");
            l.EndBox();
        });

        var first = Frame(window);
        Assert.Equal(new GUIDrawn(new Rect(100f, 50f, 300f, 400f), "Fenêtre", null), first[0]);
        // Rows are 22 high with 4 between: titre at 72, the two-line label 40 high at 98, the next
        // row at 142; a 100-wide g leaves d at 108 + 100 + 4 = 212, stretching to the right edge
        // at 392.
        Assert.Equal(new Rect(108f, 72f, 284f, 22f), At(first, "titre"));
        Assert.Equal(new Rect(108f, 98f, 284f, 40f), At(first, "a\nb"));
        Assert.Equal(new Rect(212f, 142f, 180f, 22f), At(first, "d"));
        // Columns stack their labels, c1 at 168 and c2 at 194; the second column starts at 108 +
        // 140 + 4 = 252 and takes the remaining 140.
        Assert.Equal(new Rect(108f, 194f, 140f, 22f), At(first, "c2"));
        Assert.Equal(new Rect(252f, 168f, 140f, 22f), At(first, "c3"));
        // Box content is inset 4 from the box top and 6 at each side, so its label is 284 - 12 =
        // 272 wide.
        Assert.Equal(new Rect(114f, 228f, 272f, 22f), At(first, "dans"));
        // The box background is missing on the first frame and appears on the second, 32 high.
        Assert.DoesNotContain(first, d => d.Text == "" && d.Rect.y == 224f);

        Assert.Contains(Frame(window), d => d.Text == "" && d.Rect.Equals(new Rect(108f, 224f, 284f, 32f)));
    }

    [Fact]
    public void ClicksDriveTheControlsUnlessDisabled() {
        bool check = false, on = false, disabledPressed = false;
        int tab = 0, pressed = 0;
        var window = Window(2, l => {
            check = l.Toggle(check, "case");
            on = l.ToggleButton(on, "mode");
            tab = l.Toolbar(tab, new[] { "un", "deux" });
            if (l.Button("ok")) {
                pressed++;
            }

            GUI.enabled = false;
            disabledPressed |= l.Button("non");
            GUI.enabled = true;
        });

        // Each click lands in one control's row: y 80 the toggle, 105 the toggle button, 130 the
        // toolbar with x 300 in its right half, 160 the ok button, 185 the disabled button.
        foreach (var (x, y) in new[] { (200f, 80f), (200f, 105f), (300f, 130f), (200f, 160f), (200f, 185f) }) {
            Frame(window, EventType.MouseDown, x, y);
        }

        Frame(window);
        Assert.True(check);
        Assert.True(on);
        Assert.Equal(1, tab);
        Assert.Equal(1, pressed);
        Assert.False(disabledPressed);
    }

    [Fact]
    public void SliderFollowsTheDragUntilReleased() {
        var value = 0f;
        var window = Window(3, l => value = l.Slider(value, 0f, 10f));
        // The track spans 108 to 392, so x 250 is its middle, 5 to three decimals; dragging past
        // the end clamps to 10, and after MouseUp a drag no longer moves it.
        Frame(window, EventType.MouseDown, 250f, 83f);
        Assert.Equal(5f, value, 3);
        Frame(window, EventType.MouseDrag, 500f, 83f);
        Assert.Equal(10f, value);
        Frame(window, EventType.MouseUp, 500f, 83f);
        Frame(window, EventType.MouseDrag, 108f, 83f);
        Assert.Equal(10f, value);
    }

    [Fact]
    public void TextFieldTakesKeysUpToItsLimitUntilReturn() {
        var text = "ab";
        var window = Window(4, l => text = l.TextField(text, 4));
        // The click gives the field focus; with a limit of 4 the e is dropped, Backspace removes
        // d, and Return ends typing so the x is ignored.
        Frame(window, EventType.MouseDown, 150f, 80f);
        Assert.True(EvrivikLayout.IsTyping);
        foreach (var c in "cde") {
            Frame(window, new Event { type = EventType.KeyDown, character = c });
        }

        Assert.Equal("abcd", text);
        Frame(window, new Event { type = EventType.KeyDown, keyCode = KeyCode.Backspace });
        Frame(window, new Event { type = EventType.KeyDown, keyCode = KeyCode.Return });
        Assert.False(EvrivikLayout.IsTyping);
        Frame(window, new Event { type = EventType.KeyDown, character = 'x' });
        Assert.Equal("abc", text);
    }

    [Fact]
    public void WheelScrollsWithinTheContent() {
        var window = Window(5, l => {
            l.BeginScroll(60f);
            for (var i = 0; i < 10; i++) {
                l.Label("ligne " + i);
            }

            l.EndScroll();
        });

        Assert.Equal(72f, At(Frame(window), "ligne 0").y);
        // A wheel delta of 3 moves the lines up 60; a delta of 100 stops at an offset of 200, ten
        // 26-high rows less the 60-high view.
        Assert.Equal(12f, At(Frame(window, new Event { type = EventType.ScrollWheel, mousePosition = new Vector2(150f, 90f), delta = new Vector2(0f, 3f) }), "ligne 0").y);
        Assert.Equal(-128f, At(Frame(window, new Event { type = EventType.ScrollWheel, mousePosition = new Vector2(150f, 90f), delta = new Vector2(0f, 100f) }), "ligne 0").y);
    }

    [Fact]
    public void AreaClickAnswersInLocalCoordinates() {
        Vector2? clicked = null;
        var button = -1;
        var window = Window(6, l => {
            // The area starts at the content origin (108, 72), so a click at (138, 82) is (30, 10)
            // locally, and the mouse button is passed back.
            if (l.AreaClick(l.Area(100f, 50f), out var local, out button)) {
                clicked = local;
            }
        });
        Frame(window, new Event { type = EventType.MouseDown, mousePosition = new Vector2(138f, 82f), button = 1 });
        Assert.Equal(new Vector2(30f, 10f), clicked);
        Assert.Equal(1, button);
    }

    [Fact]
    public void AnErrorInTheContentIsDrawnAndReportedOnce() {
        var window = Window(7, _ => throw new InvalidOperationException("cassé"));
        List<GUIDrawn> drawn = null;
        // The content throws on both frames; the second still draws the message, but the log holds
        // one report for both.
        var log = Host.Captured(() => {
            Frame(window);
            drawn = Frame(window);
        });

        Assert.Contains(drawn, d => d.Text == "Erreur : cassé");
        Assert.Single(log.Split('\n'), line => line.Contains("Fenêtre 7: InvalidOperationException: cassé"));
    }

    [Fact]
    public void AMovableWindowFollowsItsTitleBarAndAModalOneDoesNot() {
        // The drag starts in the title bar, above the content origin at y 72, so the movable
        // window shifts by the delta (30, 20); the modal one stays put.
        var drag = new Event { type = EventType.MouseDrag, mousePosition = new Vector2(180f, 80f), delta = new Vector2(30f, 20f) };
        var movable = Window(8, _ => { });
        Frame(movable, drag);
        Assert.Equal(new Rect(130f, 70f, 300f, 400f), movable.Rect);

        var modal = Window(9, _ => { }, modal: true);
        Frame(modal, new Event { type = EventType.MouseDrag, mousePosition = new Vector2(180f, 80f), delta = new Vector2(30f, 20f) });
        Assert.Equal(new Rect(100f, 50f, 300f, 400f), modal.Rect);
    }

    [Fact]
    public void TexturesAndBoxesAreDrawnWithTheGameSkin() {
        var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        GUI.Drawn.Clear();
        EvrivikGui.DrawTexture(new Rect(1f, 2f, 3f, 4f), EvrivikGui.TextureStyle(texture));
        Assert.Same(texture, GUI.Drawn.Single().Style.normal.background);

        var box = EvrivikGui.BoxStyle(15, TextAnchor.MiddleCenter);
        Assert.Equal((15, TextAnchor.MiddleCenter, true), (box.fontSize, box.alignment, box.richText));
        // Same checks that the style shares the skin's padding object, not a copy.
        Assert.Same(GUI.skin.box.padding, box.padding);
    }
}
