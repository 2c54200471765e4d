/*
 * Holds level sound clips, GUI textures and fonts as public fields, which Unity serializes so each
 * can be assigned in the Inspector; the class has no logic.
 */
using UnityEngine;

public class LevelSettings : MonoBehaviour {

	//Sounds

	public AudioClip SoundWind;
	public AudioClip SoundJump;
	public AudioClip SoundJumpAir;
	public AudioClip SoundApproach;
	public AudioClip SoundRunning;

	//Textures

	public Texture LevelCompleteTexture;
	public Texture LevelNextTexture;
	public Texture LevelPauseTexture;
	public Texture LevelPlayTexture;
	public Texture LevelRestartTexture;
	public Texture LevelReplayTexture;
	public Texture LevelMenuTexture;
	public Texture LevelTimeTexture;
	public Texture LevelBlackBackground;

	/// <summary>
	/// Three font sizes, small, default and big, are kept as separate fields.
	/// </summary>
	public Font TextFontSmall;
	public Font TextFont;
	public Font TextFontBig;
}
