/*
 * Packs every registered texture into one atlas and draws queued quads from it each frame with
 * immediate-mode GL; text labels are queued separately and drawn through IMGUI. Callers register
 * textures first, each getting its list index as an id, then call Initialize to build the atlas,
 * the material and fixed-capacity per-frame arrays. RenderElement appends one quad per call,
 * OnPostRender draws the queue and empties it, so quads must be resubmitted every frame. Text goes
 * the same way through RenderText and OnGUI, but its queue is only reset on the first write or
 * Update after an OnGUI pass.
 */
namespace ElreRex.MobConf.Gui
{
	using UnityEngine;
	using System.Collections.Generic;

	public class GuiRepository : MonoBehaviour
	{
		private List<Texture2D> Textures => m_Textures;

		private List<Texture2D> m_Textures = new List<Texture2D>();
	
		/// <summary>
		/// Set by Initialize and cleared by every Register, so a texture added after packing stops
		/// all drawing until Initialize runs again and rebuilds the atlas with it.
		/// </summary>
		private bool m_Initialized = false;

		private Texture2D m_CombinedTexture;
		/// <summary>
		/// UV rects from PackTextures, in the same order as m_Textures, so entry i belongs to the
		/// id that Register returned for texture i.
		/// </summary>
		private Rect[] m_CombinedTextureAtlas;

		private int m_MaxInstances = 0;

		/// <summary>
		/// Number of quads queued this frame; OnPostRender resets it to zero.
		/// </summary>
		private int m_CurrentInstance = 0;

		/** Storage of all the draw call data */
		private Rect[] m_DrawRects;
		private short[] m_DrawTextureIndex;
		private float[] m_DrawAlpha;

		/** Material used for rendering */
		private Material m_RenderMat;

		public short Register(byte[] texture)
		{
			// The 8x8 size is a placeholder; LoadImage resizes the texture to the decoded image.
			Texture2D binaryTexture = new Texture2D(8, 8, UnityEngine.TextureFormat.ARGB32, false);
			binaryTexture.LoadImage(texture);

			return Register(binaryTexture);
		}

		public short Register(Texture2D texture)
		{
			m_Initialized = false;
			m_Textures.Add(texture);

			// The id is the list index: the third registered texture gets 2.
			return (short) (m_Textures.Count - 1);
		}

		public void Initialize(short maxInstances)
		{
			// A new Initialize replaces the atlas and material of the last one.
			if (m_CombinedTexture != null) Destroy(m_CombinedTexture);
			if (m_RenderMat != null) Destroy(m_RenderMat);
			m_CombinedTexture = new Texture2D(1024, 1024);
			// Padding 4 and a 1024 maximum size; the returned rects are normalized 0..1 UVs.
			m_CombinedTextureAtlas = m_CombinedTexture.PackTextures(m_Textures.ToArray(), 4, 1024);

			m_Initialized = true;

			/** Initialize the call data arrays */
			m_DrawRects = new Rect[maxInstances];
			m_DrawTextureIndex = new short[maxInstances];
			m_DrawAlpha = new float[maxInstances];
			// The same capacity also sizes the text arrays below.
			m_MaxInstances = maxInstances;


			m_DrawTextRects = new Rect[maxInstances];
			m_DrawText = new string[maxInstances];
			m_DrawTextSize = new int[maxInstances];

			m_RenderMat = new Material(Shader.Find("Particles/Alpha Blended"));
		}

		public void RenderElement(Rect position, short id, float alpha)
		{
			// Calls made before Initialize, or after a later Register, are dropped with a log
			// message.
			if (!m_Initialized)
			{
				if (m_Textures.Count == 0)
				{
					Debug.LogError("No items avaliable in GuiRepository");
				}
				else
				{
					Debug.LogError("GuiRepository not initialized");
				}
			}
			else if (m_CurrentInstance >= m_MaxInstances)
			{
				// Past capacity the quad is dropped, not queued.
				Debug.LogError("GuiRepository full");
			}
			else {
				m_DrawRects[m_CurrentInstance] = position;
				m_DrawAlpha[m_CurrentInstance] = alpha;
				m_DrawTextureIndex[m_CurrentInstance] = id;
				m_CurrentInstance++;
			}
		}

