/*
 * Defines list rows for item bars. GuiListEntry holds two event-handler ids, for the icon and text
 * hit areas, and a detail window whose Show and Hide follow ShowSubmenu. GuiItemListEntry draws
 * one MobItem row. Pressing the icon drags it freely, while pressing the text starts a swipe that
 * can move only left. A visible row swiped past the screen's left edge opens the detail window,
 * which is updated each frame and closed once it reports inactive. Releasing the mouse resets all
 * drag state.
 */
using UnityEngine;

namespace ElreRex.MobConf.Gui
{
    public abstract class GuiListEntry : IGuiMouseEvent
    {
        protected GuiDetailWindow m_GuiDetailWindow;

        public GuiDetailWindow GuiDetailWindow
        {
            get { return m_GuiDetailWindow; }
            set { m_GuiDetailWindow = value; }
        }

        protected bool m_ShowSubmenu;
        /// <summary>
        /// A detail window must be registered first. Every assignment calls Show or Hide on it,
        /// even when the value is unchanged.
        /// </summary>
        public bool ShowSubmenu
        {
            get { return m_ShowSubmenu; }
            set
            {
                if (value)
                    m_GuiDetailWindow.Show();
                else
                    m_GuiDetailWindow.Hide();
                m_ShowSubmenu = value;
            }
        }


        protected short m_EventHandlerIdIcon;
        public short EventHandlerIdIcon
        {
            get { return m_EventHandlerIdIcon; }
        }

        protected short m_EventHandlerIdText;
        public short EventHandlerIdText
        {
            get { return m_EventHandlerIdText; }
        }

        public abstract void Update(Rect rect, float verticalOffset, bool visible, Vector2 pivot);
        public abstract void Reset();
        public abstract void OnMouseDown(short id, Vector2 mouseStartPosition);
        public abstract void OnMouseMove(short id, float time, Vector2 mouseRelativePosition, Vector2 mouseAbsolutePosition);
        public abstract void OnMouseUp(short id, float time, Vector2 MouseEndPosition, Vector2 mouseEndVelocity);

        /// <summary>
        /// These ids come from GuiEventHandler.Register; OnMouseDown compares them with the
        /// callback id to tell an icon press from a text press.
        /// </summary>
        public void RegisterIcon(short idIcon)
        {
            m_EventHandlerIdIcon = idIcon;
        }

        public void RegisterText(short idText)
        {
            m_EventHandlerIdText = idText;
        }

        public void RegisterDetailWindow(GuiDetailWindow guiDetailWindow)
        {
            m_GuiDetailWindow = guiDetailWindow;
        }

    }

    public class GuiItemListEntry : GuiListEntry
    {
        MobItem m_MobItem;

        short m_ArrowTexture;
        /// <summary>
        /// Set only by a press on the text area, and required before a swipe can open the detail
        /// window.
        /// </summary>
        bool m_isSelected;

        bool m_isDragging = false;

        Vector2 m_Offset;

        public GuiItemListEntry(MobItem mobItem, short arrowTexture)
        {
            m_MobItem = mobItem;
            m_ArrowTexture = arrowTexture;
        }

        public bool isDragging()
        {
            return m_isDragging;
        }

        public override void Update(Rect rect, float verticalOffset, bool visible, Vector2 pivot)
        {

            // Assigning ShowSubmenu = false both clears the flag and hides the window.
            if (m_ShowSubmenu)
            {
                m_GuiDetailWindow.Update();
                if (!m_GuiDetailWindow.Active)
                {
                    ShowSubmenu = false;
                }
            }

            // A dragged unlocked item draws an extra icon at the drag offset, while the row's own
            // icon below stays at the unshifted position.
            if (m_MobItem.isUnlocked && m_isDragging)
                MobGlobal.GuiRepository.RenderElement(new Rect(rect.x + m_Offset.x, rect.y + m_Offset.y + verticalOffset, rect.height, rect.height), m_MobItem.GuiElementUp, 0.5f);
            else
            {
                // Once a swipe passes 10 pixels sideways, the vertical offset is dropped so the
                // row moves only horizontally.
                if (Mathf.Abs(m_Offset.x) > 10)
                {
                    m_Offset.y = 0;
                }
                rect.x += m_Offset.x;
                rect.y += m_Offset.y + verticalOffset;
                // Opens the detail window when the row's left edge crosses x 0. For example,
                // rect.x 30 swiped by -40 gives -10.
                if (visible && rect.x < 0 && m_isSelected)
                {
                    ShowSubmenu = true;
                }
            }

            MobGlobal.GuiRepository.RenderElement(new Rect(rect.x, rect.y, rect.height, rect.height), m_MobItem.GuiElementUp, 0.5f);


            if (visible)
            {
                MobGlobal.GuiRepository.RenderText(new Rect(rect.x + rect.height, rect.y, rect.width - rect.height * 2, rect.height), m_MobItem.Name + "\n" + m_MobItem.RequirementString + "\n" + m_MobItem.Description, (int)(rect.height / 5));
                // Subtracting m_Offset.x keeps the arrow at its unswiped place. Its last argument
                // falls as vertical scroll grows, (1 - clamp01(|offset| * 0.01))^2: 50 pixels
                // gives 0.25, and 100 or more gives 0.
                MobGlobal.GuiRepository.RenderElement(new Rect(rect.xMax - m_Offset.x - rect.height, rect.y, rect.height, rect.height), m_ArrowTexture, Mathf.Pow(1 - Mathf.Clamp01(Mathf.Abs(verticalOffset) * 0.01f), 2));
                // Hit areas are registered relative to the bar, so the bar's current position is
                // applied as their offset each frame.
                MobGlobal.GuiEventHandler.UpdatePosition(m_EventHandlerIdIcon, pivot);
                MobGlobal.GuiEventHandler.UpdatePosition(m_EventHandlerIdText, pivot);
            }

            // Hidden rows disable their hit areas so they receive no presses.
            MobGlobal.GuiEventHandler.Enable(m_EventHandlerIdIcon, visible);
            MobGlobal.GuiEventHandler.Enable(m_EventHandlerIdText, visible);

        }

        public override void Reset()
        {
            m_Offset = Vector2.zero;
            m_isDragging = false;
            m_isSelected = false;
        }

        public override void OnMouseDown(short id, Vector2 mouseStartPosition)
        {
            m_Offset = Vector2.zero;
            // Which flag is set depends on which of the entry's two hit areas received the press.
            m_isSelected = (id == EventHandlerIdText);
            m_isDragging = (id == EventHandlerIdIcon);
        }

        public override void OnMouseMove(short id, float time, Vector2 mouseRelativePosition, Vector2 mouseAbsolutePosition)
        {
            if (m_isDragging)
            {
                m_Offset += mouseRelativePosition;
            }
            else
            {
                m_Offset.x += mouseRelativePosition.x;
                // Text swipes are clamped so the row can move only left.
                m_Offset.x = Mathf.Min(m_Offset.x, 0);
            }
        }

        public override void OnMouseUp(short id, float time, Vector2 MouseEndPosition, Vector2 mouseEndVelocity)
        {
            Reset();
        }
    }
}
