using UnityEngine;

public class LevelLoader : MonoBehaviour {

	public string NextLevelName = "Level_";

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Loads the scene named exactly NextLevelName, which must be listed in the build settings.
	/// </summary>
	public void LoadLevel()
	{
		Application.LoadLevel( NextLevelName );
	}
	
}
