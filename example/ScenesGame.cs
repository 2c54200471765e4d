/*
 * Builds the level, menu and intro scenes in code for Engine.SceneBuilder. Each builder creates
 * objects with Make, adds the components the game's scripts use, fills their fields with named
 * blank textures, new fonts and named audio clips, and returns true. Engine.LoadScene holds Awake
 * back until the builder returns, so every field set here is in place when the scripts awake, and
 * Awake then goes out in the order the components were added. The helpers keep no state, and each
 * call creates new objects.
 */
using UnityEngine;
using ElreRex.Fluid;

/// <summary>
/// The game's scenes: a level, the menu and the intro, with their fields wired as a scene's are.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// Base names of the duck's clips: BuildLevel adds each once with _R and once with _L, so these
	/// 13 names give 26 animation states.
	/// </summary>
	static readonly string[] Clips = { "Fly", "Run", "Slide", "Runup", "Slidejump", "Approach", "Turn", "Jump", "Slideapproach", "Slideground", "Slideair", "Flap", "Slidegroundup" };

	/// <summary>
	/// The parent is set before the position, and with a null parent the object stays at the scene
	/// root.
	/// </summary>
	static GameObject Make(string name, Vector3 position, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent.transform;
		go.transform.position = position;
		return go;
	}

	// A box of the course: seen (its renderer gives the level's bounds) and solid.
	static GameObject Box(string name, GameObject parent, Vector3 center, Vector3 size)
	{
		GameObject go = Make(name, center, parent);
		// The scale is the box's full size. Ground has size 24 and centre x 10, so it spans x -2
		// to 22, and with centre y -0.5 and height 1 its top is at y 0.
		go.transform.localScale = size;
		go.AddComponent<MeshRenderer>();
		go.AddComponent<BoxCollider>();
		return go;
	}

	static Texture2D Blank(string name)
	{
		// A 1 by 1 texture told apart from the others only by its name.
		return new Texture2D(1, 1) { name = name };
	}

	/// <summary>
	/// A unit square in the xy plane with corners 0 to 3 at (0,0), (1,0), (0,1) and (1,1).
	/// Triangles 0-2-1 and 2-3-1 cover it, and each uv equals its vertex's x and y, so a texture
	/// maps once across the square.
	/// </summary>
	static Mesh Quad()
	{
		Mesh m = new Mesh();
		m.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0) };
		m.triangles = new[] { 0, 2, 1, 2, 3, 1 };
		m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
		return m;
	}

	/// <summary>
	/// One course for every stage and level: ground from x -2 to 22, a pipe 0.25 high at x 3 that
	/// the duck climbs, one 0.6 high at x 7 that turns it unless a jump clears it, and the finish
	/// at 95% of the width (x 20.8).
	/// </summary>
	static bool BuildLevel(int stage, int level)
	{
		GameObject root = Make("Level", Vector3.zero);
		LevelBehaviour lb = root.AddComponent<LevelBehaviour>();
		GameObject geometry = Make("LevelGeometry", Vector3.zero, root);
		Box("Ground", geometry, new Vector3(10, -0.5f, 0), new Vector3(24, 1, 1));
		// Both pipes stand on the ground's top at y 0. PipeLow has centre 0.125 and height 0.25
		// and spans x 2.8 to 3.2. PipeHigh has centre 0.3 and height 0.6 and spans x 6.85 to 7.15.
		Box("PipeLow", geometry, new Vector3(3, 0.125f, 0), new Vector3(0.4f, 0.25f, 1));
		Box("PipeHigh", geometry, new Vector3(7, 0.3f, 0), new Vector3(0.3f, 0.6f, 1));
		// The sky behind the course: seen, not solid.
		Make("Sky", new Vector3(10, 2, 3), geometry).AddComponent<MeshRenderer>().transform.localScale = new Vector3(24, 6, 0.1f);

		// At y 0.1 the avatar starts just above the ground's top.
		GameObject avatar = Make("Avatar", new Vector3(0, 0.1f, 0));
		avatar.AddComponent<AudioSource>();
		Rigidbody body = avatar.AddComponent<Rigidbody>();
		body.useGravity = false;
		body.isKinematic = true;
		// The duck is a child of the avatar, offset 0.5 to its left, so it starts at x -0.5 and
		// carries its own AudioSource and the Animation.
		GameObject duck = Make("Duck", avatar.transform.position + new Vector3(-0.5f, 0, 0), avatar);
		duck.AddComponent<AudioSource>();
		Animation animation = duck.AddComponent<Animation>();
		foreach (string clip in Clips)
			foreach (string side in new[] { "_R", "_L" })
			{
				// In the Animation class here, a clip of length 1 that does not loop stops after
				// one second of game time at speed 1, which lets a queued state start. Only these
				// three clips loop.
				bool loop = clip == "Fly" || clip == "Run" || clip == "Slide";
				animation.AddClip(new AnimationClip { name = clip + side, length = 1f, wrapMode = loop ? WrapMode.Loop : WrapMode.Once }, clip + side);
			}

		// The settings sit on the root beside LevelBehaviour, and every sound, texture and font is
		// set before any Awake.
		LevelSettings settings = root.AddComponent<LevelSettings>();
		settings.SoundWind = new AudioClip { name = "Wind" };
		settings.SoundJump = new AudioClip { name = "Jump" };
		settings.SoundJumpAir = new AudioClip { name = "JumpAir" };
		settings.SoundApproach = new AudioClip { name = "Approach" };
		settings.SoundRunning = new AudioClip { name = "Running" };
		settings.LevelCompleteTexture = Blank("LevelComplete");
		settings.LevelNextTexture = Blank("Next");
		settings.LevelPauseTexture = Blank("Pause");
		settings.LevelPlayTexture = Blank("Play");
		settings.LevelRestartTexture = Blank("Restart");
		settings.LevelReplayTexture = Blank("Replay");
		settings.LevelMenuTexture = Blank("Menu");
		settings.LevelTimeTexture = Blank("Time");
		settings.LevelBlackBackground = Blank("Black");
		settings.TextFontSmall = new Font();
		settings.TextFont = new Font();
		settings.TextFontBig = new Font();

		lb.StageNumber = stage;
		lb.LevelNumber = level;
		// The level number goes up within the same stage, so stage 0, level 1 gives Level_0-2.
		// Build's pattern accepts any two numbers, so every next level builds this same course.
		lb.NextLevelName = "Level_" + stage + "-" + (level + 1);
		lb.LevelGeometry = geometry;
		lb.AvatarGameObject = avatar;
		lb.AnimationGameObject = duck;
		lb.LocalLevelSettings = settings;
		// Runs only after all of lb's fields, LevelGeometry among them, are set.
		lb.UpdateBounds();

		// Awakes after the level, whose avatar it reads.
		GameObject camera = Make("GameCamera", new Vector3(0, 1, -4));
		camera.AddComponent<Camera>();
		// The camera gets the LevelBehaviour directly rather than looking it up.
		camera.AddComponent<GameCameraBehaviour>().levelBehaviour = lb;

		// Water in the pool under the course, its surface a line, pushing the duck up.
		GameObject pool = Make("FluidPool", new Vector3(12, -1, 0));
		pool.AddComponent<MeshFilter>();
		pool.AddComponent<LineRenderer>();
		FluidObject fluid = pool.AddComponent<FluidObject>();
		fluid.Avatar = avatar;
		fluid.Speed = 0.00003f; // a slow current: 0.1 of a cell a solver step

		GameObject bubbles = Make("Bubbles", new Vector3(15, 1, 1));
		bubbles.AddComponent<ParticleEmitter>();
		ParticleGridBehaviour grid = bubbles.AddComponent<ParticleGridBehaviour>();
		grid.ParticleCount = 50;
		grid.SizeX = 10;
		grid.SizeY = 10;

		// Effects.
		Make("Conveyor", new Vector3(4, -0.2f, 0.6f)).AddComponent<MeshRenderer>().gameObject.AddComponent<AnimateTextureOffset>();
		// The finish x is -2 + 0.95 × 24 = 20.8.
		Make("Opener", new Vector3(20.8f, 1, 0.6f)).AddComponent<MeshRenderer>().gameObject.AddComponent<AnimateTextureOffsetOpener>();
		Make("Wall", new Vector3(10, 2, 2.5f)).AddComponent<MeshRenderer>().gameObject.AddComponent<AnimateTextureOffsetWall>();
		Make("WaterSurface", new Vector3(12, -0.9f, 0)).AddComponent<MeshRenderer>().gameObject.AddComponent<AnimateTextureOffsetWater>();
		Make("Caustics", new Vector3(12, -0.5f, 0)).AddComponent<AnimateWaveCausticsLight>().Speed = 0.5f;
		GameObject sun = Make("KeyLight", new Vector3(0, 10, 0));
		sun.transform.rotation = Quaternion.Euler(50, -30, 0);
		Light light = sun.AddComponent<Light>();
		GameObject drop = Make("Drop", new Vector3(5, 2, 0));
		drop.AddComponent<MeshRenderer>();
		// The Light made just above is handed over as the key light, so KeyLight has to exist
		// before this line.
		drop.AddComponent<SynchronizeLights>().KeyLight = light;
		drop.AddComponent<AnimateWaveCausticsLight>().Speed = 1f;
		GameObject waterMesh = Make("WaterMesh", new Vector3(12, -1, 0));
		// Each water mesh gets a fresh Quad rather than a shared one.
		waterMesh.AddComponent<MeshFilter>().mesh = Quad();
		WaterMovementBehaviour water = waterMesh.AddComponent<WaterMovementBehaviour>();
		water.Speed = 0.1f;
		water.Strength = 0.05f;
		water.RippleA = 2f;
		water.RippleB = 3f;
		Make("Splash", new Vector3(12, -0.8f, 0)).AddComponent<SelfDestruct>();
		return true;
	}

	/// <summary>
	/// The camera sits in its target at the origin looking down +z, at the four menu items; their
	/// locators are more than 4 away, so a dialog shows only once the camera has moved.
	/// </summary>
	static bool BuildMenu()
	{
		// The camera is a child of its target and both start at the origin, so moving the target
		// carries the camera.
		GameObject target = Make("CameraTarget", Vector3.zero);
		GameObject cam = Make("MenuCamera", Vector3.zero, target);
		cam.AddComponent<Camera>();
		MenuCameraController menu = cam.AddComponent<MenuCameraController>();

		// A menu item is a flat box with a renderer and a collider.
		GameObject Item(string name, Vector3 position)
		{
			GameObject item = Make(name, position);
			item.transform.localScale = new Vector3(1.5f, 0.8f, 0.2f);
			item.AddComponent<MeshRenderer>();
			item.AddComponent<BoxCollider>();
			return item;
		}
		GameObject Locator(string name, Vector3 position)
		{
			GameObject l = Make(name, position);
			l.AddComponent<Locater>();
			return l;
		}
		menu.Play = Item("Play", new Vector3(0, 1, 5));
		menu.Level = Item("Level", new Vector3(-2, -1, 5));
		menu.HelpText = Item("HelpText", new Vector3(2, -1, 5));
		menu.Settings = Item("Settings", new Vector3(0, -2.5f, 5));
		// LevelLocator and HelpTextLocator lie √21, about 4.58, from the origin, and
		// SettingsLocator lies √22.25, about 4.72. PlayLocator sits on the camera's start point,
		// and each other locator is one unit in front of its item at z 5.
		menu.PlayLocator = Locator("PlayLocator", Vector3.zero);
		menu.LevelLocator = Locator("LevelLocator", new Vector3(-2, -1, 4));
		menu.HelpTextLocator = Locator("HelpTextLocator", new Vector3(2, -1, 4));
		menu.SettingsLocator = Locator("SettingsLocator", new Vector3(0, -2.5f, 4));
		menu.CameraTarget = target;
		menu.Speed = 3f;
		// StageCount matches the two entries in LevelStage and in LevelStage_Locked.
		menu.StageCount = 2;
		menu.LevelMenuTexture = Blank("Menu");
		menu.LevelRightArrowTexture = Blank("RightArrow");
		menu.LevelLeftArrowTexture = Blank("LeftArrow");
		menu.LevelBlackBackground = Blank("Black");
		menu.LevelStage = new Texture[] { Blank("Stage1"), Blank("Stage2") };
		menu.LevelStage_Locked = new Texture[] { Blank("Stage1Locked"), Blank("Stage2Locked") };
		menu.LevelFont = new Font();
		menu.SmallFontHres = new Font();
		menu.SmallFontLres = new Font();
		return true;
	}

	static bool BuildIntro()
	{
		GameObject comic = Make("Comic", Vector3.zero);
		ComicContinueButton button = comic.AddComponent<ComicContinueButton>();
		// The button and the LevelLoader both name Level_0-1, which Build's pattern turns into
		// stage 0, level 1.
		button.NextLevelName = "Level_0-1";
		button.LevelPlayTexture = Blank("Play");
		button.LevelBlackBackground = Blank("Black");
		button.Help_01 = Blank("Help_01");
		button.Help_02 = Blank("Help_02");
		button.SmallFontHres = new Font();
		button.SmallFontLres = new Font();
		comic.AddComponent<LevelLoader>().NextLevelName = "Level_0-1";
		// The comic duck stands one unit in front of the comic along z.
		ComicAnimateDuckRotation duck = Make("ComicDuck", new Vector3(0, 0, 1)).AddComponent<ComicAnimateDuckRotation>();
		duck.Frequency = 2f;
		duck.Amplitude = 15f;
		return true;
	}
}
