/*
 * Shows the player's ID and version, and keeps the music and sound checkboxes and sliders in step
 * with the shared Settings instance and the AudioController "BGM" and "SFX" volumes. Init copies
 * the stored settings into the controls. Each handler then updates the other control, Settings and
 * the audio volume together. Close writes the settings to storage. Subclasses supply OnCafe and
 * CloseWebView.
 */
using System;
using System.Collections;
using Beebyte.Obfuscator;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using TapjoyUnity;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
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

		protected bool isAnyButtonClicked;

		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);
			uidLabel.text = $"UID : {Main.instance.myPlayerDataManager.userId}";
			// Checkboxes are inverted: a checked music or sound box means that channel is off.
			musicCheckBox.isChecked = !Settings.instance.music;
			soundCheckBox.isChecked = !Settings.instance.sound;
			musicSlider.sliderValue = Settings.instance.musicVolume;
			soundSlider.sliderValue = Settings.instance.soundVolume;
			notificationCheckBox.isChecked = Settings.instance.notification;
			currentVersionLabel.text = GetCurrentVersion();
			// These optional buttons are hidden whenever they are assigned.
			if (resetTutorialButton != null)
			{
				resetTutorialButton.SetActive(value: false);
			}
			if (cheatButton != null)
			{
				cheatButton.SetActive(value: false);
			}
			if (helpButton != null)
			{
				helpButton.SetActive(value: false);
			}
		}

		private string GetCurrentVersion()
		{
			string curVersion = AssistantSystem.J.JWWW.instance.serverMessage.curVersion;
			// The count argument of 5 caps the split at five parts; any extra dots stay inside the
			// last part.
			string[] versionParts = curVersion.Split(new char[] { '.' }, 5);
			string versionText = string.Empty;
			// With three or fewer parts, "1.2.3" and resource version R become "1.2.3 (R)" inside
			// the localized Version_Current format. With four or five parts, the last part is
			// replaced instead.
			if (versionParts.Length <= 3)
			{
				string version = $"{AssistantSystem.J.JWWW.instance.serverMessage.curVersion} ({AssistantSystem.AssetBundleSystem.ResourceVersionDescriptor.LoadResourceVersion()})";
				versionText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Version_Current), version);
			}
			else if (versionParts.Length <= 5)
			{
				string resourceVersion = AssistantSystem.AssetBundleSystem.ResourceVersionDescriptor.LoadResourceVersion().ToString();
				string shortResourceVersion = Convert.ToInt32(resourceVersion.Substring(resourceVersion.Length - 3)).ToString();
				versionParts[versionParts.Length - 1] = shortResourceVersion;
				for (int i = 0; i < versionParts.Length; i++)
				{
					versionText = ((i == versionParts.Length - 1) ? (versionText + versionParts[i]) : (versionText + versionParts[i] + "."));
				}
			}
			return versionText;
		}

		public override void Close()
		{
			base.Close();
			// Changes made by the handlers are stored only here.
			Settings.instance.Save();
		}

		[SkipRename]
		private void OnClickMusicCheckBox()
		{
			// Checked mutes the channel at volume 0. Unchecked restores full volume 1, not the
			// earlier slider value.
			if (musicCheckBox.isChecked)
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

		[SkipRename]
		private void OnClickSoundCheckBox()
		{
			if (soundCheckBox.isChecked)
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

		private void OnMusicSliderChange()
		{
			// A slider at exactly 0 ticks the mute box. Any other value, for example 0.4, becomes
			// both the stored volume and the BGM volume, and music is turned back on.
			if (musicSlider.sliderValue == 0f)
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

		private void OnSoundSliderChange()
		{
			if (soundSlider.sliderValue == 0f)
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

		[SkipRename]
		protected abstract void OnCafe();

		[SkipRename]
		protected virtual void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow();
		}

		[SkipRename]
		private void OnClickResetTutorialButton()
		{
		}

		private IEnumerator DeleteUser()
		{
			yield break;
		}

		[SkipRename]
		private void OnClickNicknameButton()
		{
			WindowManager.instance.PushWindow<NicknameAskWindow>(new NicknameAskWindow.SubmitButtonClickedDelegate(OnClickSubmitButton), true);
		}

		private void OnClickSubmitButton(object arg)
		{
			// The callback argument must be a string, or the cast throws.
			string nickname = (string)arg;
			if (!string.IsNullOrEmpty(nickname))
			{
			}
		}

		[SkipRename]
		private void OnClickNotificationButton()
		{
			// The popup is queued only while isAnyButtonClicked is false.
			if (!isAnyButtonClicked)
			{
				PopupManager.instance.Enqueue<NotificationPopup>();
			}
		}

		[SkipRename]
		private void OnClickCheatButton()
		{
		}

		protected override void OnClickHelpButton()
		{
		}

		[SkipRename]
		public abstract void CloseWebView(string msg);
	}
}
