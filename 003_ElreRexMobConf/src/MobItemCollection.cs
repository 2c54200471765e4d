/*
 * Groups MobItems under a serialized name and description, and gives the group its own GUI handles
 * in the same scheme MobItem uses. InitializeForGui registers the collection's three buttons
 * first, then each item's. Each one indexes the same guiElements list with its own GuiElementId.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElreRex.MobConf
{
    [System.Serializable]
    public class MobItemCollection : MobSerializeable
    {
        [SerializeField] private string m_Name;
        [SerializeField] private string m_Description;
        [SerializeField] private List<MobItem> m_Items;

        // run-time data, not to be serialized
        [System.NonSerialized] private short m_GuiElementUp;
        [System.NonSerialized] private short m_GuiElementDown;
        [System.NonSerialized] private short m_GuiElementActive;


        public string Name { get { return m_Name; } set { m_Name = value; } }
        public string Description { get { return m_Description; } set { m_Description = value; } }

        /// <summary>
        /// Has no setter, so callers add and remove items on the list created in the constructor.
        /// </summary>
        public List<MobItem> Items { get { return m_Items; } }


        public MobItemCollection()
        {
            m_Items = new List<MobItem>();
        }

        public int GuiElementId { get; set; }
        public short GuiElementUp { get { return m_GuiElementUp; } }
        public short GuiElementDown { get { return m_GuiElementDown; } }
        public short GuiElementActive { get { return m_GuiElementActive; } set { m_GuiElementActive = value; } }

        /// <summary>
        /// Items are initialized in list order. If an item's GuiElementId is out of range, the
        /// exception stops the loop, and the collection and earlier items are left registered while
        /// later items are not.
        /// </summary>
        public void InitializeForGui(List<MobButtonValue> guiElements)
        {
            m_GuiElementActive = MobGlobal.GuiRepository.Register(guiElements[GuiElementId].ButtonSelected);
            m_GuiElementUp = MobGlobal.GuiRepository.Register(guiElements[GuiElementId].ButtonUp);
            m_GuiElementDown = MobGlobal.GuiRepository.Register(guiElements[GuiElementId].ButtonDown);

            foreach (MobItem item in Items)
            {
                item.InitializeForGui(guiElements);
            }
        }
    }
}
