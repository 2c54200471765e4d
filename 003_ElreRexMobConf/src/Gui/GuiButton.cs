/*
 * Implements an image button. The constructor registers three images with the shared
 * GuiRepository, and registers the button with GuiEventHandler for mouse events inside its rect
 * and for per-frame updates. Mouse callbacks change the pressed state only while the button is
 * shown. The update callback draws the down image while pressed and the up image otherwise, and a
 * release inside the rect raises OnClick.
 */
using System;
using UnityEngine;

namespace ElreRex.MobConf.Gui
{
    /// <summary>
    /// A successed button with visual feedback on mousedown/up events
    /// </summary>
    class GuiButton : IGuiMouseEvent, IGuiUpdateEvent
    {
        private Rect m_Rect;
        private short m_ImageUp;
        private short m_ImageDown;
        private short m_ImageSelected;
        /// <summary>
        /// Buttons start hidden, so Show must be called before they draw or react to the mouse.
        /// </summary>
        private bool m_Visible = false;
        private bool m_Pressed = false;
        private bool m_Selected = false;
        private short m_ID;
        public EventHandler OnClick;

        public GuiButton(Rect rect, MobButtonValue image)
        {
            m_Rect = rect;

            // register our images
            m_ImageDown = MobGlobal.GuiRepository.Register(image.ButtonDown);
            m_ImageUp = MobGlobal.GuiRepository.Register(image.ButtonUp);
            m_ImageSelected = MobGlobal.GuiRepository.Register(image.ButtonSelected);

            // register our event handler
            m_ID = MobGlobal.GuiEventHandler.Register(m_Rect, this);
            MobGlobal.GuiEventHandler.Register(this);
        }

        public void Show()
        {
            m_Visible = true;
        }

        public void Hide()
        {
            m_Visible = false;
        }

        public void OnMouseDown(short id, Vector2 mouseStartPosition)
        {
            if (m_Visible)
            {
                m_Pressed = true;
            }
        }

        public void OnMouseMove(short id, float time, Vector2 mouseRelativePosition, Vector2 mouseAbsolutePosition)
        {
            if (m_Visible)
            {
                // Dragging out of the rect drops the visual press and dragging back in restores
                // it, judged by the absolute pointer position.
                m_Pressed = m_Rect.Contains(mouseAbsolutePosition);
            }
        }

        public void OnMouseUp(short id, float time, Vector2 MouseEndPosition, Vector2 mouseEndVelocity)
        {
            if (m_Visible)
            {
                // A release counts as a click only if the final pointer position is still inside
                // the rect; handlers receive null event args.
                m_Pressed = m_Rect.Contains(MouseEndPosition);

                // should we throw an event?
                if (m_Pressed && OnClick != null)
                    OnClick(this, null);

            }

            // Cleared even while hidden, so a button hidden mid-press is not drawn pressed when
            // shown again.
            m_Pressed = false;
        }

        /// <summary>
        /// Called every frame by GuiEventHandler; it draws nothing while the button is hidden.
        /// </summary>
        void IGuiUpdateEvent.Update()
        {
            if (m_Visible)
            {
                if (m_Pressed)
                {
                    MobGlobal.GuiRepository.RenderElement(m_Rect, m_ImageDown, 1);

                }
                else
                {
                    MobGlobal.GuiRepository.RenderElement(m_Rect, m_ImageUp, 1);
                }
            }
        }

        public override string ToString()
        {
            return "GuiButton (" + m_ID + ")";
        }
    }
}
