/*
 * Lays out a row of equal square slots inside a rectangle, draws each slot's frame texture plus
 * any assigned item texture once per frame, and snaps dragged positions onto slot corners.
 * CheckDistance and Update share a per-slot highlight alpha: a snap sets it to 0.5 and Update
 * fades it back to zero. ActiveItem fills the per-slot item id and texture arrays that Update
 * reads when it draws.
 */
using UnityEngine;

namespace ElreRex.MobConf.Gui
{
	class GuiSlots
	{
		#region Members

		private Rect m_Rect;
		private MobSlot[] m_Slots;
		private float m_SlotSize;
		private short m_SlotTextureId;

		private int[] m_ActiveItemId;
		private short[] m_ActiveItemTexId;
		private float[] m_ActiveItemAlpha;
		private float m_GlobalAlpha;
		private bool isVisible;

		#endregion

		#region Properties

		public Rect Rect
		{
			get
			{
				return m_Rect;
			}
		}

		public MobSlot[] Slots
		{
			get
			{
				return m_Slots;
			}
		}

		#endregion

		public GuiSlots(Rect rect, MobSlot[] slots)
		{
			m_Rect = rect;
			m_Slots = slots;
			// Register slot texture
			m_SlotTextureId = MobGlobal.GuiRepository.Register(MobGlobal.Config.GuiElements[MobGlobal.Config.SlotGuiElement].ButtonSelected);
			// Slots must fit both the height and an equal share of the width; for example, width
			// 300, height 80 and 5 slots give min(80, 60) = 60.
			m_SlotSize = Mathf.Min(rect.height, rect.width / slots.Length);

			m_ActiveItemId = new int[slots.Length];
			m_ActiveItemTexId = new short[slots.Length];
			m_ActiveItemAlpha = new float[slots.Length];
			for(int i = 0; i < slots.Length; ++i)
			{
				// -1 marks an empty slot, so Update draws only the frame texture there.
				m_ActiveItemId[i] = -1;
			}
		}

		public bool CheckDistance(Vector2 position, out Vector2 newPosition)
		{
			for(int i = 0; i < m_Slots.Length; ++i)
			{
				// Measures the distance to each slot's top-left corner, and the first slot closer
				// than 10 units wins.
				if(Vector2.Distance(new Vector2(m_Rect.xMin + i * m_SlotSize, m_Rect.yMin), position) < 10)
				{
					// Snaps to the matched slot's corner.
					newPosition = new Vector2(m_Rect.xMin + i * m_SlotSize, m_Rect.yMin);
					m_ActiveItemAlpha[i] = 0.5f;
					return true;
				}
			}

			newPosition = position;
			return false;
		}

		public void ActiveItem(MobSlot slot, int activeItemId, short activeItemTexId)
		{
			for(int i = 0; i < Slots.Length; ++i)
			{
				if(slot.Name == Slots[i].Name)
				{
					// Every slot whose name matches is updated; if no name matches, nothing
					// changes.
					m_ActiveItemId[i] = activeItemId;
					m_ActiveItemTexId[i] = activeItemTexId;
				}
			}
		}

		public void Update()
		{
			if(MobGlobal.GuiItemCollectionBar.ShowSubmenu)
			{
				isVisible = false;
			}
			else
			{
				isVisible = true;
			}

			// Eases the shared alpha toward 0.5 while no submenu is shown and toward 0 otherwise,
			// covering a fraction 8 × deltaTime of the gap each frame.
			m_GlobalAlpha = Mathf.Lerp(m_GlobalAlpha, isVisible ? 0.5f : 0.0f, 8f * Time.deltaTime);

			for(int i = 0; i < m_Slots.Length; ++i)
			{
				Rect rect = new Rect(m_Rect.xMin + i * m_SlotSize, m_Rect.yMin, m_SlotSize, m_SlotSize);
				MobGlobal.GuiRepository.RenderElement(rect, m_SlotTextureId, m_GlobalAlpha + m_ActiveItemAlpha[i]);
				if(m_ActiveItemId[i] != -1)
				{
					MobGlobal.GuiRepository.RenderElement(rect, m_ActiveItemTexId[i], m_GlobalAlpha + m_ActiveItemAlpha[i]);
				}
				// Decays the snap highlight set by CheckDistance toward zero at the same rate.
				m_ActiveItemAlpha[i] = Mathf.Lerp(m_ActiveItemAlpha[i], 0.0f, 8f * Time.deltaTime);
			}
		}

		public void Show()
		{
			isVisible = true;
		}

		public void Hide()
		{
			isVisible = false;
		}
	}
}
