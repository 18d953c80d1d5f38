/*
 * Plays this object's particle system and its children from a cleared state on the Update after
 * `play` is set. Enabling the object sets the flag when playOnAwake is true.
 */
using UnityEngine;

namespace RenriVo.AssistantSystem.J;

public class ParticleSystemHelper : MonoBehaviour {
	public bool play = false;
	public bool playOnAwake = true;

	void OnEnable () {
		if (playOnAwake) {
			play = true;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (play) {
			Play ();
			// The flag is reset right after playing, so each request triggers one Play.
			play = false;
		}
	}

	public void Play() {
		if (particleSystem != null) {
			particleSystem.Clear();
			particleSystem.Play(true);
		}
	}
}
