// Substitut de l'IMGUI de Unity (Event, GUI, styles). Rien n'est rendu : à chaque
// frame, GUI.Drawn garde ce qui a été dessiné, dans l'ordre, avec son rectangle à
// l'écran, son texte et son style. L'hôte pose Event.current pour chaque
// événement de la frame, lit GUI.Drawn et le vide.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum EventType {
        MouseDown,
        MouseUp,
        MouseDrag,
        KeyDown,
        ScrollWheel,
        Repaint,
        Used,
    }

    public enum KeyCode {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27,
        KeypadEnter = 271,
    }

    public enum TextAnchor {
        UpperLeft = 0,
        MiddleLeft = 3,
        MiddleCenter = 4,
    }

    public class Event {
        private Vector2 _screenPosition;

        public static Event current { get; set; }
        public EventType type { get; set; }
        public int button { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public Vector2 delta { get; set; }

        // Dans les coordonnées de la fenêtre ou du groupe en cours, comme Unity.
        public Vector2 mousePosition {
            get => new(_screenPosition.x - GUI.Origin.x, _screenPosition.y - GUI.Origin.y);
            set => _screenPosition = new Vector2(value.x + GUI.Origin.x, value.y + GUI.Origin.y);
        }

        public void Use() => type = EventType.Used;
    }

    public sealed record GUIDrawn(Rect Rect, string Text, GUIStyle Style);

    public static class GUI {
        private static readonly Stack<Vector2> Origins = new();
        private static Rect _window;

        // Comme les enveloppes de délégués de l'interop : construite depuis un
        // Action<int> par conversion implicite.
        public sealed class WindowFunction {
            private readonly Action<int> _function;

            private WindowFunction(Action<int> function) {
                _function = function;
            }

            public static implicit operator WindowFunction(Action<int> function) => new(function);

            public void Invoke(int id) => _function(id);
        }

        public static GUISkin skin { get; set; } = new();
        public static Color color { get; set; } = new(1f, 1f, 1f, 1f);
        public static bool enabled { get; set; } = true;
        public static List<GUIDrawn> Drawn { get; } = new();
        internal static Vector2 Origin { get; private set; }

        public static void Box(Rect position, string text) => Box(position, text, skin.box);

        public static void Box(Rect position, string text, GUIStyle style) => Draw(position, text, style);

        public static void Label(Rect position, string text, GUIStyle style) => Draw(position, text, style);

        private static void Draw(Rect position, string text, GUIStyle style) =>
            Drawn.Add(new GUIDrawn(new Rect(position.x + Origin.x, position.y + Origin.y, position.width, position.height), text, style));

        public static void BeginGroup(Rect position) {
            Origins.Push(Origin);
            Origin = new Vector2(Origin.x + position.x, Origin.y + position.y);
        }

        public static void EndGroup() => Origin = Origins.Pop();

        // Le contenu est dessiné dans le rectangle de la fenêtre ; le rectangle
        // rendu est celui que DragWindow a pu déplacer.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) {
            Draw(clientRect, text, null);
            var outer = _window;
            _window = clientRect;
            BeginGroup(clientRect);
            func.Invoke(id);
            EndGroup();
            var result = _window;
            _window = outer;
            return result;
        }

        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text) =>
            Window(id, clientRect, func, text);

        // Un glisser parti de la zone donnée déplace la fenêtre de son delta.
        public static void DragWindow(Rect position) {
            var e = Event.current;
            if (e == null || e.type != EventType.MouseDrag) {
                return;
            }

            var startX = e.mousePosition.x - e.delta.x;
            var startY = e.mousePosition.y - e.delta.y;
            if (startX < position.x || startX >= position.x + position.width || startY < position.y || startY >= position.y + position.height) {
                return;
            }

            _window.x += e.delta.x;
            _window.y += e.delta.y;
            e.Use();
        }
    }

    public class GUISkin {
        public GUIStyle box { get; set; } = new();
        public GUIStyle button { get; set; } = new();
        public GUIStyle label { get; set; } = new();
    }

    public class GUIStyle {
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public RectOffset border { get; set; } = new();
        public RectOffset padding { get; set; } = new();
        public RectOffset margin { get; set; } = new();
        public GUIStyleState normal { get; set; } = new();
        public GUIStyleState hover { get; set; } = new();
        public GUIStyleState active { get; set; } = new();
        public GUIStyleState onNormal { get; set; } = new();
    }

    public class GUIStyleState {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public class RectOffset {
    }
}
