/*
 * Runs one playable level: Awake builds a physics Level from the avatar's start position and
 * registers its animation clips, and each FixedUpdate steps that simulation and copies the
 * returned position onto the avatar object. Update turns touches into jump commands, adds up play
 * time, scales wind, running sound and clip speeds to the avatar's speed, and enters a time-up
 * state after 300 seconds. Passing a set fraction of Boundary finishes the level, and OnGUI then
 * shows results with best-time saving and next, replay, restart and menu buttons; otherwise it
 * draws the in-game HUD. Time.timeScale is set to 0 to freeze each of these states and back to 1
 * to resume. UpdateBounds, run from OnDrawGizmos, refits Boundary to the level geometry and places
 * four thin edge colliders.
 */
using UnityEngine;
using ElreRex;
using ElreRex.Physics2D;
using Avatar = ElreRex.Physics2D.Avatar;

public class LevelBehaviour : MonoBehaviour
{
	/// <summary>
	/// Stage and level combine as StageNumber*10+LevelNumber for saved keys and are shown 1-based;
	/// stage 1, level 2 gives key 12 and the text "LEVEL 2-3".
	/// </summary>
	public int StageNumber = 0;
	public int LevelNumber = 0;
	public GameObject LevelGeometry;
	public GameObject AvatarGameObject;
	/// <summary>
	/// Static copy of AnimationGameObject, assigned in Awake, so that the static PlayAnimation
	/// callback and Update can reach the animated object.
	/// </summary>
	public static GameObject AnimationGameObjectStatic;
	public GameObject AnimationGameObject;
	/// <summary>
	/// Fraction of Boundary's width, kept within 0..1 by OnDrawGizmos, at which the run counts as
	/// finished; with min.x -10, width 40 and 0.95, the finish is at x = -10 + 40*0.95 = 28.
	/// </summary>
	public float FinishPosition = 0.95f;

	public GUIText GuiAvatarStateInfo = null;
	public float Velocity = 0f;
	
	/// <summary>
	/// Scene loaded by both Next buttons, on the results screen and during a replay.
	/// </summary>
	public string NextLevelName = "Level_";
	
	/// <summary>
	/// Read by FixedUpdate for the finish test; its serialized value is refitted whenever gizmos
	/// draw.
	/// </summary>
	public Bounds Boundary;
	
	public LevelSettings LocalLevelSettings = null;
	
	/// <summary>
	/// The first two flags pick OnGUI's branch, finished taking precedence; m_IsLoading adds the
	/// loading overlay on top and is set just before each LoadLevel.
	/// </summary>
	private bool m_IsFinished = false;
	private bool m_TimeUp = false;
	private bool m_IsLoading = false;
	
	private Vector3 m_NewAvatarPosition = Vector3.zero;
	
	private AudioSource m_WindAudioSource = null;
	
	/// <summary>
	/// A struct held in a field, so the code changes it in place through the field; copying it into
	/// a local variable and changing that would leave the field as it was.
	/// </summary>
	private LevelMeasurements m_LevelMeasurements = new LevelMeasurements();
	
	private Level m_Level;
	
	/// <summary>
	/// Static and edge-triggered: only the first frame of a touch sequence counts, so holding a
	/// finger down gives one jump.
	/// </summary>
	private static bool m_FirstTouch = true;
	
	/// <summary>
	/// Makes the timed ad display below happen at most once for this behaviour.
	/// </summary>
	private bool m_AdShown = false;
	