		/// <summary>
		/// Set at the end of OnGUI. OnGUI runs several times per frame, for layout and repaint
		/// events, so the text queue is kept until the next writer or Update clears it.
		/// </summary>
		private bool m_GuiWasExecuted = false;
		private int m_CurrentTextInstance = 0;

		private Rect[] m_DrawTextRects;
		private string[] m_DrawText;
		private int[] m_DrawTextSize;

		public void RenderText(Rect position, string text, int size)
		{
			if (m_GuiWasExecuted)
			{
				m_GuiWasExecuted = false;
				m_CurrentTextInstance = 0;
			}

			m_DrawTextRects[m_CurrentTextInstance] = position;
			m_DrawText[m_CurrentTextInstance] = text;
			m_DrawTextSize[m_CurrentTextInstance] = size;
			m_CurrentTextInstance++;
		}

		private void Update()
		{
			// Update starts a fresh text queue for the frame once the previous one has been drawn.
			if (m_GuiWasExecuted)
			{
				m_GuiWasExecuted = false;
				m_CurrentTextInstance = 0;
			}
		}

		private void OnPostRender()
		{
			if (!m_Initialized)
				return;
		
			m_RenderMat.SetTexture("_MainTex", m_CombinedTexture);
			m_RenderMat.SetPass(0);

			/** Setup */
			GL.PushMatrix();
			// LoadOrtho maps 0..1 to the screen with the origin at the bottom left, unlike GUI
			// rects, which start at the top.
			GL.LoadOrtho();
			
			GL.Begin(GL.QUADS);
			
			/** Draw all instances */
			for (int i = 0; i < m_CurrentInstance; i++)
			{
				GL.Color(new Color(1.0F, 1.0F, 1.0F, m_DrawAlpha[i]));

				/** Calculate screenposition, flip y */
				float xMin = ((m_DrawRects[i].xMin) / Screen.width);
				// Example on a 1080-high screen: a rect from y 0 to 108 gives yMin 1 - 0.1 = 0.9
				// and yMax 1.0, a strip along the top.
				float yMin = 1.0F - ((m_DrawRects[i].yMax) / Screen.height);
				float xMax = xMin + (m_DrawRects[i].width / Screen.width);
				float yMax = yMin + (m_DrawRects[i].height / Screen.height);
				
				// Atlas UVs already use a bottom-left origin, so they need no flip.
				float texMinX = m_CombinedTextureAtlas[m_DrawTextureIndex[i]].xMin;
				float texMinY = m_CombinedTextureAtlas[m_DrawTextureIndex[i]].yMin;
				float texMaxX = m_CombinedTextureAtlas[m_DrawTextureIndex[i]].xMax;
				float texMaxY = m_CombinedTextureAtlas[m_DrawTextureIndex[i]].yMax;
				
				/** Draw vertices */
				GL.TexCoord2(texMinX, texMinY); GL.Vertex3(xMin, yMin, 0);
				GL.TexCoord2(texMaxX, texMinY); GL.Vertex3(xMax, yMin, 0);
				GL.TexCoord2(texMaxX, texMaxY); GL.Vertex3(xMax, yMax, 0);
				GL.TexCoord2(texMinX, texMaxY); GL.Vertex3(xMin, yMax, 0);
			}

			GL.End();

			GL.PopMatrix();
			m_CurrentInstance = 0;
		}

		private void OnGUI()
		{
			GUIStyle style = new GUIStyle();

			for (int i = 0; i < m_CurrentTextInstance; i++)
			{
				// Padding is half the font size on each side, for example 10 px for size 20.
				style.fontSize = (int)(m_DrawTextSize[i]);
				style.normal.textColor = Color.white;
				style.padding = new RectOffset(m_DrawTextSize[i] / 2, m_DrawTextSize[i] / 2, m_DrawTextSize[i] / 2, m_DrawTextSize[i] / 2);
				style.alignment = TextAnchor.MiddleLeft;

				if (m_DrawText[i] != null && m_DrawText.Length > 0)
				{
					GUI.Label(m_DrawTextRects[i], m_DrawText[i], style);
				}
			}

			m_GuiWasExecuted = true;
		}
	}
}
