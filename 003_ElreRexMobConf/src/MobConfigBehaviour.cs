/*
 * Boots MobGlobal with the GuiRepository and GuiEventHandler on the same object, then builds the
 * shop GUI from the loaded configuration. Start initializes MobGlobal first, stops if no
 * configuration came back, then indexes the item collections by name and runs SetupGui.
 * DisplayItemShop picks between the collection bar, updated in Update, and one item picker per
 * collection, drawn in OnGUI. OnGUI also lists each local account's name and balance. Time since
 * Start is recorded in minutes: on destroy as a level statistic, on quit as a game statistic,
 * saving the local config each time.
 */
namespace ElreRex.MobConf
{
	using System;
	using UnityEngine;
	using System.Collections.Generic;
	using ElreRex.MobConf.Gui;

	/// <summary>
	/// These attributes make Unity add both components, so the GetComponent calls in Start return
	/// them.
	/// </summary>
	[RequireComponent(typeof(GuiEventHandler))]
	[RequireComponent(typeof(GuiRepository))]
	public class MobConfigBehaviour : MonoBehaviour
	{
		public bool UseNetwork = false;

		public int ProjectId = 1;

		public bool DisplayItemShop = false;

		public Dictionary<string, MobItemCollection> ItemCollections => m_ItemCollections;

		private Dictionary<string, MobItemCollection> m_ItemCollections;
		private GuiItemCollectionBar m_GuiItemCollectionBar;
		private DateTime m_StartupTime;

		private void SetupGui()
		{
			MobGlobal.Config.InitializeForGui();

			m_GuiCollection = new List<GuiSelectItemView>();

			foreach (var itemCollection in m_ItemCollections)
			{
				// Button size is the larger screen side divided by 8 using integer math: 1920x1080
				// gives 240 px.
				m_GuiCollection.Add(new GuiSelectItemView(itemCollection.Key, 3, (int)Mathf.Max(Screen.width, Screen.height) / 8, itemCollection.Value.Items.ToArray()));
			}

			// Screen.height / 5 is integer division before the float conversion: 1080 gives 216.
			float arrowSize = Screen.height / 5;
			
			// With 1920x1080 and arrowSize 216, the rects are (0,0,1920,216), (852,216,1068,648)
			// and (0,216,960,432) as x, y, width, height.
			m_GuiItemCollectionBar = new GuiItemCollectionBar(
				new Rect(0, 0, Screen.width, arrowSize),
				new Rect(Screen.width * 0.5F - arrowSize * 0.5F, arrowSize, Screen.width * 0.5F + arrowSize * 0.5F, Screen.height - arrowSize * 2F),
				new Rect(0, arrowSize, Screen.width * 0.5F, arrowSize * 2F),
				MobGlobal.Config.ItemColletions.ToArray());

			// Called last, after the configuration's GUI setup, so the atlas packs whatever
			// textures are registered by then; 128 caps the quads and texts per frame.
			MobGlobal.GuiRepository.Initialize(128);
		}

		public void AddCredits(string currency, int amount)
		{
			MobGlobal.Local.AddCredits(currency, amount);
		}

		private void Start()
		{
			MobGlobal.Initialize(this.ProjectId, this.UseNetwork, this.GetComponent<GuiRepository>(), this.GetComponent<GuiEventHandler>());
			// Without a configuration the fields stay null, and Update and OnGUI check for that.
			if (MobGlobal.Config == null)
				return;

			m_ItemCollections = MobGlobal.Config.GetDictionary();
			// Shared start point for the minutes recorded in OnDestroy and OnApplicationQuit.
			m_StartupTime = System.DateTime.Now;
			SetupGui();
		}

		private void Update()
		{
			if (DisplayItemShop && m_GuiItemCollectionBar != null)
			{
				m_GuiItemCollectionBar.Update();
			}
		}

		private void OnGUI()
		{
			if (MobGlobal.Local != null && MobGlobal.Local.Accounts != null)
			{
				GUIStyle val = new GUIStyle();
				val.normal.textColor = Color.white;
				val.fontSize = 20;

				// One 20 px row per account, name at x 0 and balance at x 100.
				for (int i = 0; i < MobGlobal.Local.Accounts.Count; ++i)
				{
					GUI.Label(new Rect(0, i * 20, 80, 20), MobGlobal.Local.Accounts[i].Name, val);
					GUI.Label(new Rect(100, i * 20, 80, 20), MobGlobal.Local.Accounts [i].Balance.ToString(), val);
				}
			}

			if (!DisplayItemShop && m_GuiCollection != null)
				foreach (var view in m_GuiCollection) view.OnGUI();
		}

		private void OnDestroy()
		{
			if (MobGlobal.Local == null)
				return;
			// Elapsed minutes as a fraction: 90 seconds records 1.5.
			MobGlobal.Local.AddStatisticsLevel((float)DateTime.Now.Subtract(m_StartupTime).TotalMinutes);
			MobGlobal.SaveLocalConfig();
		}