	private void Awake()
	{
		// timeScale is global and persists across scene loads, so it is set to 1 here so the level
		// starts unfrozen.
		Time.timeScale = 1f;
		
		Avatar.SetCollideDelegate(CollisionDelegate.Collide);
		
		// The simulation works in 2D and is seeded with the avatar's scene position; from then on
		// it owns the position, and FixedUpdate writes it back.
		m_Level = new Level(new Vec2(AvatarGameObject.transform.position));		
		m_Level.Play();	
		
		//Animation List:
		//Avatar State: 	Horizontal_Ground = 1, Fly = 2, Horizontal_Slide = 3, Horizontal_Inverse = 4
		//Avatar Direction:	Left = -1, Right = 1
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Fly_R", 1, false, Phase.PhaseState.Fly, Phase.PhaseState.Fly, 1, 1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Run_R", 1, false, Phase.PhaseState.Horizontal_Ground, Phase.PhaseState.Horizontal_Ground, 1, 1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Slide_R", 1, false, Phase.PhaseState.Horizontal_Slide, Phase.PhaseState.Horizontal_Slide, 1, 1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Fly_L", 1, false, Phase.PhaseState.Fly, Phase.PhaseState.Fly, -1, -1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Run_L", 1, false, Phase.PhaseState.Horizontal_Ground, Phase.PhaseState.Horizontal_Ground, -1, -1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Slide_L", 1, false, Phase.PhaseState.Horizontal_Slide, Phase.PhaseState.Horizontal_Slide, -1, -1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Runup_R", 1, true, Phase.PhaseState.Horizontal_Ground, Phase.PhaseState.Horizontal_Slide, 1, 1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Slidejump_R", 1, true, Phase.PhaseState.Horizontal_Slide, Phase.PhaseState.Fly, 1, -1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Approach_L", 1, true, Phase.PhaseState.Fly, Phase.PhaseState.Horizontal_Ground, -1, -1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Turn_L", 1, true, Phase.PhaseState.Horizontal_Ground, Phase.PhaseState.Horizontal_Ground, -1, 1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Jump_R", 1, true, Phase.PhaseState.Horizontal_Ground, Phase.PhaseState.Fly, 1, 1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Slideapproach_R", 1, true, Phase.PhaseState.Fly, Phase.PhaseState.Horizontal_Slide, 1, 1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Slideground_R", 1, true, Phase.PhaseState.Horizontal_Slide, Phase.PhaseState.Horizontal_Ground, 1, -1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Runup_L", 1, true, Phase.PhaseState.Horizontal_Ground, Phase.PhaseState.Horizontal_Slide, -1, -1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Slidejump_L", 1, true, Phase.PhaseState.Horizontal_Slide, Phase.PhaseState.Fly, -1, 1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Approach_R", 1, true, Phase.PhaseState.Fly, Phase.PhaseState.Horizontal_Ground, 1, 1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Turn_R", 1, true, Phase.PhaseState.Horizontal_Ground, Phase.PhaseState.Horizontal_Ground, 1, -1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Jump_L", 1, true, Phase.PhaseState.Horizontal_Ground, Phase.PhaseState.Fly, -1, -1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Slideapproach_L", 1, true, Phase.PhaseState.Fly, Phase.PhaseState.Horizontal_Slide, -1, -1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Slideground_L", 1, true, Phase.PhaseState.Horizontal_Slide, Phase.PhaseState.Horizontal_Ground, -1, 1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Slideair_R", 1, true, Phase.PhaseState.Horizontal_Slide, Phase.PhaseState.Fly, 1, 1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Slideair_L", 1, true, Phase.PhaseState.Horizontal_Slide, Phase.PhaseState.Fly, -1, -1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Flap_R", 1, true, Phase.PhaseState.Fly, Phase.PhaseState.Horizontal_Inverse, 1, 1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Flap_L", 1, true, Phase.PhaseState.Fly, Phase.PhaseState.Horizontal_Inverse, -1, -1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Slidegroundup_R", 1, true, Phase.PhaseState.Horizontal_Slide, Phase.PhaseState.Horizontal_Ground, 1, 1));
		m_Level.GetAvatar().AddAnimationEntry(new AnimationConfig.Entry("Slidegroundup_L", 1, true, Phase.PhaseState.Horizontal_Slide, Phase.PhaseState.Horizontal_Ground, -1, -1));
		// PlayAnimation is static and reads AnimationGameObjectStatic, which is assigned by the
		// next statement.
		m_Level.GetAvatar().SetAnimationCallback(LevelBehaviour.PlayAnimation);
		
		AnimationGameObjectStatic = AnimationGameObject;
		
		m_LevelMeasurements.Reset(StageNumber, LevelNumber);
		
		// Running loop on the avatar; Update then sets its volume to 1 only while a run clip
		// plays, and to 0 otherwise.
		AvatarGameObject.audio.clip = LocalLevelSettings.SoundRunning;
		AvatarGameObject.audio.Play();
		AvatarGameObject.audio.loop = true;
		
		// The wind source is added at runtime, and its volume and pitch follow the avatar's speed
		// in Update.
		m_WindAudioSource = gameObject.AddComponent<AudioSource>();
		m_WindAudioSource.clip = LocalLevelSettings.SoundWind;
		m_WindAudioSource.Play();
		m_WindAudioSource.loop = true;
		
		// Ads start hidden; Update shows them after 20 seconds of play or once a replay runs.
		AdMobUnityPlugin.HideAds();
	}

