using UnityEngine;

namespace ElreRex.MobConf.Gui
{
    /// <summary>
    /// Mouse or touch events that GuiEventHandler sends to an element whose rect was pressed;
    /// positions are GUI coordinates (origin top left), time is seconds since the press.
    /// </summary>
    public interface IGuiMouseEvent
    {
        void OnMouseDown(short id, Vector2 mouseStartPosition);
        void OnMouseMove(short id, float time, Vector2 mouseRelativePosition, Vector2 mouseAbsolutePosition);
        void OnMouseUp(short id, float time, Vector2 MouseEndPosition, Vector2 mouseEndVelocity);
    }

    /// <summary>
    /// Called by GuiEventHandler every frame after the input is handled.
    /// </summary>
    public interface IGuiUpdateEvent
    {
        void Update();
    }
}
