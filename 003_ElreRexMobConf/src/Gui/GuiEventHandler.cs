using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ElreRex.MobConf.Gui
{
    /// <summary>
    /// Handles all GUI events and collects them
    /// </summary>
    public class GuiEventHandler : MonoBehaviour
    {
        List<GuiEventData> m_GuiEventData = new List<GuiEventData>();
        List<IGuiUpdateEvent> m_GuiUpdateEvents = new List<IGuiUpdateEvent>();
        List<short> m_ActiveElements = new List<short>();

        private Vector2 m_MousePosition;
        private Vector2 m_MouseVelocity;
        private float m_ClickTime;
        private bool m_isMouseDown;

        /// <summary>
        /// Register an IGuiMouseEvent interface to receive GUI mouse events
        /// </summary>
        /// <param name="rect">that rect that triggers the GUI event</param>
        /// <param name="iGuiMouseEvent">the class to notify</param>
        /// <returns>the id of the registred gui element</returns>
        public short Register(Rect rect, IGuiMouseEvent iGuiMouseEvent)
        {
            return Register(rect, Vector2.zero, iGuiMouseEvent);
        }

        public void Register(IGuiUpdateEvent updateEvent)
        {
            m_GuiUpdateEvents.Add(updateEvent);
        }
        
        /// <summary>
        /// Register an IGuiMouseEvent interface to receive GUI mouse events
        /// </summary>
        /// <param name="rect">that rect that triggers the GUI event</param>
        /// <param name="position">offset from the original rects position</param>
        /// <param name="iGuiMouseEvent">the class to notify</param>
        /// <returns>the id of the registred gui element</returns>
        public short Register(Rect rect, Vector2 position, IGuiMouseEvent iGuiMouseEvent)
        {
            GuiEventData data = new GuiEventData();
            data.Rect = rect;
            data.Position = position;
            data.Active = true;
            data.GuiElement = iGuiMouseEvent;

            m_GuiEventData.Add(data);

            // The id is the list index, so it stays valid only while nothing is removed and at
            // most short.MaxValue entries exist.
            return (short)(m_GuiEventData.Count - 1);
        }

        /// <summary>
        /// Toggles the active state of the GUIElement
        /// </summary>
        /// <param name="id">the id of the GUIElement</param>
        /// <param name="active">if true the elemnet gets updated and relives mouse events</param>
        public void Enable(short id, bool active)
        {
            // GuiEventData is a struct, so the copy must be written back for the change to take
            // effect.
            GuiEventData data = m_GuiEventData[id];
            data.Active = active;
            m_GuiEventData[id] = data;
        }

        /// <summary>
        /// Change the position of the GUIElement
        /// </summary>
        /// <param name="id">the id of the GUIElement</param>
        /// <param name="position">the new position of the GUIElement</param>
        public void UpdatePosition(short id, Vector2 position)
        {
            GuiEventData data = m_GuiEventData[id];
            data.Position = position;
            m_GuiEventData[id] = data;
        }

        public short Contains(Vector2 position)
        {
            foreach (GuiEventData data in m_GuiEventData)
            {
                if (data.Active && new Rect(data.Rect.x + data.Position.x, data.Rect.y + data.Position.y,
                            data.Rect.width, data.Rect.height).Contains(position))
                {
                    // IndexOf compares struct values, so two entries with identical fields return
                    // the first one's id. An id of -1 means no active rect holds the point.
                    return (short)m_GuiEventData.IndexOf(data);
                }
            }
            return -1;
        }


        void Update()
        {
            if (Input.GetMouseButton(0))
            {
                // Flips Y so touches share GUI coordinates, with the origin at the top left.
                Vector2 position = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
                if (Input.GetMouseButtonDown(0))
                {
                    // just Clicked on MobButton
                    m_MousePosition = position;
                    m_ClickTime = 0;
                    bool clickedOnElement = false;
                    // Every active rect under the touch receives the press, so overlapping
                    // elements such as a bar and its rows all see the same gesture.
                    foreach (GuiEventData data in m_GuiEventData)
                    {
                        if (data.Active && new Rect(data.Rect.x + data.Position.x, data.Rect.y + data.Position.y,
                            data.Rect.width, data.Rect.height).Contains(m_MousePosition))
                        {
                            short id = (short)m_GuiEventData.IndexOf(data);
                            m_ActiveElements.Add(id);
                            m_GuiEventData[id].GuiElement.OnMouseDown(id, m_MousePosition);
                            clickedOnElement = true;
                        }
                    }
                    // A touch that hits no element is ignored until the button is released.
                    if (clickedOnElement)
                    {
                        m_isMouseDown = true;
                    }
                }
                else if (m_isMouseDown)
                {
                    // mouse is still down and moved
                    Vector2 delta = position - m_MousePosition;

                    m_ClickTime += Time.deltaTime;
                    // Averages the newest velocity with the old one, a simple smoothing; a frame
                    // with zero deltaTime would divide by zero.
                    m_MouseVelocity += delta / Time.deltaTime;
                    m_MouseVelocity *= 0.5f;

                    m_MousePosition = position;


                    // send mouse event to active Gui elements
                    foreach (short id in m_ActiveElements)
                    {
                        m_GuiEventData[id].GuiElement.OnMouseMove(id, m_ClickTime, delta, m_MousePosition);
                    }
                }
            }
            else if (m_isMouseDown)
            {
                m_isMouseDown = false;
                // mouse button was just released

                // send mouse event to active Gui elements
                foreach (short id in m_ActiveElements)
                {
                    m_GuiEventData[id].GuiElement.OnMouseUp(id, m_ClickTime, m_MousePosition, m_MouseVelocity);
                }

                // The elements receiving move and up events are fixed at press time and released
                // here.
                m_ActiveElements.Clear();
            }

            // Update callbacks run every frame after input handling, whether or not any touch
            // happened.
            foreach (IGuiUpdateEvent event_ in m_GuiUpdateEvents)
            {
                event_.Update();
            }
        }


        private struct GuiEventData
        {
            public bool Active;
            public Rect Rect;
            public Vector2 Position;
            public IGuiMouseEvent GuiElement;
        }
    }
}