	/// <summary>
	/// Exactly one of three branches draws each call: the results screen, the time-up box or the
	/// in-game HUD. The loading overlay is drawn afterwards so it appears over whichever branch
	/// ran.
	/// </summary>
	private void OnGUI()
	{
		if(m_IsFinished == true)
		{
			// OnGUI runs several times per frame, so LevelSaved makes the record check and save
			// happen once per finish.
			if(m_LevelMeasurements.LevelSaved == false)
			{
				ConfigFile levelAccess = new ConfigFile();
				// The assignment inside the condition keeps the stored time for display; a new
				// record is saved only when that stored time is greater than this run's time, and
				// ToString treats a stored value above 90000000 as no earlier record.
				if((m_LevelMeasurements.OldRecordTime = levelAccess.GetLevelTime(StageNumber*10+LevelNumber)) > m_LevelMeasurements.ElapsedTime)
				{
					levelAccess.SetLevelTime(StageNumber*10+LevelNumber, m_LevelMeasurements.ElapsedTime);
					m_LevelMeasurements.NewRecord = true;
				}
				m_LevelMeasurements.LevelSaved = true;
			}
			
			GUIStyle _gaussGUIStyle = new GUIStyle();
			_gaussGUIStyle.normal.background = null; //this is the key line
			_gaussGUIStyle.normal.textColor = new Color(1.0f,0.8f,0.5f);
			_gaussGUIStyle.alignment = TextAnchor.MiddleCenter;
			// Screens narrower than 900 pixels get the normal font here, wider ones the big font.
			if(Screen.width < 900)
				_gaussGUIStyle.font = LocalLevelSettings.TextFont;
			else
				_gaussGUIStyle.font = LocalLevelSettings.TextFontBig;
			
			// Freezing time stops FixedUpdate, so the simulation does not move while the results
			// screen is shown.
			Time.timeScale = 0f;
			
			GUI.DrawTexture(new Rect(0,0,Screen.width, Screen.height), LocalLevelSettings.LevelCompleteTexture);
			GUI.Label(new Rect(Screen.width * 0.5f - 200f, Screen.height/2-200, 400, 400),  m_LevelMeasurements.ToString(),_gaussGUIStyle);
				
			// The four buttons form a right-hand column at x = 0.86 of width, each 0.09 of width
			// square, 0.15 of width apart; at 1000x600 they sit at y 25, 175, 325 and 475, each 90
			// pixels across.
			if(GUI.Button(new Rect(Screen.width-Screen.width*0.14f,Screen.height/2-Screen.width*0.275f,Screen.width*0.09f,Screen.width*0.09f),LocalLevelSettings.LevelNextTexture,_gaussGUIStyle))
			{
				Time.timeScale = 1f;
				m_IsLoading = true;
				// m_IsLoading is set first so this frame's overlay shows while the scene loads.
				Application.LoadLevel(NextLevelName);
			}
			
			if(GUI.Button(new Rect(Screen.width-Screen.width*0.14f,Screen.height/2-Screen.width*0.125f,Screen.width*0.09f,Screen.width*0.09f),LocalLevelSettings.LevelReplayTexture,_gaussGUIStyle))
			{
				m_IsFinished = false;
				// Replay keeps the recorded run. Its real time is kept in ReplayElapsedTime so
				// that FixedUpdate can show it again when the replay finishes; LevelSaved stays
				// true, so the replay's finish saves nothing.
				m_Level.Replay(0);
				
				m_LevelMeasurements.ReplayElapsedTime = m_LevelMeasurements.ElapsedTime;
				m_LevelMeasurements.ElapsedTime = 0f;
				
				Time.timeScale = 1f;
			}
			
			if(GUI.Button(new Rect(Screen.width-Screen.width*0.14f,Screen.height/2+Screen.width*0.025f,Screen.width*0.09f,Screen.width*0.09f),LocalLevelSettings.LevelRestartTexture,_gaussGUIStyle))
			{
				m_IsFinished = false;
				// Unlike Replay, this clears all measurements, including LevelSaved, so the next
				// finish is saved again.
				m_Level.Restart();			
				m_Level.Play();
				Time.timeScale = 1f;
				
				m_LevelMeasurements.Reset(StageNumber, LevelNumber);
			}
			
			if(GUI.Button(new Rect(Screen.width-Screen.width*0.14f,Screen.height/2+Screen.width*0.175f,Screen.width*0.09f,Screen.width*0.09f),LocalLevelSettings.LevelMenuTexture,_gaussGUIStyle))
			{
				m_IsLoading = true;
				Application.LoadLevel("Menu");
				Time.timeScale = 1f;
			}
		}
		else if(m_TimeUp == true)
		{
			GUIStyle _gaussGUIStyle = new GUIStyle();
			_gaussGUIStyle.normal.background = null; //this is the key line
			_gaussGUIStyle.normal.textColor = new Color(1.0f,0.8f,0.5f);
			_gaussGUIStyle.alignment = TextAnchor.MiddleCenter;
			_gaussGUIStyle.font = LocalLevelSettings.TextFont;
			
			// Shown after Update stops the run at 300 seconds; only Restart and Menu are offered,
			// at the same spots as on the results screen.
			GUI.DrawTexture(new Rect(Screen.width/2-75, Screen.height/2-30, 150, 60), LocalLevelSettings.LevelBlackBackground);
			GUI.Label(new Rect(Screen.width/2-128, Screen.height/2-128, 256, 256), "Time is up!", _gaussGUIStyle);
			
			if(GUI.Button(new Rect(Screen.width-Screen.width*0.14f,Screen.height/2+Screen.width*0.025f,Screen.width*0.09f,Screen.width*0.09f),LocalLevelSettings.LevelRestartTexture,_gaussGUIStyle))
			{
				// m_TimeUp must be cleared here or this branch would keep drawing after the
				// restart.
				m_IsFinished = false;
				m_Level.Restart();			
				m_Level.Play();
				m_TimeUp = false;
				Time.timeScale = 1f;
				
				m_LevelMeasurements.Reset(StageNumber, LevelNumber);
			}
			
			if(GUI.Button(new Rect(Screen.width-Screen.width*0.14f,Screen.height/2+Screen.width*0.175f,Screen.width*0.09f,Screen.width*0.09f),LocalLevelSettings.LevelMenuTexture,_gaussGUIStyle))
			{
				m_IsLoading = true;
				Application.LoadLevel("Menu");
				Time.timeScale = 1f;
			}
		}
		else
		{
			GUIStyle _gaussGUIStyle = new GUIStyle();
			_gaussGUIStyle.normal.background = null; //this is the key line
			_gaussGUIStyle.normal.textColor = new Color(1.0f,0.8f,0.5f);
			_gaussGUIStyle.alignment = TextAnchor.MiddleCenter;
			if(Screen.width < 900)
				_gaussGUIStyle.font = LocalLevelSettings.TextFontSmall;
			else
				_gaussGUIStyle.font = LocalLevelSettings.TextFont;
					
			
			
			// Timer box in the top-right corner, 12% of width wide and 6% of width tall, with the
			// text drawn over its texture.
			Rect LevelTimeRect = new Rect(Screen.width-Screen.width*0.12f,0,Screen.width*0.12f,Screen.width*0.06f);
			GUI.DrawTexture(LevelTimeRect,LocalLevelSettings.LevelTimeTexture);
			GUI.Label(LevelTimeRect,m_LevelMeasurements.GetTimeString(),_gaussGUIStyle);
			
			if(GUI.Button(new Rect(0,Screen.height-Screen.width*0.09f,Screen.width*0.09f,Screen.width*0.09f),LocalLevelSettings.LevelMenuTexture,_gaussGUIStyle))
			{
				m_IsLoading = true;
				Application.LoadLevel("Menu");
				Time.timeScale = 1f;
			}
			
			
			if(GUI.Button(new Rect(0,0,Screen.width*0.09f,Screen.width*0.09f),LocalLevelSettings.LevelRestartTexture,_gaussGUIStyle))
			{
				// During a replay this button restarts the replay, not the run; ReplayElapsedTime
				// is left as it is, so finishing still shows the original time.
				if(m_Level.IsReplay() == false)
				{
					Time.timeScale = 1f;
					m_Level.Restart();			
					m_Level.Play();
					
					m_LevelMeasurements.Reset(StageNumber, LevelNumber);
				}
				else
				{
					m_Level.Replay(0);
					
					m_LevelMeasurements.ElapsedTime = 0f;
					
					Time.timeScale = 1f;	
				}
			}
			
			// One slot shows Pause or Play depending on IsPlaying, and timeScale is changed with
			// it so the physics and the timer freeze together.
			if(m_Level.IsPlaying()==true)
			{
				if(GUI.Button(new Rect(Screen.width*0.125f,0,Screen.width*0.09f,Screen.width*0.09f),LocalLevelSettings.LevelPauseTexture,_gaussGUIStyle))
				{
					m_Level.Pause();
					Time.timeScale = 0f;
				}
			}
			else
			{
				if(GUI.Button(new Rect(Screen.width*0.125f,0,Screen.width*0.09f,Screen.width*0.09f),LocalLevelSettings.LevelPlayTexture,_gaussGUIStyle))
				{
					m_Level.Play();
					Time.timeScale = 1f;
				}
			}
			
			// During a replay a label and a bottom-right Next button let the player skip on
			// without waiting for the replay to finish.
			if(m_Level.IsReplay())
			{
				GUI.Label(new Rect(Screen.width/2-150,0,300,30),"Replay",_gaussGUIStyle);
				
				
				if(GUI.Button(new Rect(Screen.width-Screen.width*0.1f,Screen.height-Screen.width*0.1f,Screen.width*0.09f,Screen.width*0.09f),LocalLevelSettings.LevelNextTexture,_gaussGUIStyle))
				{
					Time.timeScale = 1f;
					m_IsLoading = true;
					Application.LoadLevel(NextLevelName);
				}
			}
		}
		
		if(m_IsLoading == true)
		{
			GUIStyle _gaussGUIStyle = new GUIStyle();
			_gaussGUIStyle.normal.background = null; //this is the key line
			_gaussGUIStyle.normal.textColor = new Color(1.0f,0.8f,0.5f);
			_gaussGUIStyle.alignment = TextAnchor.MiddleCenter;
			_gaussGUIStyle.font = LocalLevelSettings.TextFont;
			
			GUI.DrawTexture(new Rect(Screen.width/2-75, Screen.height/2-30, 150, 60), LocalLevelSettings.LevelBlackBackground);
			GUI.Label(new Rect(Screen.width/2-128, Screen.height/2-128, 256, 256), "Loading ...", _gaussGUIStyle);
		}
		
	}
	
