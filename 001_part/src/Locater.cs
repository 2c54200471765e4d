using UnityEngine;

/// <summary>
/// Carries no state or logic of its own.
/// </summary>
public class Locater : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

}
