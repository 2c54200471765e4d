/*
 * Serializable GUI element record that keeps only its index into a button list. InitializeForGui
 * registers its selected, up and down textures with the GUI repository. Those handles are
 * non-serialized, so they hold zero after deserialization until InitializeForGui runs again.
 */
using System;
using System.Collections.Generic;

namespace ElreRex.MobConf
{
	[Serializable]
	public class GuiElement : MobSerializeable
	{
		#region Members
		[NonSerialized]
		private short m_GuiElementUp;
		[NonSerialized]
		private short m_GuiElementDown;
		[NonSerialized]
		private short m_GuiElementActive;
		#endregion

		#region Properties
		public int GuiElementId { get; set; }
		public short GuiElementUp
		{
			get
			{
				return m_GuiElementUp;
			}
		}

		public short GuiElementDown
		{
			get
			{
				return m_GuiElementDown;
			}
		}

		public short GuiElementActive
		{
			get
			{
				return m_GuiElementActive;
			}
			set
			{
				m_GuiElementActive = value;
			}
		}
		#endregion

		public void InitializeForGui(List<MobButtonValue> guiElements)
		{
			// GuiElementId indexes the passed list directly, so an id outside the list throws
			// ArgumentOutOfRangeException.
			m_GuiElementActive = MobGlobal.GuiRepository.Register(guiElements[GuiElementId].ButtonSelected);
			m_GuiElementUp = MobGlobal.GuiRepository.Register(guiElements[GuiElementId].ButtonUp);
			m_GuiElementDown = MobGlobal.GuiRepository.Register(guiElements[GuiElementId].ButtonDown);
		}
	}
}
