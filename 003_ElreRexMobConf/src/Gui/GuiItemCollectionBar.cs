/*
 * Drives a horizontal strip of collection tabs, one square per MobItemCollection, each owning a
 * GuiItemBar of that collection's items. Dragging pans the strip and selects whichever tab lies
 * under the bar's center; a quick tap selects the tab under the release point. Each Update eases
 * the strip toward the selected tab with a damped spring and moves the tab hit areas with it. It
 * draws the tabs and updates every item bar, marking only the selected one visible, and collects
 * any open submenu item for the caller.
 */
using System;
using UnityEngine;

namespace ElreRex.MobConf.Gui
{
    class GuiItemCollectionBar : IGuiMouseEvent
    {
        MobItemCollection[] m_ItemCollections;

        Rect m_BarRect;
        Rect m_InfoRect;

        /// <summary>
        /// Event-handler ids of the tab hit areas, indexed like m_ItemCollections; used to map a
        /// hit-test id back to a collection index.
        /// </summary>
        short[] m_GuiEventHandlerIds;

        GuiItemBar[] m_GuiItemBars;

        float m_BarHorizontalScrollOffset;
        float m_BarHorizontalScroll;
        float m_BarHorizontalVelocity;
        float m_BarHorizontalScrollMax;
        float m_BarHorizontalGoal;

        internal bool ShowSubmenu = false;
        internal MobItem ShowSubmenuItem;

        /// <summary>
        /// Selected collection index, stored as a float and compared against int indices with ==.
        /// </summary>
        float m_SelectedItemCollection;

        bool m_isMouseDown;

        float m_ShowSubmenuOffset = 0f;

        internal GuiItemCollectionBar(Rect collectionBarRect, Rect itemBarRect, Rect infoRect, MobItemCollection[] itemCollections)
        {
            m_ItemCollections = itemCollections;
            m_BarRect = collectionBarRect;
            m_InfoRect = infoRect;

            m_BarHorizontalScrollMax = (itemCollections.Length - 1) * collectionBarRect.height;

            m_GuiEventHandlerIds = new short[itemCollections.Length];

            m_GuiItemBars = new GuiItemBar[itemCollections.Length];

            for (int i = 0; i < m_ItemCollections.Length; i++)
            {

                // Each item bar uses the strip height as its row size, so item icons match the tab
                // size.
                m_GuiItemBars[i] = new GuiItemBar(itemBarRect, (int)(collectionBarRect.height), m_ItemCollections[i].Items.ToArray());

                // Tab i's hit area is a square of the strip height at x = i * height, shifted each
                // frame by UpdatePosition. With height 120, tab 2 covers x 240 to 360 before the
                // shift.
                m_GuiEventHandlerIds[i] = MobGlobal.GuiEventHandler.
                    Register(new Rect(i * collectionBarRect.height,
                     0, collectionBarRect.height, collectionBarRect.height), this);
            }
        }

        internal void ClearShowSubmenu()
        {
            ShowSubmenu = false;
            ShowSubmenuItem = null;

            foreach (GuiItemBar bar in m_GuiItemBars)
            {
                bar.ShowSubmenu = false;
                bar.ShowSubmenuItem = null;
            }
        }


