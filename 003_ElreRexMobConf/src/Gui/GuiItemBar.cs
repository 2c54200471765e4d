/*
 * Lays out one vertical list of MobItems, each a GuiItemListEntry with its own icon and text hit
 * areas and an unlock detail window. The bar registers its whole rect for mouse events so vertical
 * drags can scroll the entries. The owning collection bar calls Update with a horizontal position.
 * Update eases the list up into view when Visible, or down to a rest position otherwise, and
 * slides it left while a submenu is open. It reports the open item through ShowSubmenu and
 * ShowSubmenuItem.
 */
using System;
using UnityEngine;

namespace ElreRex.MobConf.Gui
{
    class GuiItemBar : IGuiMouseEvent
    {
        GuiListEntry[] m_GuiListEntries;
        MobItem[] m_Items;
        Rect m_BarRect;

        int m_ItemTextureSize;

        short m_ArrowTexture;

        float m_VerticalRestPos;

        private bool m_ShowSubmenu = false;
        internal bool ShowSubmenu
        {
            get {return m_ShowSubmenu ; }
            // Turning the flag off resets every entry's drag state and closes each entry's detail
            // window through the entry's own setter. Turning it on only sets the flag.
            set 
            {
                if (!value)
                {
                    foreach (GuiListEntry entry in m_GuiListEntries)
                    {
                        entry.Reset();
                        entry.ShowSubmenu = false;
                    }
                }
                m_ShowSubmenu = value; }
        }
        internal MobItem ShowSubmenuItem;

        internal bool Visible;

        bool m_isMenu;

        bool m_BarLockVertical = false;
        float m_BarVerticalScrollOffset;
        float m_BarHorizontalScrollOffset;

        float m_BarVerticalScroll;
        float m_ShowSubmenuOffset = 0f;

        internal GuiItemBar(Rect itemBarRect, int itemTextureSize, MobItem[] items)
        {
            m_ItemTextureSize = itemTextureSize;
            m_BarRect = itemBarRect;
            m_ArrowTexture = MobGlobal.GuiRepository.Register(MobGlobal.Config.GuiElements[MobGlobal.Config.ArrowGuiElement].ButtonSelected);
            m_GuiListEntries = new GuiListEntry[items.Length];
            m_Items = items;

            MobGlobal.GuiEventHandler.Register(m_BarRect, this);
            for (int i = 0; i < items.Length; i++)
            {
                m_GuiListEntries[i] = new GuiItemListEntry(items[i], m_ArrowTexture);

                // The text hit area is the row to the right of the square icon. With texture size
                // 100 and a 600-wide bar, row 2 has text at x 100, y 200, 500 by 100, and icon at
                // x 0, y 200, 100 by 100. Both rects are relative, and the entry shifts them each
                // frame with UpdatePosition.
                m_GuiListEntries[i].RegisterText(MobGlobal.GuiEventHandler.
                    Register(new Rect(itemTextureSize,
                     i * itemTextureSize, itemBarRect.width - m_ItemTextureSize, m_ItemTextureSize),
                     m_GuiListEntries[i]));

                m_GuiListEntries[i].RegisterIcon(MobGlobal.GuiEventHandler.
                    Register(new Rect(0, i * itemTextureSize,
                     m_ItemTextureSize, m_ItemTextureSize),
                     m_GuiListEntries[i]));

                m_GuiListEntries[i].RegisterDetailWindow(new GuiUnlockItemWindow(items[i]));
            }
            // Rest position is one item height below the bar's bottom edge; the list eases there
            // when its collection is not selected.
            m_VerticalRestPos = itemBarRect.yMax + itemTextureSize;
            m_isMenu = false;
        }

        
        internal GuiItemBar(Rect itemBarRect, int itemTextureSize, short[] buttonIds, Delegate[] eventDelegates)
        {
            m_ItemTextureSize = itemTextureSize;
            m_BarRect = itemBarRect;

            m_isMenu = true;
        }

        internal void Update(float positionX)
        {

            if (ShowSubmenu)
            {
                // Mathf.Lerp with t = 10 * deltaTime covers about a sixth of the remaining
                // distance per frame at 60 fps, an ease-out toward the target. At very low frame
                // rates t clamps to 1 and the value snaps.
                m_ShowSubmenuOffset = Mathf.Lerp(m_ShowSubmenuOffset, -Screen.width, 10 * Time.deltaTime);
            }
            else
            {
                m_ShowSubmenuOffset = Mathf.Lerp(m_ShowSubmenuOffset, 0, 10 * Time.deltaTime);
            }

            // where to render bar??? at rest position or at centered position
            if (Visible)
            {
                m_BarVerticalScroll = Mathf.Lerp(m_BarVerticalScroll, m_BarRect.yMin, 10 * Time.deltaTime);
            }
            else
            {
                m_BarVerticalScroll = Mathf.Lerp(m_BarVerticalScroll, m_VerticalRestPos, 10 * Time.deltaTime);

            }

            Vector2 position = new Vector2(positionX + m_ShowSubmenuOffset, m_BarVerticalScroll);

            if (m_isMenu)
            {
                // currently not supported
            }
            else
            {
                // Writes the field directly so the setter's reset of every entry does not run each
                // frame; the flag is rebuilt below from the entries.
                m_ShowSubmenu = false;
                for (int i = 0; i < m_GuiListEntries.Length; i++)
                {
                    Vector2 listentryPosition = new Vector2(position.x, position.y + i * m_ItemTextureSize);

                    // While a leftward swipe locks the bar, the vertical offset shrinks by 20% per
                    // loop pass. With 5 entries that is about 0.33 of its value each frame.
                    if (m_BarLockVertical)
                        m_BarVerticalScrollOffset *= 0.8f;
                        
                    
                    if (m_GuiListEntries[i] is GuiItemListEntry)
                    {
                        // An icon drag zeroes vertical scrolling so the list does not shift under
                        // the dragged icon.
                        if (((GuiItemListEntry)m_GuiListEntries[i]).isDragging())
                            m_BarVerticalScrollOffset = 0;
                    }

                    if (m_GuiListEntries[i].ShowSubmenu)
                    {
                        ShowSubmenu = true;
                        ShowSubmenuItem = m_Items[i];
                    }

                    // Only the visible bar passes its scroll offset. Hidden bars draw rows
                    // unshifted, and the entries disable their hit areas.
                    m_GuiListEntries[i].Update(new Rect(listentryPosition.x, listentryPosition.y, m_BarRect.width, m_ItemTextureSize), (Visible) ? m_BarVerticalScrollOffset : 0, Visible, position);
                }



            }
        }

        // set mouse events
        public void OnMouseDown(short id, Vector2 mouseStartPosition)
        {
            // Offsets are relative to the current gesture: they start at zero on press and are
            // cleared on release.
            m_BarVerticalScrollOffset = 0;
            m_BarLockVertical = false;
        }

        public void OnMouseMove(short id, float time, Vector2 mouseRelativePosition, Vector2 mouseAbsolutePosition)
        {
            m_BarVerticalScrollOffset += mouseRelativePosition.y;
            m_BarHorizontalScrollOffset += mouseRelativePosition.x;
            // Once the drag has gone more than 20 pixels left, the bar counts as locked and Update
            // decays the vertical scroll.
            m_BarLockVertical = (m_BarHorizontalScrollOffset < -20);
        }

        public void OnMouseUp(short id, float time, Vector2 MouseEndPosition, Vector2 mouseEndVelocity)
        {
            m_BarLockVertical = false;
            m_BarVerticalScrollOffset = 0;
            m_BarHorizontalScrollOffset = 0;
        }
    }
}