	/// <summary>
	/// Timing and record data for the current attempt; Reset clears everything, while Replay clears
	/// only ElapsedTime.
	/// </summary>
	private struct LevelMeasurements
	{
		public int LevelNumber;
		public int StageNumber;
		
		public float ElapsedTime;
		public float ReplayElapsedTime;
		
		public bool LevelSaved;
		public bool NewRecord;
		
		public float OldRecordTime;
		
		public void Reset(int stageNumber, int levelNumber)
		{
			this.StageNumber = stageNumber;
			this.LevelNumber = levelNumber;
			this.ElapsedTime = 0f;
			this.ReplayElapsedTime = 0f;
			this.LevelSaved = false;
			this.NewRecord = false;
			this.OldRecordTime = 0f;
		}
				
		/// <summary>
		/// Stage and level are shown 1-based; for a new record the old time is left out when none
		/// was stored.
		/// </summary>
		public override string ToString()
		{
			if(NewRecord == false)
				return "LEVEL " + (StageNumber+1) + "-" + (LevelNumber+1) + " COMPLETED!" + "\n\n\n"
				+ "Time: " + GetTimeString() + "\n\n"
				+ "Best Time: " + GetBestTimeString() + "\n";
			else
				return "LEVEL " + (StageNumber+1) + "-" + (LevelNumber+1) + " COMPLETED!" + "\n\n\n"
				+ "New Best Time: " + GetTimeString() + "\n"
				+ (OldRecordTime > 90000000f ? "" : "Old Best Time: " + GetBestTimeString() + "\n");
		}
		
