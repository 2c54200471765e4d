/*
 * Runs a 3D main menu: a click in Update is raycast against four scene objects, and each hit moves
 * CameraTarget to that object's locator, sets the menu state and shows or hides ads, while the
 * Play object also loads a level at once. Every frame this transform's local pose is eased toward
 * zero offset and identity rotation, and CameraTarget's rotation toward the chosen locator's.
 * Update decides which dialogs are visible; OnGUI, which runs after it, draws them along with the
 * back button and loading notice.
 */
using UnityEngine;
using ElreRex;

public class MenuCameraController : MonoBehaviour {

	enum MenuState
	{
		Play,
		Settings,
		Level,
		HelpText
	};
	/// <summary>
	/// Starts in Play, so the back button stays hidden until another menu object is clicked.
	/// </summary>
	MenuState m_MenuState = MenuState.Play;

	public GameObject Play;
	public GameObject PlayLocator;
	public GameObject Settings;
	public GameObject SettingsLocator;
	public GameObject HelpText;
	public GameObject HelpTextLocator;
	public GameObject Level;
	public GameObject LevelLocator;
	public GameObject CameraTarget;
	public float Speed = 1.0f;
	public float Acceleration = 0.0f;
	public Texture LevelMenuTexture;
	public Texture LevelRightArrowTexture;
	public Texture LevelLeftArrowTexture;
	public Texture LevelBlackBackground;
	public Texture[] LevelStage;
	public Texture[] LevelStage_Locked;
	public Font LevelFont;
	public Font SmallFontHres;
	public Font SmallFontLres;
	/// <summary>
	/// Page shown in the level dialog, kept between 0 and StageCount; the page equal to StageCount
	/// shows only the coming-soon label.
	/// </summary>
	private int m_Stage = 0;

	private bool m_IsLoading = false;
	public int StageCount;

	/// <summary>
	/// Both flags are cleared and set again each Update, so a dialog appears only while the camera
	/// is within 4 units of its locator.
	/// </summary>
	private bool m_ShowLevelDialog = false;
	private bool m_ShowHelpDialog = false;
	
