/*
 * Serializable category record holding an id, a name, a description and a GuiElement. Its GUI
 * setup forwards to that element, which registers the textures the category is drawn with.
 */
using System;

namespace ElreRex.MobConf
{
	[Serializable]
	public class MobCategory : MobSerializeable
	{
		#region Fields
		private int m_idCategory;
		private String m_Name;
		private String m_Description;
		private GuiElement m_GuiElement;
		#endregion

		#region Properties

		public int idCategory
		{
			get
			{
				return m_idCategory;
			}
			set
			{
				m_idCategory = value;
			}
		}

		public String Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		public String Description
		{
			get
			{
				return m_Description;
			}
			set
			{
				m_Description = value;
			}
		}

		public GuiElement GuiElement
		{
			get
			{
				return m_GuiElement;
			}
			set
			{
				m_GuiElement = value;
			}
		}
		#endregion

		public void InitializeForGui(System.Collections.Generic.List<MobButtonValue> guiElements)
		{
			// Throws NullReferenceException if no GuiElement was assigned or deserialized.
			this.GuiElement.InitializeForGui(guiElements);
		}
	}
}