        /// <summary>
        /// Handles scrolling around bars and showing detaild menus
        /// </summary>
        internal void Update()
        {

            if (ShowSubmenu)
            {
                // While a submenu is open, the strip slides left by half the screen width plus the
                // full length of the tab row.
                m_ShowSubmenuOffset = Mathf.Lerp(m_ShowSubmenuOffset, -Screen.width * 0.5f - m_BarRect.height * m_ItemCollections.Length, 10 * Time.deltaTime);
            }
            else
            {
                m_ShowSubmenuOffset = Mathf.Lerp(m_ShowSubmenuOffset, 0, 10 * Time.deltaTime);
            }

            // Left edge of the tab row: the settled scroll plus the live drag, offset by center.x
            // - center.y of the bar rect. For a rect at y 0, tab i's center lands on the bar's
            // center once the scroll reaches -i * height.
            float barPositionRight = m_BarHorizontalScroll + m_BarHorizontalScrollOffset + m_BarRect.center.x - m_BarRect.center.y + m_ShowSubmenuOffset;

            // check if we're back from panning and the bar should move somewhere
            if (!m_isMouseDown)
            {
                // move back
                m_BarHorizontalScroll += m_BarHorizontalVelocity * Time.deltaTime;

                // Damped spring toward m_BarHorizontalGoal: velocity loses 20% per frame, then
                // gains a pull proportional to the distance scaled by 0.01 / deltaTime. At 60 fps,
                // 100 pixels past the goal adds -60 pixels per second.
                m_BarHorizontalVelocity *= 0.8f;

                m_BarHorizontalVelocity -= (m_BarHorizontalScroll - m_BarHorizontalGoal) * 0.01f / Time.deltaTime;
            }

            // Reset each frame and rebuilt from the item bars, so it stays true only while some
            // bar reports an open submenu.
            ShowSubmenu = false;
                // draw bars
                for (int i = 0; i < m_ItemCollections.Length; i++)
                {
                    // update bar click position
                    MobGlobal.GuiEventHandler.UpdatePosition(m_GuiEventHandlerIds[i], new Vector2(barPositionRight, 0));


                    // render bar button
                    MobGlobal.GuiRepository.RenderElement(new Rect(barPositionRight + i * m_BarRect.height, 0, m_BarRect.height, m_BarRect.height), (m_SelectedItemCollection == i) ? m_ItemCollections[i].GuiElementActive : m_ItemCollections[i].GuiElementUp, 0.5f);


                    // update item bars
                    m_GuiItemBars[i].Visible = (m_SelectedItemCollection == i);
                    // Each item bar is positioned at its tab's x, so the lists slide sideways
                    // together with the tabs.
                    m_GuiItemBars[i].Update(barPositionRight + i * m_BarRect.height);

                    if (m_GuiItemBars[i].ShowSubmenu)
                    {
                        ShowSubmenu = true;
                        ShowSubmenuItem = m_GuiItemBars[i].ShowSubmenuItem;
                    }

                }


        }

        public void OnMouseDown(short id, Vector2 mouseStartPosition)
        {
            m_BarHorizontalScrollOffset = 0;
            m_BarHorizontalVelocity = 0;
            m_isMouseDown = true;
        }

        public void OnMouseMove(short id, float time, Vector2 mouseRelativePosition, Vector2 mouseAbsolutePosition)
        {
            m_BarHorizontalScrollOffset += mouseRelativePosition.x;
            // Velocity is replaced with this frame's drag speed, not accumulated; the spring in
            // Update continues from it after release.
            m_BarHorizontalVelocity = (mouseRelativePosition.x) / Time.deltaTime;


            // Hit-tests the bar center. If the id found there (or -1) is not one of these tabs,
            // the selection stays unchanged.
            short tempID = MobGlobal.GuiEventHandler.Contains(m_BarRect.center);
            for (int i = 0; i < m_GuiEventHandlerIds.Length; i++)
            {

                if (m_GuiEventHandlerIds[i] == tempID)
                {
                    m_SelectedItemCollection = i;
                }
            }

        }

        public void OnMouseUp(short id, float time, Vector2 MouseEndPosition, Vector2 mouseEndVelocity)
        {

            // Releases within 0.15 seconds of the press count as taps and select the tab under the
            // release point.
            if (time < 0.15f)
            {
                short tempID = MobGlobal.GuiEventHandler.Contains(MouseEndPosition);
                for (int i = 0; i < m_GuiEventHandlerIds.Length; i++)
                {
                    if (m_GuiEventHandlerIds[i] == tempID)
                    {
                        m_SelectedItemCollection = i;
                    }
                }
            }

            m_isMouseDown = false;
            // Commits the drag into the settled scroll and aims the spring at the selected tab.
            // Selection 3 with height 120 gives goal -360.
            m_BarHorizontalScroll += m_BarHorizontalScrollOffset;
            m_BarHorizontalScrollOffset = 0;
            m_BarHorizontalGoal = -m_SelectedItemCollection * m_BarRect.height;
            m_isMouseDown = false;
        }
    }
}
