/*
 * Explains the five stages of a guild war: register, ready, war, scoring and end. Init maps the
 * current GuildWarStatus to a stage index from 0 to 4. It then shows that stage's title,
 * description, red stage label and ship marker. The left and right buttons cycle through the
 * stages by index and wrap at both ends. Both paths share _curIndex, and every sprite list needs
 * an entry for each index up to MAX_INDEX.
 */
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using LocalizationSystem;
using Player.Guild;
using UnityEngine;

namespace RenriVo.GUI.Popup
{
	public class GuildWarInfoPopup : BasePopup
	{
		public UILabel infoLabel;
		public UILabel descLabel;
		public UILabel registerLabel;
		public UILabel readyLabel;
		public UILabel warLabel;
		public UILabel scoringLabel;
		public UILabel endLabel;
		public List<GameObject> offSpriteList = new List<GameObject>();
		public List<GameObject> onSpriteList = new List<GameObject>();
		public List<GameObject> shipSpriteList = new List<GameObject>();

		/// <summary>
		/// Highest stage index. Stages run from 0 to MAX_INDEX, so each sprite list needs MAX_INDEX
		/// + 1 = 5 entries.
		/// </summary>
		public const int MAX_INDEX = 4;
		private int _curIndex = 0;
		
		public override void Init(object arg)
		{
			base.Init(arg);
			
			_curIndex = 0;
			
			// arg is expected to be a boxed int that holds the status value.
			GuildWarStatus guildWarStatus = (GuildWarStatus)(int)arg;
			SetInfoByGuildWarStatus(guildWarStatus);
		}

		private void SetInfoByGuildWarStatus(GuildWarStatus guildWarStatus)
		{
			// All stage labels are set to white first, so only the chosen one ends up red.
			registerLabel.color = Color.white;
			readyLabel.color = Color.white;
			warLabel.color = Color.white;
			scoringLabel.color = Color.white;
			endLabel.color = Color.white;
			
			switch (guildWarStatus)
			{
			case GuildWarStatus.REGISTER:
				infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State1Title);
				descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State1Desc);
				registerLabel.color = Color.red;
				_curIndex = 0;
				break;
			case GuildWarStatus.READY:
				infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State2Title);
				descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State2Desc);
				readyLabel.color = Color.red;
				_curIndex = 1;
				break;
			// Both war phases share one stage, index 2.
			case GuildWarStatus.WAR1:
			case GuildWarStatus.WAR2:
				infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State3Title);
				descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State3Desc);
				warLabel.color = Color.red;
				_curIndex = 2;
				break;
			case GuildWarStatus.SCORING:
				infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State4Title);
				descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State4Desc);
				scoringLabel.color = Color.red;
				_curIndex = 3;
				break;
			case GuildWarStatus.END:
				infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State5Title);
				descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State5Desc);
				endLabel.color = Color.red;
				_curIndex = 4;
				break;
			// Any other status falls back to the register stage at index 0.
			default:
				infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State1Title);
				descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State1Desc);
				registerLabel.color = Color.red;
				_curIndex = 0;
				break;
			}
			
			// Every stage is reset to its off sprite, then ActivateShipSprite lights only the
			// chosen one.
			for (int i = 0; i <= MAX_INDEX; ++i)
			{
				offSpriteList[i].SetActive(true);
				onSpriteList[i].SetActive(false);
				shipSpriteList[i].SetActive(false);
			}
			
			ActivateShipSprite(_curIndex);
		}
		
		/// <summary>
		/// Shows the same content as SetInfoByGuildWarStatus, but picks the stage by index for the
		/// arrow buttons. It leaves _curIndex alone, because the caller has already set it.
		/// </summary>
		private void SetInfoByIndex(int index)
		{
			registerLabel.color = Color.white;
			readyLabel.color = Color.white;
			warLabel.color = Color.white;
			scoringLabel.color = Color.white;
			endLabel.color = Color.white;

			switch (index)
			{
			case 0:
				infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State1Title);
				descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State1Desc);
				registerLabel.color = Color.red;
				break;
			case 1:
				infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State2Title);
				descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State2Desc);
				readyLabel.color = Color.red;
				break;
			case 2:
				infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State3Title);
				descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State3Desc);
				warLabel.color = Color.red;
				break;
			case 3:
				infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State4Title);
				descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State4Desc);
				scoringLabel.color = Color.red;
				break;
			case 4:
				infoLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State5Title);
				descLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapInfo_State5Desc);
				endLabel.color = Color.red;
				break;
			}
			
			for (int i = 0; i <= MAX_INDEX; ++i)
			{
				offSpriteList[i].SetActive(true);
				onSpriteList[i].SetActive(false);
				shipSpriteList[i].SetActive(false);
			}
			
			ActivateShipSprite(index);
		}
		
		/// <summary>
		/// Swaps the off sprite for the on sprite at one stage and shows the ship marker there. The
		/// index must lie within 0 to MAX_INDEX.
		/// </summary>
		private void ActivateShipSprite(int index)
		{
			offSpriteList[index].SetActive(false);
			onSpriteList[index].SetActive(true);
			shipSpriteList[index].SetActive(true);
		}

		public override void Close()
		{
			base.Close();
		}

		public override void BackButton()
		{
			PopupManager.instance.Dequeue();
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickLeftButton()
		{
			// Wraps below 0 to the last stage: from 0, the left button goes to 4.
			_curIndex--;
			if (_curIndex < 0)
			{
				_curIndex = MAX_INDEX;
			}
			SetInfoByIndex(_curIndex);
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickRightButton()
		{
			// Wraps past the last stage back to the first: from 4, the right button goes to 0.
			_curIndex++;
			if (_curIndex > MAX_INDEX)
			{
				_curIndex = 0;
			}
			SetInfoByIndex(_curIndex);
		}
	}
}
