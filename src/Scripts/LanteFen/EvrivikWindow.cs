using System;
using UnityEngine;
using Rect = UnityEngine.Rect;

namespace LanteFen;

/// <summary>
/// Fenêtre du jeu dont le contenu est mis en page par un <see cref="EvrivikLayout"/>,
/// déplaçable par sa barre de titre sauf en mode modal.
/// </summary>
internal class EvrivikWindow
{
    private readonly int _id;
    private readonly Func<string> _title;
    private readonly Action<EvrivikLayout> _content;
    private readonly GUI.WindowFunction _function;
    private readonly EvrivikLayout _layout = new();
    private readonly bool _modal;
    public Rect Rect;

    public EvrivikWindow(int id, Rect rect, Func<string> title, Action<EvrivikLayout> content, bool modal = false)
    {
        _id = id;
        Rect = rect;
        _title = title;
        _content = content;
        _modal = modal;
        // Le délégué managé est converti implicitement en GUI.WindowFunction.
        _function = new Action<int>(Draw);
    }

    public void OnGUI()
    {
        // GUI.Window returns the rect moved by dragging. Storing it keeps the position for the
        // next frame.
        Rect = _modal ? GUI.ModalWindow(_id, Rect, _function, _title()) : GUI.Window(_id, Rect, _function, _title());
    }

    private void Draw(int id)
    {
        try
        {
            // The content area leaves 22 px for the title bar and 8 px margins at the sides.
            _layout.Begin(new Rect(8f, 22f, Rect.width - 16f, Rect.height - 28f), _id);
            _content(_layout);
            _layout.End();
        }
        catch (Exception e)
        {
            // Report logs each distinct error once. The message label replaces the content for
            // that frame.
            EvrivikGui.Report("Fenêtre " + _id, e);
            GUI.Label(new Rect(8f, 22f, Rect.width - 16f, 60f), "Erreur : " + e.Message, EvrivikGui.Label);
        }

        // The drag strip is registered after the content, so controls receive their events first.
        // It covers the top 20 px.
        if (!_modal) GUI.DragWindow(new Rect(0f, 0f, Rect.width, 20f));
    }
}