	void OnGUI()
	{
		GUIStyle st = new GUIStyle();
		st.normal.background = null;
		st.normal.textColor = new Color( 1, 0.671875f, 0.269531f );
		st.alignment = TextAnchor.MiddleCenter;
		st.font = LevelFont;
		
		if( m_MenuState != MenuState.Play )
		{
			// Back button in the lower-left corner, a square with side 9% of screen width.
			if( GUI.Button(new Rect(0, Screen.height - Screen.width*0.09f, Screen.width*0.09f, Screen.width*0.09f), LevelMenuTexture, st) )
			{
				m_MenuState = MenuState.Play;
				// The world pose is saved before CameraTarget moves and restored after; when this
				// transform sits under CameraTarget, that leaves the camera in place with a new
				// local offset that Update then eases back to zero. The target faces from the Play
				// locator toward the old camera position, tilted 60 degrees about X.
				Vector3 oldpos = transform.position;
				Quaternion oldrot = transform.rotation;
				CameraTarget.transform.position = PlayLocator.transform.position;
				CameraTarget.transform.rotation = Quaternion.LookRotation(  oldpos - PlayLocator.transform.position) * Quaternion.Euler(new Vector3(60,0,0));
				transform.position = oldpos;
				transform.rotation = oldrot;

				AdMobUnityPlugin.HideAds();
			}
		}
		if(m_ShowHelpDialog ) 
		{
			GUIStyle st2 = new GUIStyle();
			st2.normal.background = null;
			st2.normal.textColor = new Color( 1, 0.671875f, 0.269531f );
			st2.alignment = TextAnchor.UpperLeft;
			st2.fontSize = (int)(Screen.height * 0.04f);

			GUI.Label(new Rect(Screen.width/18, Screen.width/6, Screen.width - Screen.width/6, Screen.height - Screen.width/6) , "Instructions\n\nTo make Tappy jump just tap the screen.\nPipes too high to climb make him run into the other direction.\nWhen he is sliding up/down a pipe and you jump, he will\njump into the opposite direction.\nWhenever you want him to jump over an obstacle, you have to\ntap the screen before he reaches a pipe.\nMultiple tapping of the screen let Tappy fly, although he will\nloose speed.\n", st2);
		}
		
		if( m_ShowLevelDialog ) 
		{
			// The arrows step through pages 0 to StageCount; the Max and Min clamps repeat the
			// bounds already checked before each button.
			if( m_Stage > 0 && GUI.Button(new Rect(0, Screen.height/2 - Screen.width*0.045f, Screen.width*0.09f, Screen.width*0.09f), LevelLeftArrowTexture, st) )
			{
				m_Stage--;
				m_Stage = Mathf.Max(m_Stage, 0);
			}
			if( m_Stage < StageCount && GUI.Button(new Rect(Screen.width - Screen.width*0.09f, Screen.height/2 - Screen.width*0.045f, Screen.width*0.09f, Screen.width*0.09f), LevelRightArrowTexture, st) )
			{
				m_Stage++;
				m_Stage = Mathf.Min(m_Stage, StageCount);
			}

			// Pages below StageCount draw a 2 by 5 grid where id runs 0 to 9 and the level index
			// is id + m_Stage * 10, so page 1, id 3 gives 13, labelled 2-4, which loads Level_1-3
			// when 13 is at most GetMaxLevel.
			if( m_Stage < StageCount )
			{
				ConfigFile cf = new ConfigFile();
				for( int i=0; i<2; i++ )
				{
					for( int j=0; j<5; j++ )
					{
						int id = j + i * 5;
						// Columns start at (j - 2.5) * 15% of width from the centre, so j = 0 sits
						// at 12.5% of width and j = 4 at 72.5%; the first row sits 15% of width
						// above mid-height, the second at mid-height.
						Rect r = new Rect((j-2.5f) * Screen.width * 0.15f + Screen.width/2, (i-1) * Screen.width * 0.15f + Screen.height/2, Screen.width * 0.13f, Screen.width * 0.13f);

						if( id + m_Stage * 10 <= cf.GetMaxLevel() )
						{
							GUI.DrawTexture(r, LevelStage[m_Stage]);

							if( GUI.Button(r, (m_Stage+1).ToString() + "-" + (id+1).ToString(), st) )
							{
								// The first cell of page 0 opens the Intro scene rather than
								// Level_0-0.
								if( m_Stage == 0 && id == 0 )
								{								
									m_IsLoading = true;
									Application.LoadLevel("Intro");								
								}
								else
								{
									m_IsLoading = true;
									Application.LoadLevel("Level_" + m_Stage.ToString() + "-" + id.ToString());
								}
							}
						}
						else
						{
							GUI.DrawTexture(r, LevelStage_Locked[m_Stage]);
						}
					}
				}
			}
			else
			{
				GUI.Label(new Rect(Screen.width/2 - 128, Screen.height/2 - 128, 256, 256) , "Coming soon!", st);	
			}
		}


		if( m_IsLoading )
		{
			GUI.DrawTexture (new Rect(Screen.width/2 - 75, Screen.height/2 - 40, 150, 80), LevelBlackBackground);
			GUI.Label(new Rect(Screen.width/2 - 128, Screen.height/2 - 128, 256, 256) , "Loading ...", st);	
		}
	}

	// Use this for initialization
	void Start () {
	}

	/// <summary>
	/// Resets timeScale to 1 because all the easing in Update scales by Time.deltaTime and would
	/// not move at a timeScale of 0.
	/// </summary>
	void Awake()
	{
		AdMobUnityPlugin.HideAds();
		Time.timeScale = 1.0f;
	}

