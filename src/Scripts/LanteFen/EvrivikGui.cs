using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using Math = System.Math;

namespace LanteFen;

/// <summary>Toolkit IMGUI autonome : boutons, cases, libellés et panneaux
/// dessinés avec des styles figés, plus la trace des erreurs.</summary>
internal static class EvrivikGui
{
    /// <summary>
    /// One log source is shared by every caller of this toolkit.
    /// </summary>
    private static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("EvrivikGui");

    /// <summary>Après un premier échec d'Event.Use, on cesse de l'appeler.</summary>
    private static bool _useBroken;

    public const float LineHeight = 22f;
    public const float Gap = 4f;

    /// <summary>
    /// The bounds are half-open: a point on the right or bottom edge is outside. Two rects placed
    /// edge to edge therefore never both claim the same click.
    /// </summary>
    public static bool Contains(Rect r, Vector2 p) =>
        p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;

    public static void Use(Event e)
    {
        // Once Use has thrown, later calls return at once. After that, events are no longer
        // consumed for the rest of the session.
        if (_useBroken) return;
        try
        {
            e.Use();
        }
        catch (Exception exception)
        {
            _useBroken = true;
            Report("Event.Use", exception);
        }
    }

    private static readonly HashSet<string> Reported = new();
    private static readonly HashSet<int> ClickLogged = new();

    /// <summary>Trace discrète du premier clic reçu par chaque fenêtre.</summary>
    public static void NoteClick(int owner, Vector2 position)
    {
        // HashSet.Add returns false for an owner already seen, so each window logs only its first
        // click.
        if (ClickLogged.Add(owner))
            Log.LogInfo($"Fenêtre {owner} : premier clic reçu en ({position.x:0}, {position.y:0})");
    }

    private static GUIStyle CopyState(GUIStyle source, GUIStyleState state, TextAnchor alignment) => new()
    {
        alignment = alignment, richText = true, fontSize = source.fontSize,
        border = source.border, padding = source.padding, wordWrap = false,
        normal = { background = state.background, textColor = state.textColor }
    };

    private static GUIStyle _button;
    private static GUIStyle _buttonHover;
    private static GUIStyle _buttonOn;
    private static GUIStyle _check;

    /// <summary>Bouton dessiné avec des copies figées du style de bouton du jeu,
    /// en état normal, survolé ou actif.</summary>
    public static void DrawButton(Rect rect, string text, bool on)
    {
        // The styles are copied once from the skin active at the first draw. Later skin changes
        // are not picked up.
        if (_button == null)
        {
            var source = GUI.skin.button;
            _button = CopyState(source, source.normal, TextAnchor.MiddleCenter);
            // If the skin's hover or onNormal state has no background, the normal or active state
            // is used instead, so the box is never drawn without one.
            _buttonHover = CopyState(source, source.hover.background != null ? source.hover : source.normal,
                TextAnchor.MiddleCenter);
            _buttonOn = CopyState(source,
                source.onNormal.background != null ? source.onNormal : source.active, TextAnchor.MiddleCenter);
        }

        var hover = GUI.enabled && Event.current != null && Contains(rect, Event.current.mousePosition);
        var color = GUI.color;
        // The tint multiplies the caller's color and is restored after the draw, so an outer tint
        // still applies.
        if (on) GUI.color = color * new Color(0.65f, 0.9f, 1f, 1f);
        else if (!GUI.enabled) GUI.color = color * new Color(1f, 1f, 1f, 0.5f);
        GUI.Box(rect, text, on ? _buttonOn : hover ? _buttonHover : _button);
        GUI.color = color;
    }

    public static void DrawCheck(Rect rect, string text, bool on)
    {
        if (_check == null)
            _check = CopyState(GUI.skin.button, GUI.skin.button.normal, TextAnchor.MiddleCenter);
        // The 16 px box is centred vertically; a 22 px row gives a top offset of 3 px. The label
        // starts 20 px in, 4 px after the box.
        GUI.Box(new Rect(rect.x, rect.y + (rect.height - 16f) / 2f, 16f, 16f), on ? "x" : "", _check);
        GUI.Label(new Rect(rect.x + 20f, rect.y, rect.width - 20f, rect.height), text, Label);
    }

    public static void Report(string where, Exception e)
    {
        // The key joins place, type and message. A repeated failure logs once, but a message that
        // embeds changing values logs every time.
        var key = where + ": " + e.GetType().Name + ": " + e.Message;
        if (!Reported.Add(key)) return;
        Log.LogWarning($"{key}\n{e.StackTrace}");
    }

    private static GUIStyle _label;

    /// <summary>Le style <c>label</c> courant du jeu, figé à son premier usage.</summary>
    public static GUIStyle Label
    {
        get
        {
            if (_label == null)
            {
                var source = GUI.skin.label;
                _label = new GUIStyle
                {
                    richText = true, wordWrap = false, alignment = TextAnchor.MiddleLeft,
                    fontSize = source.fontSize, padding = source.padding
                };
                // Only the text color is copied, and the background stays unset, so labels draw no
                // backdrop.
                _label.normal.textColor = source.normal.textColor;
            }
            return _label;
        }
    }

    /// <summary>Le bouton courant du jeu sans police forcée.</summary>
    public static GUIStyle ButtonToggle => _buttonToggle ??= GUI.skin.button;

    /// <summary>Le panneau courant du jeu, figé, en texte riche aligné en haut
    /// à gauche.</summary>
    public static GUIStyle RichBox => _richBox ??= BoxStyle(13, TextAnchor.UpperLeft);

    private static GUIStyle _richBox;
    private static GUIStyle _buttonToggle;

    /// <summary>Un panneau du jeu sous le même contrat que <see cref="RichBox"/>,
    /// avec une taille de police et un alignement au choix.</summary>
    public static GUIStyle BoxStyle(int fontSize, TextAnchor alignment) => new()
    {
        alignment = alignment, richText = true, fontSize = fontSize,
        border = GUI.skin.box.border, padding = GUI.skin.box.padding,
        margin = GUI.skin.box.margin, wordWrap = GUI.skin.box.wordWrap,
        normal = { background = GUI.skin.box.normal.background,
            textColor = GUI.skin.box.normal.textColor }
    };

    /// <summary>
    /// Zero border, padding and margin make the texture fill the rect exactly.
    /// </summary>
    public static GUIStyle TextureStyle(Texture2D texture) => new()
    {
        border = new RectOffset(), padding = new RectOffset(), margin = new RectOffset(),
        normal = { background = texture }
    };

    /// <summary>
    /// The text is empty, so only the style's background texture shows.
    /// </summary>
    public static void DrawTexture(Rect rect, GUIStyle textureStyle) => GUI.Box(rect, "", textureStyle);

    /// <summary>Hauteur d'un texte sur plusieurs lignes : une ligne vide compte
    /// pour une ligne.</summary>
    public static float TextHeight(string text) =>
        Math.Max(1, text.Split('\n').Length) * 18f + Gap;
}
