/*
 * Describes one configurable item: a serialized type, description, list of typed data values and
 * list of unlock requirements, plus run-time unlock state and GUI handles that are not serialized.
 * The typed lookups search Data by both name and value type and fall back to a caller-supplied
 * default. InitializeForGui registers the button images of the GUI element chosen by GuiElementId
 * and stores the handles it gets back. GuiElementId must therefore be set to a valid index before
 * it is called.
 */
using System.Collections.Generic;
using ElreRex.MobConf;
using System.Linq;
using UnityEngine;

namespace ElreRex.MobConf
{
    [System.Serializable]
    public class MobItem : MobSerializeable
    {
        [SerializeField] private string m_Type;
        [SerializeField] private string m_Description;
        [SerializeField] private List<MobValue> m_Data;
        [SerializeField] private List<MobItemRequirement> m_Requirements;

        public string Type { get { return m_Type; } set { m_Type = value; } }
        public string Name { get; set; }
        public int ID { get; set; }
        public string Description { get { return m_Description; } set { m_Description = value; } }


        // run-time data, not to be serialized
        [System.NonSerialized]
        private bool m_isUnlocked = false;
        [System.NonSerialized] private short m_GuiElementUp;
        [System.NonSerialized] private short m_GuiElementDown;
        [System.NonSerialized] private short m_GuiElementActive;


        /// <summary>
        /// Starts with empty lists, so the lookups and RequirementString work on a new item. The
        /// setters can replace these lists later, including with null.
        /// </summary>
        public MobItem()
        {
            Data = new List<MobValue>();
            Requirements = new List<MobItemRequirement>();
        }

        public List<MobValue> Data { get { return m_Data; } set { m_Data = value; } }
        public List<MobItemRequirement> Requirements { get { return m_Requirements; } set { m_Requirements = value; } }
        /// <summary>
        /// Read-only in public and false by default. Only the internal setter below changes it, so
        /// only code in this assembly can unlock an item.
        /// </summary>
        public bool isUnlocked { get { return m_isUnlocked; } }
        internal bool isUnlockedInternal { set { m_isUnlocked = value; } }

        /// <summary>
        /// When the item is locked, each requirement adds "money currency " if its currency name is
        /// non-empty, and adds its item name if RequiredItem is not negative. For example, one
        /// requirement of 50 "Gold" with RequiredItem -1 gives "Requirements: 50 Gold ". If nothing
        /// is added, the text is "Requirements: none".
        /// </summary>
        public string RequirementString
        {
            get
            {
                if (!isUnlocked)
                {
                    var sr = "";
                    foreach (var mobItemRequirement in Requirements)
                    {
                        if (mobItemRequirement.RequiredCurrency.Length > 0)
                            sr += mobItemRequirement.RequiredMoney + " " + mobItemRequirement.RequiredCurrency + " ";
                        if (mobItemRequirement.RequiredItem >= 0)
                        {
                            sr += mobItemRequirement.RequiredItemName + " ";
                        }
                    }
                    if (sr.Length == 0)
                        sr = "none";
                    return "Requirements: " + sr;
                }
                else
                    return "Unlocked";
            }
        }

        /// <summary>
        /// Returns the Value of the first Data entry with this name that is a MobIntValue. Entries
        /// with the same name but another value type are skipped, so an int and a float can share
        /// one name. Data is scanned twice, once by Any and once by Find.
        /// </summary>
        public int GetPropertyOrDefault(string propName, int Default)
        {
            if (Data.Any(d => ((d.Name == propName) && (d is MobIntValue))))
                return ((MobIntValue)Data.Find(d => ((d.Name == propName) && (d is MobIntValue)))).Value;
            else
                return Default;
        }

        /// <summary>
        /// Same search restricted to MobFloatValue. A float default such as 1f selects this
        /// overload, while a literal 1 selects the int one.
        /// </summary>
        public float GetPropertyOrDefault(string propName, float Default)
        {
            if (Data.Any(d => ((d.Name == propName) && (d is MobFloatValue))))
                return ((MobFloatValue)Data.Find(d => ((d.Name == propName) && (d is MobFloatValue)))).Value;
            else
                return Default;
        }

        /// <summary>
        /// Same search restricted to MobStringValue. A null default still selects this overload,
        /// since no other overload takes a reference type.
        /// </summary>
        public string GetPropertyOrDefault(string propName, string Default)
        {
            if (Data.Any(d => ((d.Name == propName) && (d is MobStringValue))))
                return ((MobStringValue)Data.Find(d => ((d.Name == propName) && (d is MobStringValue)))).Value;
            else
                return Default;
        }


        public int GuiElementId { get; set; }
        public short GuiElementUp { get { return m_GuiElementUp; } }
        public short GuiElementDown { get { return m_GuiElementDown; } }
        /// <summary>
        /// The setter can overwrite the handle that InitializeForGui registered.
        /// </summary>
        public short GuiElementActive { get { return m_GuiElementActive; } set { m_GuiElementActive = value; } }

        /// <summary>
        /// Indexes guiElements by GuiElementId, so an out-of-range id throws before anything is
        /// registered. Each Register call returns a short handle, and those handles are what
        /// GuiElementActive, GuiElementUp and GuiElementDown return afterwards.
        /// </summary>
        public void InitializeForGui(List<MobButtonValue> guiElements)
        {
            m_GuiElementActive = MobGlobal.GuiRepository.Register(guiElements[GuiElementId].ButtonSelected);
            m_GuiElementUp = MobGlobal.GuiRepository.Register(guiElements[GuiElementId].ButtonUp);
            m_GuiElementDown = MobGlobal.GuiRepository.Register(guiElements[GuiElementId].ButtonDown);
        }
    }
}
