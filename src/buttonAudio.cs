/*
 * On click, plays the audio clip named by audioId at the set volume, but only when the trigger is
 * OnClick and the ID is valid; presses do nothing.
 */
using UnityEngine;

namespace RenriVo.GUI;

public class ButtonAudio : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
	}
	
	public string audioId;
	public Trigger trigger;
	public float volume = 1.0f;
	
	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick && AudioController.IsValidAudioID(audioId))
		{
            AudioController.Play(audioId, volume, 0.0f, 0.0f);
		}
	}
	
	void OnPress(bool isPressed)
	{
	}
}