		/// <summary>
		/// The cast binds before the division, so whole seconds are split into minutes and seconds
		/// and the fraction gives hundredths; 125.5 gives "  2:05:50", with minutes padded with
		/// spaces to three characters.
		/// </summary>
		public string GetTimeString()
		{
			int minutes = (int)ElapsedTime / 60;
			int seconds = (int)ElapsedTime % 60;
			float floats100 = ElapsedTime - ((int)ElapsedTime);
			
			return minutes.ToString().PadLeft(3,' ') + ":" + seconds.ToString().PadLeft(2,'0') + ":" + ((int)(floats100*100)).ToString().PadLeft(2,'0');
		}
		
		/// <summary>
		/// Same format as GetTimeString, applied to the stored record time.
		/// </summary>
		public string GetBestTimeString()
		{
			int minutes = (int)OldRecordTime / 60;
			int seconds = (int)OldRecordTime % 60;
			float floats100 = OldRecordTime - ((int)OldRecordTime);
			
			return minutes.ToString().PadLeft(3,' ') + ":" + seconds.ToString().PadLeft(2,'0') + ":" + ((int)(floats100*100)).ToString().PadLeft(2,'0');
		}
	}
	
	/// <summary>
	/// WaitForSeconds counts scaled time, so while timeScale is 0 this wait pauses and the ads stay
	/// visible longer.
	/// </summary>
	private System.Collections.IEnumerator HideAdsAgain()
	{
        yield return new WaitForSeconds(10f);
		AdMobUnityPlugin.HideAds();
    }
	
