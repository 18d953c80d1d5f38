/*
 * Fills one row of the special-mission ranking list. Init fills it from a ranked GuildUserInfo,
 * and InitMyDataWithoutInfo fills it from the local player's own data when no record exists. Both
 * set the level, rank, nickname, guild and record labels, and both give the player's own row a
 * different tint from other rows. On other players' rows an info button opens a user popup. The
 * popup's visit action starts a friend visit with the stored uid and then dequeues the popup.
 */
using UnityEngine;

using System;

using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using RenriVo.Controller;
using RenriVo.GUI.Windows;
using LocalizationSystem;
using Player.Guild;
using RenriVo.AssistantSystem.J;

namespace RenriVo.GUI.Components
{
	public class SpecialMissionRankingListComponent : MonoBehaviour {

		public GameObject infoButton;
		public UILabel recordLabel;
		public UILabel rankLabel;
		public UILabel rankLabel2;
		public UILabel nicknameLabel;
		public UILabel levelLabel;
		public UILabel guildnameLabel;
		public UITexture guildImage;
		public UISprite userRankingListBackSprite;

		GuildUserInfo _guildUserInfo;

		public void Init( GuildUserInfo info)
		{
			this._guildUserInfo = info;
			levelLabel.text = info.level.ToString();

			// A rank whose decimal text is longer than five characters, such as 123456, goes to
			// the alternate rank label if one is assigned. Shorter ranks use the main label.
			if(info.rank.ToString().Length > 5)
			{
				rankLabel.gameObject.SetActive(false);
				if (rankLabel2 != null)
				{
					rankLabel2.gameObject.SetActive(true);
					rankLabel2.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_Rank), info.rank);
				}
			}
			else
			{
				if (rankLabel2 != null)
				{
					rankLabel2.gameObject.SetActive(false);
				}

				rankLabel.gameObject.SetActive(true);
				rankLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_Rank), info.rank);
			}

			nicknameLabel.text = _guildUserInfo.nickName;
			recordLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(_guildUserInfo.clearTime, false);

			// 길드 미가입은 0, -1 로 들어옴.
			if (info.guildUid > 0)
			{
				guildnameLabel.text = _guildUserInfo.guildName;
				Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildImage, info.guildIconName);
			}
			else
			{
				Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildImage, guildnameLabel);
			}

			// The player's own row hides the info button and gets its own tint.
			if( info.uid == Main.instance.myPlayerDataManager.userId )
			{
				infoButton.SetActive(false);
				userRankingListBackSprite.color = new Color(30/255f, 213/255f, 255/255f);

			}
			else
			{
				userRankingListBackSprite.color = new Color(210/255f, 214/255f, 217/255f);

				infoButton.SetActive(true);

				// Puts the info button just right of the nickname text: the nickname's x, plus the
				// button's scaled child width, plus the label's scaled text width. For example, x
				// -100, button scale 1, child scale 30, label scale 20 and relative width 5 give
				// -100 + 30 + 100 = 30.
				var x = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
				var r = nicknameLabel.transform.localPosition.x + x + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x;
				infoButton.transform.localPosition = new Vector3(r, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
				
			}
		}

		public void InitMyDataWithoutInfo()
		{
			levelLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.level.ToString();
			rankLabel.gameObject.SetActive(false);
			// Unlike Init, this uses rankLabel2 without a null check, so that label must be
			// assigned on any row set up this way.
			rankLabel2.gameObject.SetActive(true);
			rankLabel2.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildLeaderBoardWindow_Rank), "- ");
			nicknameLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.nickname;

			if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
			{
				guildnameLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
				Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildImage, Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol);
			}
			else
			{
				Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildImage, guildnameLabel);
			}

			recordLabel.text = LocalizationTable.instance.GetString(LocalizationType.SpecialMissionWindow_NoRecord);
			infoButton.SetActive(false);

			userRankingListBackSprite.color = new Color(30/255f, 213/255f, 255/255f);
		}



		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickVisitButtonInPopup(System.Object arg)
		{
			// The argument arrives boxed and is cast straight to long, so the uid stored by
			// OnClickInfoButton must be a boxed long for the cast to succeed.
			StartCoroutine(Main.instance.buildController.OnClickFriendVisit((long)arg));

			PopupManager.instance.Dequeue();
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickInfoButton()
		{
			UserInfoPopup.InitArguments args = new UserInfoPopup.InitArguments();
			args.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
			// Stores this row's uid so the popup hands it back to OnClickVisitButtonInPopup when
			// its visit button is pressed.
			args.visitButtonArg = _guildUserInfo.uid;

			PopupManager.instance.Enqueue<UserInfoPopup>(args, BasePopup.PopupType.NORMAL);
		}

		void CloseCurrentPopup(object needRefreshWindow)
		{
			PopupManager.instance.Dequeue();
		}
	}
}