	// Update is called once per frame
	void Update () {

		// Fire1 at the mouse position is raycast from the main camera; a hit on any other collider
		// changes nothing, since the pose is only saved and restored.
		if( Input.GetButtonDown("Fire1") )
		{
			Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);

			RaycastHit info;
			if( Physics.Raycast(r, out info) )
			{
				Vector3 oldpos = transform.position;
				Quaternion oldrot = transform.rotation;
				if( info.collider.gameObject == Play )
				{
					CameraTarget.transform.position = PlayLocator.transform.position;
					CameraTarget.transform.rotation = Quaternion.LookRotation(  PlayLocator.transform.position - oldpos);
					m_MenuState = MenuState.Play;


					// GetMaxLevel is split into tens and units to pick the scene: 13 gives
					// Level_1-3, while 0 and 20 both open Intro.
					ConfigFile cf = new ConfigFile();
					int cl = cf.GetMaxLevel();
					int firstClLetter = cl/10;
					int secondClLetter = cl%10;
					if( (firstClLetter==0 && secondClLetter == 0) || cl == 20 )
					{
						m_IsLoading = true;
						Application.LoadLevel("Intro");
					}
					else
					{
						m_IsLoading = true;
						Application.LoadLevel("Level_" + firstClLetter + "-" + secondClLetter);		
					}
					AdMobUnityPlugin.HideAds();
				}
				else if( info.collider.gameObject == Settings )
				{
					CameraTarget.transform.position = SettingsLocator.transform.position;
					CameraTarget.transform.rotation = Quaternion.LookRotation(  SettingsLocator.transform.position - oldpos);
					m_MenuState = MenuState.Settings;
					AdMobUnityPlugin.ShowAds();
				}
				else if( info.collider.gameObject == Level )
				{
					CameraTarget.transform.position = LevelLocator.transform.position;
					CameraTarget.transform.rotation = Quaternion.LookRotation(  LevelLocator.transform.position - oldpos);
					m_MenuState = MenuState.Level;

					AdMobUnityPlugin.ShowAds();
				}
				else if( info.collider.gameObject == HelpText )
				{
					CameraTarget.transform.position = HelpTextLocator.transform.position;
					CameraTarget.transform.rotation = Quaternion.LookRotation(  HelpTextLocator.transform.position - oldpos);
					m_MenuState = MenuState.HelpText;

					AdMobUnityPlugin.ShowAds();
				}
				transform.position = oldpos;
				transform.rotation = oldrot;
			}
		}
	
		// Each frame closes a fraction Speed * deltaTime of the remaining gap; at Speed 1 and 60
		// frames per second that is about 1.7%.
		transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.identity, Speed * Time.deltaTime);
		transform.localPosition = Vector3.Lerp(transform.localPosition, Vector3.zero, Speed * Time.deltaTime);

		m_ShowLevelDialog = false;
		m_ShowHelpDialog = false;

		// Only the HelpText and Level states gate a dialog on distance; Settings just turns the
		// target.
		switch( m_MenuState )
		{
		case MenuState.Play:
			CameraTarget.transform.rotation = Quaternion.Slerp(CameraTarget.transform.rotation, PlayLocator.transform.rotation, Speed * Time.deltaTime);
			break;
		case MenuState.Settings:
			CameraTarget.transform.rotation = Quaternion.Slerp(CameraTarget.transform.rotation, SettingsLocator.transform.rotation, Speed * Time.deltaTime);
			break;
		case MenuState.HelpText:
			CameraTarget.transform.rotation = Quaternion.Slerp(CameraTarget.transform.rotation, HelpTextLocator.transform.rotation, Speed * Time.deltaTime);
			if( (transform.position-HelpTextLocator.transform.position).magnitude < 4 )
			{
				m_ShowHelpDialog = true;
			}
			break;
		case MenuState.Level:
			if( (transform.position-LevelLocator.transform.position).magnitude < 4 )
			{
				m_ShowLevelDialog = true;
			}
			CameraTarget.transform.rotation = Quaternion.Slerp(CameraTarget.transform.rotation, LevelLocator.transform.rotation, Speed * Time.deltaTime);
			break;
		}
	}
}