	private void Update()
	{
		UpdateInput();
		
		// After 20 seconds of play, or at once in a replay, the ads are shown once, and the
		// coroutine hides them again after a further 10 seconds.
		if(m_AdShown == false && (m_LevelMeasurements.ElapsedTime > 20f || m_Level.IsReplay() == true))
		{
			Debug.Log("Show Ads");
			AdMobUnityPlugin.StartAds();
			AdMobUnityPlugin.ShowAds();
			
			m_AdShown = true;
			
			StartCoroutine(HideAdsAgain());
		}
		
		if(m_Level.IsPlaying())	{
			// The static PlayAnimation can only set this flag; the sound is played here, where the
			// instance's LocalLevelSettings is available.
			if(m_SoundToPlay == 1)
			{
				AnimationGameObject.audio.PlayOneShot(LocalLevelSettings.SoundApproach);
				m_SoundToPlay = 0;
			}
			
			Vec2 vec = m_Level.GetAvatar().GetVelocity(0);
			float len = vec.magnitude;
			// Wind is silent until the speed reaches about 1.22 and is at full volume from about
			// 1.87; at speed 1.5 the volume is 1.5*1.5*0.5 - 0.75 = 0.375, and the pitch equals
			// the speed.
			m_WindAudioSource.volume = Mathf.Clamp01(len * len * 0.5f -0.75f);
			m_WindAudioSource.pitch = len;
			AnimationGameObject.audio.volume = len + 0.5f;
			
			// Time accumulates only while the level is playing, using scaled deltaTime, so pauses
			// and frozen screens add nothing.
			m_LevelMeasurements.ElapsedTime += Time.deltaTime;
			
			// 300 seconds is a five-minute limit; pausing the level and freezing time hand control
			// to OnGUI's time-up branch.
			if(m_LevelMeasurements.ElapsedTime > 300f)
			{
				m_TimeUp = true;
				m_Level.Pause();
				Time.timeScale = 0f;
			}
			
			//Animation
			float playSpeed = m_Level.GetAvatar().GetVelocity(0).magnitude * 3f;
		
			// Playing the clip that is already playing keeps it as the one active clip while its
			// speed is updated each frame; the running sound is audible only during a run clip.
			if(AnimationGameObjectStatic.animation.IsPlaying("Run_R"))
			{
				AnimationGameObjectStatic.animation.Play("Run_R");
				AnimationGameObjectStatic.animation["Run_R"].speed = playSpeed;
				
				AvatarGameObject.audio.volume = 1f;
				AvatarGameObject.audio.pitch = playSpeed * 0.4f;
			}
			else if(AnimationGameObjectStatic.animation.IsPlaying("Run_L"))
			{
				AnimationGameObjectStatic.animation.Play("Run_L");
				AnimationGameObjectStatic.animation["Run_L"].speed = playSpeed;
				
				AvatarGameObject.audio.volume = 1f;
				AvatarGameObject.audio.pitch = playSpeed * 0.4f;
			}
			else
			{
				AvatarGameObject.audio.volume = 0f;
			}
			
			if(AnimationGameObjectStatic.animation.IsPlaying("Fly_R"))
			{
				AnimationGameObjectStatic.animation.Play("Fly_R");
				// Fly clips run at twice playSpeed, capped at 8, which is reached from an avatar
				// speed of about 1.33.
				AnimationGameObjectStatic.animation["Fly_R"].speed = Mathf.Clamp(playSpeed * 2f,0f,8f);
			}
			else if(AnimationGameObjectStatic.animation.IsPlaying("Fly_L"))
			{
				AnimationGameObjectStatic.animation.Play("Fly_L");
				AnimationGameObjectStatic.animation["Fly_L"].speed = Mathf.Clamp(playSpeed * 2f,0f,8f);
			}
		}
		else
		{
			// While the level is not playing, each sound loses 10% of its volume per frame,
			// falling to about 35% after 10 frames.
			m_WindAudioSource.volume = m_WindAudioSource.volume*0.9f;
			AnimationGameObject.audio.volume = AnimationGameObject.audio.volume*0.9f;
			
			AvatarGameObject.audio.volume = AvatarGameObject.audio.volume*0.9f;
		}
	}
	
	/// <summary>
	/// Level.Update advances the simulation one step and returns the avatar's position; because
	/// FixedUpdate stops at timeScale 0, freezing time also freezes the physics.
	/// </summary>
	private void FixedUpdate() {
		
		m_NewAvatarPosition = m_Level.Update().ToVector3();
		AvatarGameObject.transform.position = m_NewAvatarPosition;
		
		// Compares x against min.x plus FinishPosition times the boundary width, the point drawn
		// by the green gizmo ray.
		if(m_NewAvatarPosition.x > (Boundary.min + Boundary.extents * 2f * FinishPosition).x)
		{
			m_Level.Pause();
			m_IsFinished = true;
			Time.timeScale = 0f;
			
			ConfigFile levelAccess = new ConfigFile();
			// The unlock level only ever rises: finishing key 12 stores 13 unless a higher value
			// is already saved.
			if(levelAccess.GetMaxLevel() <= StageNumber*10+LevelNumber)
			{
				levelAccess.SetMaxLevel(StageNumber*10+LevelNumber+1);
			}
			
			if(m_Level.IsReplay() == true)
			{
				// The replay's own timer ran from zero, so the time of the run it replays is
				// restored for the results screen.
				m_LevelMeasurements.ElapsedTime = m_LevelMeasurements.ReplayElapsedTime;
			}
			
			AdMobUnityPlugin.ShowAds();
		}
		
	}
	
