using System;
using System.Collections.Generic;
using UnityEngine;
using Math = System.Math;

namespace LanteFen;

/// <summary>
/// Contexte de mise en page du gabarit des fenêtres : empilement vertical
/// avec pas implicite, lignes, colonnes, zones défilantes.
/// </summary>
internal class EvrivikLayout
{
    private readonly Stack<float> _columnTops = new();
    private readonly Stack<(string key, float top)> _boxKeys = new();
    private readonly Stack<(string key, float height)> _scrollKeys = new();
    private readonly Stack<Frame> _frames = new();
    private Frame _frame;
    private int _owner;
    private int _counter;
    /// <summary>
    /// These are static, so only one slider and one text field can be active at a time across all
    /// windows. The keys carry the owner id, so equal call ranks in different windows do not
    /// collide.
    /// </summary>
    private static string _activeSlider;
    private static string _focusedField;

    /// <summary>Zone restante pour un contrôle à la position courante du flux.</summary>
    public float Width => _frame.Horizontal ? _frame.Width - (_frame.RowX - _frame.X) : _frame.Width;

    public void Begin(Rect area, int owner = 0)
    {
        // Each pass restarts the counter, so the same call order yields the same keys every frame.
        // Conditionally skipped controls shift the keys of all later ones.
        _frames.Clear();
        _owner = owner;
        _counter = 0;
        _frame = new Frame { X = area.x, Y = area.y, Width = area.width };
    }

    public void End()
    {
        // Only one open horizontal row is closed here. Columns, boxes and scrolls must be closed
        // by the caller.
        if (_frame.Horizontal) EndHorizontal();
    }

    /// <summary>
    /// Clé dérivée de l'identité de la fenêtre et du rang d'appel dans son
    /// gabarit : toujours la même d'une frame à l'autre.
    /// </summary>
    private string NextKey() => _owner + ":" + _counter++;

    private Rect Next(float width, float height)
    {
        if (_frame.Horizontal)
        {
            // A negative width takes whatever is left of the current row.
            var w = width < 0 ? _frame.Width - (_frame.RowX - _frame.X) : width;
            var r = new Rect(_frame.RowX, _frame.Y, w, height);
            _frame.RowX += w + EvrivikGui.Gap;
            _frame.RowHeight = Math.Max(_frame.RowHeight, height);
            return r;
        }
        else
        {
            var r = new Rect(_frame.X, _frame.Y, width < 0 ? _frame.Width : width, height);
            _frame.Y += height + EvrivikGui.Gap;
            return r;
        }
    }

    public void Space(float height = 8f)
    {
        // Inside a row, the height argument is applied as horizontal spacing.
        if (_frame.Horizontal) _frame.RowX += height;
        else _frame.Y += height;
    }

    /// <summary>Empile les contrôles suivants à la même hauteur.</summary>
    public void BeginHorizontal()
    {
        // The vertical frame is saved on the stack, and the working copy continues as a row at the
        // same Y.
        _frames.Push(_frame);
        _frame.Horizontal = true;
        _frame.RowX = _frame.X;
        _frame.RowHeight = 0;
    }

    public void EndHorizontal()
    {
        var h = _frame.RowHeight;
        _frame = _frames.Pop();
        // The parent advances by the tallest control plus the gap. Controls 22 and 40 high move Y
        // by 44.
        _frame.Y += h + EvrivikGui.Gap;
    }

    /// <summary>Colonne de largeur fixe ou restante, à remplir verticalement.</summary>
    public void BeginColumn(float width = -1)
    {
        // The column starts at the current row position. Its width is taken before the push, from
        // the enclosing row.
        var w = width < 0 ? _frame.Width - (_frame.RowX - _frame.X) : width;
        _frames.Push(_frame);
        _columnTops.Push(_frame.Y);
        _frame = new Frame { X = _frame.RowX, Y = _frame.Y, Width = w };
    }

    public void EndColumn()
    {
        var h = _frame.Y - _columnTops.Pop();
        var w = _frame.Width;
        _frame = _frames.Pop();
        // The parent row steps past the column and grows to at least the column's height.
        _frame.RowX += w + EvrivikGui.Gap;
        _frame.RowHeight = Math.Max(_frame.RowHeight, h);
    }

    private static readonly Dictionary<string, float> BoxHeights = new();

    /// <summary>
    /// Groupe de lignes sur fond encadré : le cadre se dessine derrière les
    /// contrôles avec la hauteur mémorisée à la frame précédente.
    /// </summary>
    public void BeginBox()
    {
        var key = NextKey();
        // A missing key reads 0, so on a box's first frame no frame is drawn. It appears one frame
        // later.
        BoxHeights.TryGetValue(key, out var height);
        if (height > 0) GUI.Box(new Rect(_frame.X, _frame.Y, _frame.Width, height), "");
        _frames.Push(_frame);
        // The content is inset 6 px on each side and 4 px from the top.
        _frame.X += 6f;
        _frame.Width -= 12f;
        _frame.Y += 4f;
        _boxKeys.Push((key, _frame.Y - 4f));
    }

