/*
 * Drives a settings panel in which each mute checkbox and its volume slider are kept in step with
 * the shared Settings singleton and the AudioController categories, "BGM" for music and "SFX" for
 * sound. Init copies the stored values into the widgets. Each checkbox or slider handler then
 * writes the new value to the widget, to Settings and to the audio category together. Close
 * persists everything through Settings.Save. Subclasses supply the OnCafe and CloseWebView
 * behaviour and may set isAnyButtonClicked.
 */
using UnityEngine;

using System.Net.Mail;
using System.Text;
using System.Collections;
using Facebook.MiniJSON;

public abstract class BaseSettingWindow : BaseWindow
{
	public UILabel uidLabel;
	public UICheckbox notificationCheckBox;
	public UILabel currentVersionLabel;
	
	public UICheckbox musicCheckBox;
	public UICheckbox soundCheckBox;
	
	public UISlider musicSlider;
	public UISlider soundSlider;
	
	public GameObject helpButton;
	public GameObject cheatButton;
	public GameObject resetTutorialButton;

	/// <summary>
	/// While true, OnClickNotificationButton does nothing; no member shown here sets it, so it is
	/// left to subclasses.
	/// </summary>
	protected bool isAnyButtonClicked;

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);
		
		
		uidLabel.text = string.Format("UID : {0}", Main.instance.myPlayerDataManager.userId);
		
		// A checked box means muted, so the stored flags are inverted when copied in: music true
		// shows the box unchecked.
		musicCheckBox.isChecked = !Settings.instance.music;
		soundCheckBox.isChecked = !Settings.instance.sound;

		musicSlider.sliderValue = Settings.instance.musicVolume;
		soundSlider.sliderValue = Settings.instance.soundVolume;
	
		notificationCheckBox.isChecked = Settings.instance.notification;
		
		// The localized version template gets the server-reported current version as its single
		// format argument.
		currentVersionLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Version_Current),JWWW.instance.serverMessage.curVersion);
		
		// These optional buttons may be unassigned in a given prefab; each one that is present is
		// hidden.
		if (resetTutorialButton != null) {
			resetTutorialButton.SetActive(false);
		}

		if (cheatButton != null) {
			cheatButton.SetActive(false);
		}

		if (helpButton != null) {
			helpButton.SetActive(false);
		}
	}
	
	/// <summary>
	/// Settings are saved only here, so every change made through the handlers is persisted on
	/// close rather than as it happens.
	/// </summary>
	public override void Close()
	{
		base.Close();
		Settings.instance.Save();
	}
	
	/// <summary>
	/// Checking the box mutes fully (category volume, flag, stored volume and slider all become 0).
	/// Unchecking restores full volume 1 rather than any earlier slider position.
	/// </summary>
	void OnClickMusicCheckBox()
	{
		if(musicCheckBox.isChecked)
		{
			AudioController.SetCategoryVolume("BGM", 0f);
			Settings.instance.music = false;
			
			Settings.instance.musicVolume = 0f;
			musicSlider.sliderValue = 0f;
		}
		else
		{
			AudioController.SetCategoryVolume("BGM", 1f);
			Settings.instance.music = true;
			
			Settings.instance.musicVolume = 1f;
			musicSlider.sliderValue = 1f;
		}
	}
	
	void OnClickSoundCheckBox()
	{
		if(soundCheckBox.isChecked)
		{
			AudioController.SetCategoryVolume("SFX", 0f);
			Settings.instance.sound = false;
			
			Settings.instance.soundVolume = 0f;
			soundSlider.sliderValue = 0f;
		}
		else
		{
			AudioController.SetCategoryVolume("SFX", 1f);
			Settings.instance.sound = true;
			
			Settings.instance.soundVolume = 1f;
			soundSlider.sliderValue = 1f;
		}
	}
	
	/// <summary>
	/// The slider is authoritative: a value of exactly 0 counts as muted and ticks the checkbox.
	/// Any other value, such as 0.4, sets music true, stores 0.4 and plays BGM at 0.4.
	/// </summary>
	void OnMusicSliderChange()
	{
		if(musicSlider.sliderValue == 0f)
		{
			musicCheckBox.isChecked = true;
			Settings.instance.music = false;
			
			Settings.instance.musicVolume = 0f;
	
			AudioController.SetCategoryVolume("BGM", 0f);
		}
		else
		{
			musicCheckBox.isChecked = false;
			Settings.instance.music = true;
			
			Settings.instance.musicVolume = musicSlider.sliderValue;
			
			AudioController.SetCategoryVolume("BGM", musicSlider.sliderValue);
		}
	}
	
	/// <summary>
	/// Mirrors OnMusicSliderChange for the "SFX" category and the sound settings.
	/// </summary>
	void OnSoundSliderChange()
	{
		if(soundSlider.sliderValue == 0f)
		{
			soundCheckBox.isChecked = true;
			Settings.instance.sound = false;
			
			Settings.instance.soundVolume = 0f;
	
			AudioController.SetCategoryVolume("SFX", 0f);
		}
		else
		{
			soundCheckBox.isChecked = false;
			Settings.instance.sound = true;
			
			Settings.instance.soundVolume = soundSlider.sliderValue;
			
			AudioController.SetCategoryVolume("SFX", soundSlider.sliderValue);
		}
	}

	protected virtual void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow();
	}
	
	void OnClickResetTutorialButton()
	{
	}

	IEnumerator DeleteUser()
	{
		yield break;
	}
	

	void OnClickNicknameButton()
	{
		WindowManager.instance.PushWindow<NicknameAskWindow>(new NicknameAskWindow.SubmitButtonClickedDelegate(OnClickSubmitButton), true);
	}
	
	/// <summary>
	/// The argument arrives as an object from NicknameAskWindow's submit delegate and is cast to
	/// string; null or empty input is ignored.
	/// </summary>
	void OnClickSubmitButton(object arg)
	{
		string name = (string)arg;
		
		if (!string.IsNullOrEmpty(name))
		{
		}
	}
	
	void OnClickNotificationButton()
	{
		if (isAnyButtonClicked)
		{
			return;
		}
		
		PopupManager.instance.Enqueue<NotificationPopup>(null, BasePopup.PopupType.NORMAL);
	}

	void OnClickCheatButton()
	{
	}

	protected override void OnClickHelpButton()
	{
	}

	protected abstract void OnCafe();
	
	public abstract void CloseWebView(string msg);
}