	/// <summary>
	/// Eases the animated child along x toward 0.15 times the movement direction while sliding and
	/// toward -0.5 times it otherwise, covering about 4*deltaTime of the remaining gap each frame.
	/// </summary>
	private void LateUpdate()
	{
		if(	m_Level.GetAvatar().GetCurrentState() == Phase.PhaseState.Horizontal_Slide)
			AnimationGameObject.transform.localPosition = Vector3.Lerp(AnimationGameObject.transform.localPosition,new Vector3(m_Level.GetAvatar().GetMovementDirection() * 0.15f ,AnimationGameObject.transform.localPosition.y,AnimationGameObject.transform.localPosition.z), 4f * Time.deltaTime);
		else
			AnimationGameObject.transform.localPosition = Vector3.Lerp(AnimationGameObject.transform.localPosition,new Vector3(m_Level.GetAvatar().GetMovementDirection() * -0.5f ,AnimationGameObject.transform.localPosition.y,AnimationGameObject.transform.localPosition.z), 4f * Time.deltaTime);
	}
	
	public Avatar GetAvatar()
	{
		return m_Level.GetAvatar();
	}
	
	/// <summary>
	/// Starting from a zero-size box at the origin means the result always contains the origin as
	/// well as the renderers of LevelGeometry's direct children.
	/// </summary>
	public void UpdateBounds()
	{
		Boundary.center = Vector3.zero;
		Boundary.extents = Vector3.zero;
		for(int i=0;i < LevelGeometry.transform.GetChildCount();i++)
		{
			Boundary.Encapsulate(LevelGeometry.transform.GetChild(i).renderer.bounds);
		}
		
		// Each side reuses any child whose name starts with its prefix, or else creates one. With
		// bounds from (-10,-5) to (30,15), the top bar sits at (10,15) with size 40.25 x 0.25, and
		// the left bar sits at (-10,5) with size 0.25 x 19.75.
		bool boundaryUp = false;
		for(int i=0;i < transform.GetChildCount();i++)
		{
			if(transform.GetChild(i).name.StartsWith("BoundaryColl_up"))
			{
				BoxCollider coll = transform.GetChild(i).GetComponent<BoxCollider>();
				coll.center = new Vector3(Boundary.center.x,Boundary.max.y,0f);
				coll.size = new Vector3(Boundary.extents.x*2f + 0.25f,0.25f,1f);
				boundaryUp = true;
			}
		}
		
		if(boundaryUp == false)
		{
			GameObject container = new GameObject("BoundaryColl_up");
			container.transform.parent = transform;
			
			BoxCollider coll = container.AddComponent<BoxCollider>();
			coll.center = new Vector3(Boundary.center.x,Boundary.max.y,0f);
			coll.size = new Vector3(Boundary.extents.x*2f + 0.25f,0.25f,1f);
		}
		
		bool boundaryLeft = false;
		for(int i=0;i < transform.GetChildCount();i++)
		{
			if(transform.GetChild(i).name.StartsWith("BoundaryColl_left"))
			{
				BoxCollider coll = transform.GetChild(i).GetComponent<BoxCollider>();
				coll.center = new Vector3(Boundary.min.x,Boundary.center.y,0f);
				coll.size = new Vector3(0.25f,Boundary.extents.y*2f - 0.25f,1f);
				boundaryLeft = true;
			}
		}
		
		if(boundaryLeft == false)
		{
			GameObject container = new GameObject("BoundaryColl_left");
			container.transform.parent = transform;
			
			BoxCollider coll = container.AddComponent<BoxCollider>();
			coll.center = new Vector3(Boundary.min.x,Boundary.center.y,0f);
			coll.size = new Vector3(0.25f,Boundary.extents.y*2f - 0.25f,1f);
		}
		
		bool boundaryDown = false;
		for(int i=0;i < transform.GetChildCount();i++)
		{
			if(transform.GetChild(i).name.StartsWith("BoundaryColl_down"))
			{
				BoxCollider coll = transform.GetChild(i).GetComponent<BoxCollider>();
				coll.center = new Vector3(Boundary.center.x,Boundary.min.y,0f);
				coll.size = new Vector3(Boundary.extents.x*2f + 0.25f,0.25f,1f);
				boundaryDown = true;
			}
		}
		
		if(boundaryDown == false)
		{
			GameObject container = new GameObject("BoundaryColl_down");
			container.transform.parent = transform;
			
			BoxCollider coll = container.AddComponent<BoxCollider>();
			coll.center = new Vector3(Boundary.center.x,Boundary.min.y,0f);
			coll.size = new Vector3(Boundary.extents.x*2f + 0.25f,0.25f,1f);
		}
		
		bool boundaryRight = false;
		for(int i=0;i < transform.GetChildCount();i++)
		{
			if(transform.GetChild(i).name.StartsWith("BoundaryColl_right"))
			{
				BoxCollider coll = transform.GetChild(i).GetComponent<BoxCollider>();
				coll.center = new Vector3(Boundary.max.x,Boundary.center.y,0f);
				coll.size = new Vector3(0.25f,Boundary.extents.y*2f - 0.25f,1f);
				boundaryRight = true;
			}
		}
		
		if(boundaryRight == false)
		{
			GameObject container = new GameObject("BoundaryColl_right");
			container.transform.parent = transform;
			
			BoxCollider coll = container.AddComponent<BoxCollider>();
			coll.center = new Vector3(Boundary.max.x,Boundary.center.y,0f);
			coll.size = new Vector3(0.25f,Boundary.extents.y*2f - 0.25f,1f);
		}
	}
	