    public void EndBox()
    {
        var (key, top) = _boxKeys.Pop();
        var bottom = _frame.Y;
        _frame = _frames.Pop();
        // The stored height is the content bottom minus the box top, plus 2. A top of 100 and
        // content ending at 160 store 62, and the parent resumes at 166.
        BoxHeights[key] = bottom - top + 2f;
        _frame.Y = bottom + 2f + 4f;
    }

    public void Label(string text, float width = -1)
    {
        // A multi-line label gets its height from TextHeight: "a\nb" gives 2 * 18 + 4 = 40.
        GUI.Label(Next(width, text.Contains("\n") ? EvrivikGui.TextHeight(text) : EvrivikGui.LineHeight), text,
            EvrivikGui.Label);
    }

    private bool Clicked(Rect rect)
    {
        if (!GUI.enabled) return false;
        var e = Event.current;
        // Only MouseDown counts, so a click fires on press and a release elsewhere does not cancel
        // it.
        if (e == null || e.type != EventType.MouseDown || !EvrivikGui.Contains(rect, e.mousePosition)) return false;
        EvrivikGui.NoteClick(_owner, e.mousePosition);
        EvrivikGui.Use(e);
        return true;
    }

    /// <summary>
    /// Réserve une zone libre du contenu pour des contrôles d'IMGUI brut.
    /// Les contrôles qui suivent se placent après elle.
    /// </summary>
    public Rect Area(float width, float height) => Next(width, height);

    /// <summary>
    /// Indique un clic dans une zone réservée par <see cref="Area"/>, en
    /// coordonnées locales. Si la lecture de <c>Event.button</c> échoue, le
    /// bouton vaut 0.
    /// </summary>
    public bool AreaClick(Rect rect, out Vector2 local, out int button)
    {
        local = Vector2.zero;
        button = -1;
        var e = Event.current;
        if (!GUI.enabled || e == null || e.type != EventType.MouseDown ||
            !EvrivikGui.Contains(rect, e.mousePosition)) return false;
        local = new Vector2(e.mousePosition.x - rect.x, e.mousePosition.y - rect.y);
        try
        {
            // If reading the button throws, the click still counts as the primary button.
            button = e.button;
        }
        catch (Exception)
        {
            button = 0;
        }

        EvrivikGui.NoteClick(_owner, e.mousePosition);
        EvrivikGui.Use(e);
        return true;
    }

    public bool Button(string text, float width = -1, float height = EvrivikGui.LineHeight)
    {
        var r = Next(width, height);
        var clicked = Clicked(r);
        EvrivikGui.DrawButton(r, text, false);
        return clicked;
    }

    public bool Toggle(bool value, string text, float width = -1)
    {
        var r = Next(width, EvrivikGui.LineHeight);
        // The flipped value is drawn in the same frame, so the check shows the change at once.
        if (Clicked(r)) value = !value;
        EvrivikGui.DrawCheck(r, text, value);
        return value;
    }

    /// <summary>Bouton-bascule pleine largeur avec voyant, pour les bascules de
    /// mode globaux sans étiquette latérale.</summary>
    public bool ToggleButton(bool value, string text, float width = -1, float height = EvrivikGui.LineHeight)
    {
        var r = Next(width, height);
        if (Clicked(r)) value = !value;
        EvrivikGui.DrawButton(r, text, value);
        return value;
    }

    /// <summary>Ligne de boutons mutuellement exclusifs, un seul sélectionné.</summary>
    public int Toolbar(int selected, string[] labels, float width = -1)
    {
        // The gaps are removed before dividing: 300 px for 3 labels gives (300 - 8) / 3 ≈ 97.3 px
        // each. At least one label is required.
        var w = ((width < 0 ? Width : width) - EvrivikGui.Gap * (labels.Length - 1)) / labels.Length;
        var started = _frame.Horizontal;
        // A row is opened only when none is open, so a toolbar inside a caller's row joins that
        // row.
        if (!started) BeginHorizontal();
        var result = selected;
        for (var i = 0; i < labels.Length; i++)
        {
            var r = Next(w, EvrivikGui.LineHeight);
            if (Clicked(r)) result = i;
            // The result is updated before drawing, so the clicked button is highlighted in the
            // same frame.
            EvrivikGui.DrawButton(r, labels[i], i == result);
        }

        if (!started) EndHorizontal();
        return result;
    }

    public float Slider(float value, float min, float max, float width = -1)
    {
        // Clé propre à ce curseur : l'état se communique par clés exclusivement,
        // jamais par référence au contrôle actif.
        var key = NextKey();
        var rect = Next(width, EvrivikGui.LineHeight);
        var track = new Rect(rect.x, rect.y + rect.height / 2 - 3, rect.width, 6);
        // An empty or reversed range pins the thumb at the start.
        var t = max > min ? Mathf.Clamp01((value - min) / (max - min)) : 0f;
        GUI.Box(track, "");
        // The thumb is 12 px wide, so its left edge travels over the track width minus 12.
        GUI.Box(new Rect(track.x + t * (track.width - 12), rect.y + 2, 12, rect.height - 4), "");
        var e = Event.current;
        if (e.type == EventType.MouseDown && EvrivikGui.Contains(rect, e.mousePosition))
        {
            _activeSlider = key;
            EvrivikGui.Use(e);
        }
        else if (e.type == EventType.MouseUp && _activeSlider == key)
        {
            _activeSlider = null;
            EvrivikGui.Use(e);
        }

        // After Use, the same event reads as Used, so the press that grabbed the slider also sets
        // the value in that pass.
        if (_activeSlider == key && (e.type == EventType.MouseDrag || e.type == EventType.MouseDown ||
                                     e.type == EventType.Used))
        {
            // The Max guard keeps a zero-width track from dividing by zero. The clamp keeps the
            // result within min..max.
            var x = Mathf.Clamp01((e.mousePosition.x - track.x) / Math.Max(1f, track.width));
            value = min + x * (max - min);
        }

        return value;
    }

