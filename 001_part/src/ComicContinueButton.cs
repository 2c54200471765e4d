/*
 * Shows a play button that first opens an instructions screen with two help images; pressing the
 * same button there loads NextLevelName and overlays a loading notice.
 */
using UnityEngine;

public class ComicContinueButton : MonoBehaviour
{
	public string NextLevelName = "Level_";
	public Texture LevelPlayTexture;
	public Texture LevelBlackBackground;
	public Texture Help_01;
	public Texture Help_02;
	public Font SmallFontHres;
	public Font SmallFontLres;

	/// <summary>
	/// Set by the first press; from then on OnGUI draws the instructions screen instead of the lone
	/// button.
	/// </summary>
	private bool m_HelpText = false;
	private bool m_Loading = false;

	void OnGUI()
	{
		if( m_HelpText )
		{
			GUIStyle st = new GUIStyle();
			st.normal.background = null;
			st.normal.textColor = new Color( 1, 0.671875f, 0.269531f );
			st.alignment = TextAnchor.UpperLeft;
			// Text size follows screen height: 1080 pixels gives 43.
			st.fontSize = (int)(Screen.height * 0.04f);
			
			GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), LevelBlackBackground);
			GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), LevelBlackBackground);
			GUI.Label(new Rect(Screen.width/18, Screen.width/6, Screen.width - Screen.width/6, Screen.height - Screen.width/6) , "Instructions\n\nTo make Tappy jump just tap the screen.\nPipes too high to climb make him run into\nthe other direction.\nWhen he is sliding up/down a pipe and you\njump, he will jump into the opposite direction.\nWhenever you want him to jump over an\nobstacle, you have to tap the screen before\nhe reaches a pipe.\nMultiple tapping of the screen let Tappy fly,\nalthough he will loose speed.\n", st);
			
			// Both help images are squares with side 30% of screen height, placed at 70% of width,
			// one 10% down and one ending 10% above the bottom.
			GUI.DrawTexture (new Rect (Screen.width * 0.7f, Screen.height * 0.1f, Screen.height * 0.3f, Screen.height * 0.3f), Help_01);
			GUI.DrawTexture (new Rect (Screen.width * 0.7f, Screen.height - Screen.height * 0.4f, Screen.height * 0.3f, Screen.height * 0.3f), Help_02);
			
			// Same rectangle as the first button, so the second tap lands in the same bottom-right
			// spot.
			if( GUI.Button(new Rect(Screen.width - Screen.width*0.1f, Screen.height - Screen.width*0.1f, Screen.width*0.09f, Screen.width*0.09f), LevelPlayTexture) )
			{
				m_Loading = true;
				Application.LoadLevel( NextLevelName );
			}
		}
		else if( GUI.Button(new Rect(Screen.width - Screen.width*0.1f, Screen.height - Screen.width*0.1f, Screen.width*0.09f, Screen.width*0.09f), LevelPlayTexture) )
		{
			m_HelpText = true;
		}
		// Checked after the buttons so the notice appears in the same pass that started the load.
		if( m_Loading )
		{
			GUIStyle st = new GUIStyle();
			st.normal.background = null;
			st.normal.textColor = new Color( 1, 0.8f, 0.5f );
			st.alignment = TextAnchor.MiddleCenter;
			st.font = SmallFontHres;

			GUI.DrawTexture (new Rect(Screen.width/2 - 75, Screen.height/2 - 30, 150, 60), LevelBlackBackground);
			GUI.Label(new Rect(Screen.width/2 - 128, Screen.height/2 - 128, 256, 256) , "Loading ...", st);	
		}
	}
}