	private void UpdateInput()
	{
		if(Input.touchCount > 0)
		{
			// hotControl is 0 only when no GUI control holds the pointer, so a tap on a HUD button
			// does not also make the avatar jump.
			if(m_FirstTouch && GUIUtility.hotControl == 0)
			{
				m_Level.SetInput(Phase.PhaseInput.Jump);
				PlayJumpSound();
			}
			m_FirstTouch = false;
		}
		else
		{
			m_FirstTouch = true;
		}
	}
	
	private void PlayJumpSound()
	{
		// The air-jump sound plays when the jump is triggered while already flying.
		if(m_Level.GetAvatar().GetCurrentState() == Phase.PhaseState.Fly)
		{
			AnimationGameObject.audio.PlayOneShot(LocalLevelSettings.SoundJumpAir);
		}
		else
		{
			AnimationGameObject.audio.PlayOneShot(LocalLevelSettings.SoundJump);
		}
	}
	
	private static int m_SoundToPlay = 0;
	/// <summary>
	/// Called by the avatar for each clip change. Queued clips run at speed 5 and direct ones at
	/// 7.5, though Update overrides the speed of run and fly clips each frame while playing.
	/// </summary>
	public static void PlayAnimation(string name,bool Queued, float speed)
	{
		// An empty name is logged and skipped, so no clip lookup is made for it.
		if(name == string.Empty)
		{
			Debug.Log("Empty Animation");
			return;
		}
		
		// Any clip whose name starts with Approach sets a flag, and Update plays the approach
		// sound the next time it runs while playing.
		if(name.StartsWith("Approach"))
		{
			m_SoundToPlay = 1;
		}
		
		if(Queued == true)
		{
			AnimationGameObjectStatic.animation.PlayQueued(name);
			AnimationGameObjectStatic.animation[name].speed = 5f;
		}
		else
		{	
			AnimationGameObjectStatic.animation.Play(name);
			AnimationGameObjectStatic.animation[name].speed = 7.5f;
		}
		
	}
	
	/// <summary>
	/// Runs in the editor, refitting Boundary and the edge colliders each time gizmos draw, so the
	/// saved scene keeps up with the geometry.
	/// </summary>
	private void OnDrawGizmos()
	{
		UpdateBounds();
		
		if(Application.isPlaying)
		{
			// Only in play mode, since m_Level exists only after Awake; the green ray shows the
			// avatar's current velocity.
			AvatarDebugInfo debugInfo = m_Level.GetAvatar().GetDebugInfo();
			
			Gizmos.color = new Color(0f,1f,0f,0.8f);
			Gizmos.DrawRay(AvatarGameObject.transform.position, new Vector3(debugInfo.Velocity.x,debugInfo.Velocity.y,0f));
		}
		
		// Clamps the serialized value in place, so an out-of-range FinishPosition is corrected in
		// the inspector.
		if(FinishPosition > 1f)
			FinishPosition = 1f;
		else if(FinishPosition < 0f)
			FinishPosition = 0f;
		
		Gizmos.color = Color.white;
		Gizmos.DrawWireCube(Boundary.center,Boundary.extents * 2f);
		
		Gizmos.color = Color.green;
		// Starts at min plus FinishPosition times the size on every axis, so with 0.95 it sits
		// near the top of the box and is drawn 4 units downward as the finish line.
		Gizmos.DrawRay(Boundary.min + Boundary.extents * 2f * FinishPosition, -Vector3.up*4f);
		
		Gizmos.color = new Color(0f,1f,0f,0.2f);
		
	}
}
