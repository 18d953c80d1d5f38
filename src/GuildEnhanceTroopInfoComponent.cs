using UnityEngine;

/// <summary>
/// Behaviour with empty Unity Start and Update callbacks.
/// </summary>
public class GuildEnhanceTroopInfoComponent : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
