using UnityEngine;

/// <summary>
/// Holds no state or behaviour; every Unity callback is empty.
/// </summary>
public class GuildWarDefenderComponent : MonoBehaviour {

	void Awake () {
	
	}
	
	void Start () {
	
	}

	/// <summary>
	/// Update is called every frame, if the
	/// MonoBehaviour is enabled.
	/// </summary>
	void Update () {
	
	}
}