    /// <summary>
    /// Zone de saisie textuelle gérée à la main : les frappes sont captées
    /// par Event.
    /// </summary>
    public string TextField(string value, int maxLength, float width = -1)
    {
        var key = NextKey();
        var rect = Next(width, EvrivikGui.LineHeight);
        var focused = _focusedField == key;
        var e = Event.current;
        if (e.type == EventType.MouseDown)
        {
            if (EvrivikGui.Contains(rect, e.mousePosition))
            {
                _focusedField = key;
                focused = true;
                EvrivikGui.Use(e);
            }
            else if (focused)
            {
                _focusedField = null;
                // Clicking elsewhere drops the focus without consuming the click, so the click
                // still reaches its target.
                focused = false;
            }
        }

        value ??= "";
        if (focused && e.type == EventType.KeyDown)
        {
            if (e.keyCode == KeyCode.Backspace)
            {
                if (value.Length > 0) value = value.Substring(0, value.Length - 1);
                EvrivikGui.Use(e);
            }
            else if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter || e.keyCode == KeyCode.Escape)
            {
                _focusedField = null;
                EvrivikGui.Use(e);
            }
            else if (e.character != 0 && !char.IsControl(e.character))
            {
                // maxLength counts characters. Control characters such as tab never reach this
                // branch.
                if (value.Length < maxLength) value += e.character;
                EvrivikGui.Use(e);
            }
        }

        // The caret blinks with a one-second period and is visible in the first half.
        var caret = focused && Time.realtimeSinceStartup % 1f < 0.5f;
        GUI.Box(rect, "");
        GUI.Label(new Rect(rect.x + 4, rect.y, rect.width - 8, rect.height), value + (caret ? "|" : ""),
            EvrivikGui.Label);
        return value;
    }

    /// <summary>
    /// True while any field in any window holds focus.
    /// </summary>
    public static bool IsTyping => _focusedField != null;

    private static readonly Dictionary<string, float> ScrollOffsets = new();
    private static readonly Dictionary<string, float> ContentHeights = new();

    /// <summary>Ouvre une zone défilante de hauteur fixe, à la molette.</summary>
    public void BeginScroll(float height, string id = null)
    {
        // Clé mémorisée dans la pile, pas recalculée à la fermeture : les
        // contrôles de la zone ont déjà consommé d'autres clés.
        var key = id ?? NextKey();
        // The zone always spans the full width of the current frame.
        var rect = Next(-1, height);
        ScrollOffsets.TryGetValue(key, out var offset);
        ContentHeights.TryGetValue(key, out var content);
        var e = Event.current;
        if (e.type == EventType.ScrollWheel && EvrivikGui.Contains(rect, e.mousePosition))
        {
            // Each unit of wheel delta scrolls 20 px.
            offset += e.delta.y * 20f;
            EvrivikGui.Use(e);
        }

        // The content height comes from the previous frame's EndScroll. Until then it is 0, and
        // the offset stays 0.
        offset = Mathf.Clamp(offset, 0, Math.Max(0, content - height));
        ScrollOffsets[key] = offset;

        if (content > height)
        {
            // The thumb is proportional but at least 20 px: height 200 and content 800 give 50.
            var thumb = Math.Max(20f, height * height / content);
            var thumbY = rect.y + (height - thumb) * (offset / (content - height));
            GUI.Box(new Rect(rect.x + rect.width - 6, thumbY, 6, thumb), "");
        }

        // The group clips the children and makes their coordinates local. The 8 px removed leave
        // room for the 6 px bar.
        GUI.BeginGroup(new Rect(rect.x, rect.y, rect.width - 8, height));
        _frames.Push(_frame);
        _scrollKeys.Push((key, height));
        // Starting Y at minus the offset moves the content up as the zone scrolls down.
        _frame = new Frame { X = 0, Y = -offset, Width = rect.width - 8 };
    }

    private struct Frame
    {
        public float X, Y, Width;
        public bool Horizontal;
        public float RowX, RowHeight;
    }

    public void EndScroll()
    {
        var key = _scrollKeys.Pop().key;
        ScrollOffsets.TryGetValue(key, out var offset);
        // Y plus the offset is the content height measured from 0. It includes the gap after the
        // last control.
        ContentHeights[key] = _frame.Y + offset;
        GUI.EndGroup();
        _frame = _frames.Pop();
    }
}
