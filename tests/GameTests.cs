using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElreRex;
using ElreRex.Fluid;
using UnityEngine;
using Xunit;

/// <summary>The game's jobs G1-G11 through the example's scenes and the frame loop, then the rules they rest on.</summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// A Guid-named folder under the temp path, so each test instance reads and writes its own data
    /// folder and starts with no saved progress.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// xUnit builds a new instance for every test, so this runs before each one: it clears the
    /// world, wires up the scene builder and fixes the 1024 x 768 screen the click points below are
    /// measured on.
    /// </summary>
    public GameTests()
    {
        Engine.Reset();
        Engine.SceneBuilder = Scenes.Build;
        Screen.width = 1024; Screen.height = 768;
        Application.persistentDataPath = dir;
    }

    /// <summary>
    /// Runs after each test; it resets the world again and deletes the data folder with everything
    /// in it.
    /// </summary>
    public void Dispose() { Engine.Reset(); if (Directory.Exists(dir)) Directory.Delete(dir, true); }

    // GUI points (from the top left) at the centres of the buttons and of the projected menu items.
    const string Pause = "click 174 46", Restart = "click 46 46", ToMenu = "click 46 722";
    /// <summary>
    /// Buttons drawn on the finish screen, in a column on the right.
    /// </summary>
    const string Next = "click 927 149", Replay = "click 927 302", Again = "click 927 456";
    /// <summary>
    /// The menu items need ten frames after the click before the next command, so the grid or help
    /// page has moved into place.
    /// </summary>
    const string PlayItem = "click 512 251", LevelItem = "click 246 517;frames 10", HelpItem = "click 778 517;frames 10", SettingsItem = "click 512 717";
    const string RightArrow = "click 978 384", LeftArrow = "click 46 384", IntroButton = "click 968 712";
    /// <summary>
    /// 215 frames (4.3 s at 0.02 s a frame) bring the duck to the window before the high pipe; the
    /// following 600 frames let it reach the finish.
    /// </summary>
    const string Finish = "frames 215;tap;frames 600"; // the tap clears the high pipe
    /// <summary>
    /// Five columns 153.6 apart; row 0 sits at y 297. Example: id 1 gives x = (1 - 2.5) * 153.6 +
    /// 578.6 = 348.2 and y = (0 - 1) * 153.6 + 450.6 = 297, so "click 348 297".
    /// </summary>
    static string Cell(int id) => $"click {(int)((id % 5 - 2.5) * 153.6 + 578.6)} {(int)((id / 5 - 1) * 153.6 + 450.6)}"; // grid cell id of the stage

    /// <summary>
    /// Commands are split on ';' with no trimming, so a command string must have no spaces around
    /// its separators.
    /// </summary>
    static void Run(string commands) { foreach (var c in commands.Split(';')) Host.Execute(c); }

    /// <summary>A level; the water and the particle grid (G10, G11) are switched off unless asked for, to keep long runs short.</summary>
    static LevelBehaviour Level(string name = "Level_0-0", bool all = false)
    {
        Engine.LoadScene(name);
        // A chained assignment: both components get the same enabled value.
        Engine.Find<FluidObject>().enabled = Engine.Find<ParticleGridBehaviour>().enabled = all;
        return Engine.Find<LevelBehaviour>();
    }

    static Vector3 Pos => Engine.Find<LevelBehaviour>().AvatarGameObject.transform.position;
    static string State => Engine.Find<LevelBehaviour>().GetAvatar().GetDebugInfo().State;
    static Vec2 Vel => Engine.Find<LevelBehaviour>().GetAvatar().GetVelocity(0);
    /// <summary>
    /// The duck is running right on the ground just before the high pipe, between x 6.1 and 6.5. A
    /// tap here clears the pipe, and the loops below wait for this moment.
    /// </summary>
    static bool BeforeTheHighPipe => State == "Horizontal_Ground" && Vel.x > 0 && Pos.x > 6.1f && Pos.x < 6.5f;
    static List<string> Labels() => Engine.Drawn.Where(d => d.Kind == "label").Select(d => d.Text).ToList();
    /// <summary>
    /// Single throws unless exactly one label starts with LEVEL, so this is only read once the
    /// finish text is on screen.
    /// </summary>
    static string Completed => Labels().Single(l => l.StartsWith("LEVEL"));
    /// <summary>
    /// Items with a texture are named by the texture; the others by their text.
    /// </summary>
    static List<string> Drawn(string kind) => Engine.Drawn.Where(d => d.Kind == kind).Select(d => d.Texture ? d.Texture.name : d.Text).ToList();
    static GameObject Obj(string name) => Engine.Objects.FirstOrDefault(o => o.name == name);
    static IEnumerable<string> Times(string texture, int n) => Enumerable.Repeat(texture, n);

    [Fact]
    public void G1_UntouchedTheDuckFallsLandsRunsClimbsTheLowPipeAndTurnsAtTheHighOne()
    {
        Level();
        Run("frames 1");
        Assert.Equal("Fly", State);
        // After one frame it is still in the air, about 1 unit above its resting height of 0.1.
        Assert.InRange(Pos.y, 1.05f, 1.1f); // appears 1 above its place (0, 0.1), falling
        Run("frames 19");
        Assert.Equal("Horizontal_Ground", State);
        Assert.InRange(Pos.y, 0.099f, 0.101f);
        float x = Pos.x;
        Run("frames 40");
        // 40 frames are 0.8 s; at about 1.5 units a second that is 1.2, inside 1.15..1.3.
        Assert.InRange(Pos.x - x, 1.15f, 1.3f); // about 1.5 a second
        Run("frames 59");
        Assert.InRange(Pos.y, 0.34f, 0.36f); // on top of the low pipe
        Run("frames 121");
        Assert.Equal("Horizontal_Slide", State); // up the high pipe's side
        Assert.InRange(Pos.y, 0.2f, 0.5f);
        Run("frames 60");
        Assert.Equal("Horizontal_Ground", State);
        Assert.True(Vel.x < 0 && Pos.x < 6, "runs back");
    }

    [Fact]
    public void G1_ATapJumps_OffAPipesSideItJumpsBack_InTheAirItFlapsAndLosesSpeed()
    {
        Level();
        // 50 frames put the duck on the ground, so the tap is a jump.
        Run("frames 50;tap;frames 5");
        Assert.Equal("Fly", State);
        Assert.True(Vel.y > 0 && Pos.y > 0.2f);
        Level();
        // At frame 240 it is sliding up the high pipe's side, so the tap sends it back to the
        // left.
        Run("frames 240;tap;frames 5");
        Assert.Equal("Fly", State);
        Assert.True(Vel.x < 0 && Vel.y > 0);
        Run("tap");
        Assert.Equal("Horizontal_Inverse", State);
        // A second tap in the air flaps and cuts the speed, which this test expects to be 1.125 to
        // the left.
        Assert.Equal(-1.125, Vel.x, 3);
    }

    [Fact]
    public void G1_ClearingTheHighPipeFinishes_ShowsTheTime_SavesItAndUnlocksTheNextLevel()
    {
        Level();
        Run(Finish);
        Assert.Equal("LEVEL 1-1 COMPLETED!\n\n\nNew Best Time:   0:13:68\n", Completed);
        Assert.True(Pos.x > 20.8f);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(new[] { "Next", "Replay", "Restart", "Menu" }, Drawn("button"));
        var saved = new ConfigFile();
        // A fresh ConfigFile reads the saved data back, which shows the result was written and not
        // only held in memory.
        Assert.Equal(13.68, saved.GetLevelTime(0), 2);
        Assert.Equal(1, saved.GetMaxLevel());
    }

    [Fact]
    public void G2_PausePlayRestartMenuAndNext()
    {
        Level();
        Run("frames 50;" + Pause);
        var at = Pos;
        string time = Labels()[0];
        Run("frames 100");
        // Position, timer label and time scale are compared as one tuple; none of them may change
        // during 100 paused frames.
        Assert.Equal((at, time, 0f), (Pos, Labels()[0], Time.timeScale));
        Assert.Contains("Play", Drawn("button"));
        Run(Pause + ";frames 10");
        Assert.True(Pos.x > at.x);
        Run(Restart + ";frames 1");
        Assert.Equal((0f, "Fly"), (Pos.x, State));
        // One frame of 0.02 s after the restart shows as 0:00:02.
        Assert.Equal("  0:00:02", Labels()[0]);
        Run(ToMenu);
        Assert.Equal("Menu", Engine.LoadedScene);
        Level();
        Run(Finish + ";" + Next);
        Assert.Equal(("Level_0-1", 1), (Engine.LoadedScene, Engine.Find<LevelBehaviour>().LevelNumber));
    }

    [Fact]
    public void G3_ReplayPlaysTheRunBackUnderItsLabelAndFinishesWithTheRecordedTime()
    {
        Level();
        Run(Finish + ";" + Replay + ";frames 1");
        Assert.Contains("Replay", Labels());
        Assert.StartsWith("Replay: ", State);
        Assert.True(Pos.x == 0 && Pos.y > 1, "from the start");
        // The restart comes in the middle of the replay; the finish text must still show the live
        // run's 13.68.
        Run("frames 100;" + Restart + ";frames 700"); // restarting the replay keeps the recorded time
        Assert.Equal("LEVEL 1-1 COMPLETED!\n\n\nNew Best Time:   0:13:68\n", Completed);
    }

    [Fact]
    public void G4_StateChangesPlayTheirTransitions_ClipSpeedsAndSoundsFollowTheMotion()
    {
        var level = Level();
        GameObject duck = level.AnimationGameObject, avatar = level.AvatarGameObject;
        Animation anim = duck.animation;
        Run("frames 18");
        Assert.True(anim.IsPlaying("Approach_R"));
        Assert.Equal("Approach", duck.audio.LastOneShot.name);
        Run("frames 12");
        Assert.True(anim.IsPlaying("Run_R"));
        // The run clip plays at three times the duck's speed of 1.5, which gives 4.5.
        Assert.Equal(4.5, anim["Run_R"].speed, 3); // 3 x the speed
        Assert.Equal((1f, 1.8), (avatar.audio.volume, Math.Round(avatar.audio.pitch, 3))); // running
        Assert.Equal(0.375, level.GetComponent<AudioSource>().volume, 3); // wind
        Run("tap");
        Assert.True(anim.IsPlaying("Jump_R"));
        Assert.Equal("Jump", duck.audio.LastOneShot.name);
        Run("frames 5;tap");
        Assert.True(anim.IsPlaying("Flap_R"));
        Assert.Equal("JumpAir", duck.audio.LastOneShot.name);
        Run("frames 10");
        Assert.Contains("Empty Animation", Engine.Log); // the flap's end has no transition
        Assert.True(anim.IsPlaying("Fly_R"));
        // The fly clip's speed is six times the velocity's length, capped at 8.
        Assert.Equal(Math.Min(8, Vel.magnitude * 6), anim["Fly_R"].speed, 3);
    }

    [Fact]
    public void G5_TheCameraFollowsTheDuckAndLooksAheadOfIt()
    {
        Level();
        Transform cam = Engine.Find<GameCameraBehaviour>().transform;
        Run("frames 200");
        Assert.InRange(cam.position.x - Pos.x, -3f, -1.5f);
        Assert.True(cam.position.z < -3 && (cam.rotation * Vector3.forward).x > 0.1f, "behind, looking right");
        Run("frames 150");
        Assert.InRange(cam.position.x - Pos.x, 1.5f, 3f);
        Assert.True((cam.rotation * Vector3.forward).x < -0.1f, "looking left");
    }

    [Fact]
    public void G6_AdsHiddenAtStart_ShownAfter20sOfPlayForTenSeconds_AtTheFinishAndOnReplay()
    {
        AdMobUnityPlugin.ShowAds();
        Level();
        Assert.False(AdMobUnityPlugin.AdsShown);
        // 990 frames are 19.8 s and 20 more reach 20.2 s, just past the 20 s mark. Then 480 frames
        // (9.6 s) keep the ad up and 20 more take it down after 10 s.
        Run("frames 990");
        Assert.False(AdMobUnityPlugin.AdsShown);
        Run("frames 20");
        Assert.True(AdMobUnityPlugin.AdsShown && AdMobUnityPlugin.AdsStarted);
        Run("frames 480");
        Assert.True(AdMobUnityPlugin.AdsShown);
        Run("frames 20");
        Assert.False(AdMobUnityPlugin.AdsShown);
        Level();
        Run(Finish);
        Assert.True(AdMobUnityPlugin.AdsShown);
        // Hidden by hand so the next assertion shows that the replay itself brings the ad back.
        AdMobUnityPlugin.HideAds();
        Run(Replay + ";frames 1");
        Assert.True(AdMobUnityPlugin.AdsShown);
    }

    [Fact]
    public void G7_MenuPlayLoadsTheHighestUnlockedLevel_LevelGridArrows_HelpSettingsAndBack()
    {
        // Saved top level mapped to the scene the Play item loads; indices count ten to a stage
        // from 0, so 13 is Level_1-3.
        foreach (var (max, scene) in new[] { (0, "Intro"), (13, "Level_1-3"), (20, "Intro") })
        {
            new ConfigFile().SetMaxLevel(max);
            Engine.LoadScene("Menu");
            Run(PlayItem);
            Assert.Equal(scene, Engine.LoadedScene);
        }
        new ConfigFile().SetMaxLevel(3);
        Engine.LoadScene("Menu");
        Run(LevelItem);
        Assert.True(AdMobUnityPlugin.AdsShown);
        Run(Cell(1));
        Assert.Equal("Level_0-1", Engine.LoadedScene);
        Engine.LoadScene("Menu");
        Run(LevelItem + ";" + Cell(0));
        Assert.Equal("Intro", Engine.LoadedScene);

        Engine.LoadScene("Menu");
        Run(LevelItem + ";" + RightArrow);
        // With top level 3, every tile of the second stage is locked.
        Assert.Equal(Times("Stage2Locked", 10), Drawn("texture"));
        // A second right arrow goes past the last stage, where the arrow is no longer drawn.
        Run(RightArrow + ";frames 1");
        Assert.Contains("Coming soon!", Labels());
        Assert.DoesNotContain("RightArrow", Drawn("button"));
        Run(LeftArrow);
        Assert.Equal(Times("Stage2Locked", 10), Drawn("texture"));
        Run(ToMenu + ";frames 100");
        Assert.False(AdMobUnityPlugin.AdsShown);
        Assert.Empty(Drawn("button")); // back at Play: no menu button, no grid
        Run(HelpItem);
        Assert.StartsWith("Instructions\n\nTo make Tappy jump", Labels().Single());
        Run(ToMenu + ";frames 100;" + SettingsItem);
        Assert.True(AdMobUnityPlugin.AdsShown);
        Assert.Equal(new[] { "Menu" }, Drawn("button"));
    }

    [Fact]
    public void G8_IntroShowsTheInstructionsThenLoadsTheNextLevel()
    {
        Engine.LoadScene("Intro");
        Transform duck = Engine.Find<ComicAnimateDuckRotation>().transform;
        Run("frames 10");
        var turned = duck.localRotation;
        Run("frames 1");
        Assert.NotEqual(turned, duck.localRotation);
        Run(IntroButton + ";frames 1");
        Assert.StartsWith("Instructions", Labels().Single());
        Assert.Equal("Intro", Engine.LoadedScene);
        Run(IntroButton);
        Assert.Contains("Loading ...", Labels());
        Assert.Equal("Level_0-1", Engine.LoadedScene);
        Engine.LoadScene("Intro");
        // Called directly rather than through the button; the scene changes on the next frame.
        Engine.Find<LevelLoader>().LoadLevel();
        Run("frames 1");
        Assert.Equal("Level_0-1", Engine.LoadedScene);
    }

    [Fact]
    public void G9_EffectsChangeWhatTheyDriveFrameByFrame()
    {
        Level();
        Material M(string name) => Obj(name).renderer.material;
        Func<object>[] driven =
        {
            () => M("Conveyor").mainTextureOffset, () => M("Opener").GetTextureOffset("_BumpMap"),
            () => M("Wall").GetTextureOffset("_LightTex"), () => M("WaterSurface").GetTextureOffset("_BumpMap"),
            () => Obj("Caustics").transform.position, () => M("Drop").GetVector("_Gravity"),
            () => Obj("WaterMesh").GetComponent<MeshFilter>().mesh.uv[3],
        };
        Run("frames 5");
        var before = driven.Select(f => f()).ToArray();
        Run("frames 1");
        // Zip pairs each reader with the value it gave one frame earlier; every driven value must
        // change after a single frame.
        Assert.All(driven.Zip(before), p => Assert.NotEqual(p.Second, p.First()));

        Light light = Engine.Find<Light>();
        light.transform.rotation = Quaternion.Euler(10, 20, 0);
        light.color = new Color(1, 0, 0);
        Run("frames 1");
        // The light's rotation and color are copied to the drop material on the frame after they
        // change.
        Assert.Equal(light.transform.rotation * -Vector3.forward, (Vector3)M("Drop").GetVector("_LightDirection"));
        Assert.Equal(light.color, M("Drop").GetColor("_MyLightColor"));
        Assert.NotNull(Obj("Splash"));
        // In all, 77 frames (1.54 s) have passed since the level loaded.
        Run("frames 70"); // its 1.5 s are over
        Assert.Null(Obj("Splash"));
    }

    [Fact]
    public void G10_TheFluidSurfaceIsDrawn_ItPushesTheDuckUpOnlyBelowIt_EmitStirsIt()
    {
        var level = Level(all: true);
        Rigidbody body = level.AvatarGameObject.rigidbody;
        LineRenderer line = Engine.Find<LineRenderer>();
        // In three frames the duck is still above the water, so its body gets no vertical
        // velocity.
        Run("frames 3"); // still above the surface (about 1)
        Assert.Equal(256, line.Positions.Length);
        Assert.Equal(0, body.velocity.y);
        Run("frames 30"); // on the ground, 0.9 below it
        float v = body.velocity.y;
        Run("frames 1");
        // Below the surface the push is 3000 times the depth. Example: 3000 x 0.9 x 0.02 s = 54,
        // inside 53..55.
        Assert.InRange(body.velocity.y - v, 53, 55); // 3000 x 0.9 for 0.02 s
        float Spread() => line.Positions.Max(p => p.y) - line.Positions.Min(p => p.y);
        float calm = Spread();
        Engine.Find<FluidObject>().Emit(1);
        Run("frames 1");
        // Emitting one particle must at least triple the spread of the 256 surface points.
        Assert.True(Spread() > 3 * calm);
    }

    [Fact]
    public void G11_TheParticleGridMovesTheEmittersParticles()
    {
        Level(all: true);
        ParticleEmitter emitter = Engine.Find<ParticleEmitter>();
        Run("frames 1");
        var before = emitter.particles.Select(p => p.position).ToArray();
        Run("frames 1");
        var after = emitter.particles.Select(p => p.position).ToArray();
        // Over 40 of the 50 particles take distinct positions and move between two frames.
        Assert.Equal(50, after.Length);
        Assert.True(after.Distinct().Count() > 40, "spread over the grid");
        Assert.True(before.Zip(after).Count(p => !p.First.Equals(p.Second)) > 40, "moved");
    }

    [Fact]
    public void BestTimeIsSavedOnlyWhenFaster_TheUnlockedLevelIsNeverLowered()
    {
        var saved = new ConfigFile();
        saved.SetLevelTime(0, 13.625f);
        saved.SetMaxLevel(7);
        Level();
        Run(Finish); // 13.68
        // 13.68 is slower than the saved 13.625, so the best time and the top level of 7 stay as
        // they were.
        Assert.Equal("LEVEL 1-1 COMPLETED!\n\n\nTime:   0:13:68\n\nBest Time:   0:13:62\n", Completed);
        Assert.Equal((13.625f, 7), (new ConfigFile().GetLevelTime(0), new ConfigFile().GetMaxLevel()));
        // Seven frames more before the tap than in Finish end the run at 13.60, which is faster
        // and replaces the best.
        Run(Again + ";frames 222;tap;frames 600"); // 13.60
        Assert.Equal("LEVEL 1-1 COMPLETED!\n\n\nNew Best Time:   0:13:60\nOld Best Time:   0:13:62\n", Completed);
        Assert.Equal(13.60, new ConfigFile().GetLevelTime(0), 2);
        Assert.Equal(7, new ConfigFile().GetMaxLevel());
    }

    [Fact]
    public void FinishText_MinutesSecondsHundredths_StageAndLevelCountedFromOne()
    {
        Level("Level_1-2");
        // 3000 frames are 60 s. The loop then waits, at most 1000 frames, for the window before
        // the high pipe.
        Run("frames 3000");
        for (int i = 0; i < 1000 && !BeforeTheHighPipe; i++) Engine.Frame();
        Run("tap;frames 700");
        Assert.Equal("LEVEL 2-3 COMPLETED!\n\n\nNew Best Time:   1:14:49\n", Completed);
        // Level index 12 is named 2-3 on screen, and finishing it raises the top level to 13.
        Assert.Equal((74.5, 13), (Math.Round(new ConfigFile().GetLevelTime(12), 2), new ConfigFile().GetMaxLevel()));
    }

    [Fact]
    public void TimeIsUpAfter300sOfPlay_NeverWhilePaused()
    {
        Level();
        // 16000 paused frames are 320 s, longer than the limit, so paused time must not count.
        Run(Pause + ";frames 16000;" + Pause); // 320 s paused
        Assert.DoesNotContain("Time is up!", Labels());
        // 14900 frames are 298 s, under the limit; 150 more reach 301 s.
        Run("frames 14900");
        Assert.DoesNotContain("Time is up!", Labels());
        Run("frames 150");
        Assert.Contains("Time is up!", Labels());
        var at = Pos;
        Run("frames 10");
        Assert.Equal((at, 0f), (Pos, Time.timeScale));
        Run(Again + ";frames 1");
        Assert.DoesNotContain("Time is up!", Labels());
        Assert.Equal("Fly", State);
    }

    [Fact]
    public void AReplayGivesTheLiveRunsPositionsTickByTick_AndIgnoresTaps()
    {
        Level();
        var live = new List<Vector3>();
        var replay = new List<Vector3>();
        // Records the position after each frame, so the two lists can be compared tick by tick.
        void Frames(int n, List<Vector3> into) { for (int i = 0; i < n; i++) { Engine.Frame(); into.Add(Pos); } }
        // A tap holds the touch for one frame and releases it for the next, so it adds two
        // positions.
        void Tap(List<Vector3> into) { Input.SetTouch(true, default); Frames(1, into); Input.SetTouch(false, default); Frames(1, into); }
        Frames(50, live);
        Tap(live); // a jump
        Frames(8, live);
        Tap(live); // a flap
        // Every wait is capped at 1000 frames so a run that misses its window fails instead of
        // hanging.
        for (int i = 0; i < 1000 && !BeforeTheHighPipe; i++) Frames(1, live);
        Tap(live);
        for (int i = 0; i < 1000 && Time.timeScale > 0; i++) Frames(1, live);
        Run(Replay);
        Frames(100, replay);
        // The replay must ignore this tap; otherwise the replay list would differ from the live
        // one.
        Tap(replay);
        for (int i = 0; i < 1000 && Time.timeScale > 0; i++) Frames(1, replay);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(live, replay);
    }

    [Fact]
    public void MenuGrid_UnlockedAndLockedLevelsFollowTheSavedProgress()
    {
        Engine.LoadScene("Menu");
        Run(LevelItem);
        // With no saved progress only the first tile of stage 1 is unlocked and drawn as a button.
        Assert.Equal(Times("Stage1", 1).Concat(Times("Stage1Locked", 9)), Drawn("texture"));
        Assert.Equal(new[] { "1-1" }, Drawn("button").Where(b => b.Contains('-')));
        Run(Cell(1)); // locked
        Assert.Equal("Menu", Engine.LoadedScene);
        new ConfigFile().SetMaxLevel(12);
        // The grid is rebuilt from the saved progress on the next frame, without reloading the
        // scene.
        Run("frames 1");
        Assert.Equal(Times("Stage1", 10), Drawn("texture"));
        Run(RightArrow);
        // Top level 12 unlocks indices 10 to 12, the first three tiles of stage 2.
        Assert.Equal(Times("Stage2", 3).Concat(Times("Stage2Locked", 7)), Drawn("texture"));
        Assert.Equal(new[] { "2-1", "2-2", "2-3" }, Drawn("button").Where(b => b.Contains('-')));
    }
}