		private void OnApplicationQuit()
		{
			if (MobGlobal.Local == null)
				return;
			MobGlobal.Local.AddStatisticsGame((float)DateTime.Now.Subtract(m_StartupTime).TotalMinutes);
			MobGlobal.SaveLocalConfig();
		}

		private List<GuiSelectItemView> m_GuiCollection;

		public Dictionary<string, MobItem> GetSelectedItems()
		{
			var result = new Dictionary<string, MobItem>();
			if (m_GuiCollection != null)
				foreach (var view in m_GuiCollection) result.Add(view.Name, view.SelectedItem());
			return result;
		}

		private class GuiSelectItemView
		{
			public string Name { get; set; }

			public MobItem[] Items { get { return m_Items; } set { m_Items = value; } }

			private MobItem[] m_Items;

			private string[] m_GuiSelectNames;
			private GUIStyle[] m_GuiStyles;
			private int m_GuiSelectedItem;
			private Texture2D[] m_UpTextures;
			private Texture2D[] m_DownTextures;
			private Texture2D[] m_SelectedTextures;

			private int m_Columns;
			private int m_ButtonSize;
			private Vector2 m_ScrollPosition;

			public GuiSelectItemView(string name, int columns, int buttonSize, MobItem[] items)
			{
				Name = name;
				Items = items;

				m_Columns = columns;
				m_ButtonSize = buttonSize;

				m_GuiSelectNames = new string[items.Length];
				m_GuiStyles = new GUIStyle[items.Length];

				m_UpTextures = new Texture2D[items.Length];
				m_DownTextures = new Texture2D[items.Length];
				m_SelectedTextures = new Texture2D[items.Length];

				for (int i = 0; i < items.Length; i++)
				{
					List<MobValue> values = items[i].Data;
					// Takes the item's first MobButtonValue; the cast of Find's result is null
					// when there is none, and the item then gets no textures.
					MobButtonValue button = (MobButtonValue) values.Find((MobValue it) => it is MobButtonValue);

					m_GuiStyles[i] = new GUIStyle();
					m_GuiStyles[i].normal.textColor = Color.yellow;
					m_GuiStyles[i].alignment = TextAnchor.MiddleCenter;
					// Font is one sixth of the button: 240 px buttons use size 40.
					m_GuiStyles[i].fontSize = buttonSize / 6;

					if (button != null)
					{
						Texture2D t;

						if (button.ButtonUp != null)
						{
							// 128x128 is a placeholder; LoadImage resizes to the decoded image.
							t = new Texture2D(128, 128);
							t.LoadImage(button.ButtonUp);
							m_GuiStyles[i].normal.background = t;
							m_UpTextures[i] = t;
						}

						if (button.ButtonDown != null)
						{
							t = new Texture2D(128, 128);
							t.LoadImage(button.ButtonDown);
							m_GuiStyles[i].active.background = t;
							m_DownTextures[i] = t;
						}

						if (button.ButtonSelected != null)
						{
							t = new Texture2D(128, 128);
							t.LoadImage(button.ButtonSelected);
							m_GuiStyles[i].focused.background = t;
							m_SelectedTextures[i] = t;
						}
					}

					m_GuiSelectNames[i] = items[i].Name;
				}
			}

			public MobItem SelectedItem()
			{
				return m_Items[m_GuiSelectedItem];
			}

			public void OnGUI()
			{
				GUILayout.BeginHorizontal();

				GUILayout.Label(Name, GUILayout.Width(m_ButtonSize * 2), GUILayout.Height(m_ButtonSize));
				m_ScrollPosition = GUILayout.BeginScrollView(m_ScrollPosition, GUILayout.Height(m_ButtonSize + 20));
				GUILayout.BeginHorizontal();
				for (int i = 0; i < m_Items.Length; i++)
				{
					if (i == m_GuiSelectedItem)
					{
						// The selected item shows its selected texture and the others their up
						// texture; the pressed look comes from the active state set in the
						// constructor.
						m_GuiStyles[i].normal.background = m_SelectedTextures[i];
						m_GuiStyles[i].normal.textColor = Color.yellow;
					}
					else
					{
						m_GuiStyles[i].normal.background = m_UpTextures[i];
						// Multiplying a Color scales all four channels, alpha included, so
						// unselected labels are dimmer and slightly translucent.
						m_GuiStyles[i].normal.textColor = Color.yellow * 0.9F;
					}

					if (GUILayout.Button(m_GuiSelectNames[i], m_GuiStyles[i], GUILayout.Width(m_ButtonSize), GUILayout.Height(m_ButtonSize)))
					{
						// A click moves the selection that SelectedItem and GetSelectedItems
						// report.
						m_GuiSelectedItem = i;
					}

				}
				GUILayout.EndHorizontal();
				GUILayout.EndScrollView();

				GUILayout.EndHorizontal();
			}
		}
	}
}
