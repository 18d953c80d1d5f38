/*
 * Lets a guild member edit the shared guild record's description, open or closed type, trophy
 * requirement and symbol, then sends the edit to the server. Every button writes straight into
 * guildDataManager.myGuildData and redraws the labels from it, so this window and the rest of the
 * game see the same object while editing. Init takes a snapshot of the editable values into
 * restoreEdit, and closing or going back replays it, so unsent edits are undone. A successful
 * server reply clears restoreEdit first, so the close that follows keeps the accepted values.
 */
using UnityEngine;
using System.Collections.Generic;
using LocalizationSystem;
using Player.Guild;

namespace RenriVo.GUI.Windows
{ 
	public class EditGuildWindow : RenriVo.GUI.BaseSystem.BaseWindow 
	{
		public UILabel editNameLabel;
		public UILabel editInputDescLabel;
		public UILabel editGuildTypeLabel;
		public UILabel editGuildConditionLabel;
		public UITexture editGuildImage;
		public GameObject changeGuildNameButtonGo;

        public delegate void EditGuildComplete ();

        /// <summary>
        /// Init reads its arguments only when given this struct; any other argument makes Init
        /// return right after the base call, so the labels, the callback and the rename button are
        /// left untouched.
        /// </summary>
        public struct InitArguments
        {
            public EditGuildComplete editCompleteCallback;
        }

        public event EditGuildComplete editCompleteHandler;

        // Puts back the guild values held when the window opened; cleared once the server accepts
        // the edit or the values are put back.
        System.Action restoreEdit;

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            if(!(windowInitArg is InitArguments))
                return;

            InitArguments argument = (InitArguments)windowInitArg;

            // Init runs again when the image picker closes, so only the first Init takes the values.
            if (restoreEdit == null)
            {
                // The lambda keeps a reference to this data object plus copies of four values;
                // guildName is not among them, so a name changed through the rename popup is not
                // put back on close.
                var openedData = Controller.Main.instance.guildDataManager.myGuildData;
                var savedDesc = openedData.guildDesc;
                var savedType = openedData.guildType;
                var savedTrophy = openedData.requiredTrophy;
                var savedTextureId = openedData.guildTextureId;
                restoreEdit = () =>
                {
                    openedData.guildDesc = savedDesc;
                    openedData.guildType = savedType;
                    openedData.requiredTrophy = savedTrophy;
                    openedData.guildTextureId = savedTextureId;
                };
            }

            UpdateEditGuildInputField();

            // Plain assignment replaces any earlier handler, so repeated Init calls leave exactly
            // one callback.
            this.editCompleteHandler = argument.editCompleteCallback;

            // Only a player whose basicData marks them as master sees the rename button.
            if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true)
                changeGuildNameButtonGo.SetActive(true);
            else
                changeGuildNameButtonGo.SetActive(false);
        }

        public override void Close()
        {
            base.Close ();
        }

        /// <summary>
        /// The back key goes through the same path as the close button, so it also puts back the
        /// snapshot.
        /// </summary>
        public override void BackButton()
        {
            OnClickCloseButton();
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickChangeGuildNameButton()
        {
            // Renaming is allowed in NONE, REGISTER and TRUCE; in READY, WAR1 and WAR2 only when
            // the guild's war status is not STANDARD; and in SCORING and END only when it is
            // neither WINNER nor LOSER. For example WAR1 with STANDARD shows the message instead,
            // as does any war status not named here.
            if (Controller.Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.NONE || 
                Controller.Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.REGISTER ||
                Controller.Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.TRUCE ||
                (Controller.Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.READY && Controller.Main.instance.guildDataManager.guildWarGuildStatus != GuildWarGuildStatus.STANDARD) ||
                (Controller.Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.WAR1 && Controller.Main.instance.guildDataManager.guildWarGuildStatus != GuildWarGuildStatus.STANDARD) ||
                (Controller.Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.WAR2 && Controller.Main.instance.guildDataManager.guildWarGuildStatus != GuildWarGuildStatus.STANDARD) ||
                (Controller.Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.SCORING && Controller.Main.instance.guildDataManager.guildWarGuildStatus != GuildWarGuildStatus.WINNER && Controller.Main.instance.guildDataManager.guildWarGuildStatus != GuildWarGuildStatus.LOSER) ||
                (Controller.Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.END && Controller.Main.instance.guildDataManager.guildWarGuildStatus != GuildWarGuildStatus.WINNER && Controller.Main.instance.guildDataManager.guildWarGuildStatus != GuildWarGuildStatus.LOSER))
            {
                BaseSystem.PopupManager.instance.Enqueue<Popup.ChangeGuildNamePopup>(null, BaseSystem.BasePopup.PopupType.NORMAL);
            }
            else
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildNameChange_SystemMessage2), 5.0f);
            }            
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickCloseButton()
        {
            // Null after a successful edit or an earlier close, so the values are put back at most
            // once per snapshot.
            if (restoreEdit != null)
            {
                restoreEdit();
                restoreEdit = null;
            }
            BaseSystem.WindowManager.instance.PopWindow();
        }

        [Beebyte.Obfuscator.SkipRename]
		public void OnClickShowPrevTypeButton()
		{
			var guildData = Controller.Main.instance.guildDataManager.myGuildData;

            // Both arrows switch between PUBLIC and PRIVATE, so the direction of the two buttons
            // makes no difference.
            if(guildData.guildType == GuildType.PUBLIC)
            {
                guildData.guildType = GuildType.PRIVATE;    
            }
            else if(guildData.guildType == GuildType.PRIVATE)
            {
                guildData.guildType = GuildType.PUBLIC;
            }
            // PUBLIC is labelled open, PRIVATE closed.
            this.editGuildTypeLabel.text = (guildData.guildType == GuildType.PUBLIC) ? LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Open) : LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Closed);
		}

        [Beebyte.Obfuscator.SkipRename]
		public void OnClickShowNextTypeButton()
		{
            var guildData = Controller.Main.instance.guildDataManager.myGuildData;

            if (guildData.guildType == GuildType.PUBLIC)
            {
                guildData.guildType = GuildType.PRIVATE;    
            }
            else if (guildData.guildType == GuildType.PRIVATE)
            {
                guildData.guildType = GuildType.PUBLIC;
            }

			this.editGuildTypeLabel.text = (guildData.guildType == GuildType.PUBLIC) ? LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Open) : LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Closed);
		}

        [Beebyte.Obfuscator.SkipRename]
		public void OnClickIncTrophyButton()
		{
			var guildData = Controller.Main.instance.guildDataManager.myGuildData;

            // Steps by 100 and wraps past the cap: 2900 goes to 3000, 3000 goes to 0, and a value
            // off the step such as 2950 also wraps to 0 because 3050 is above 3000.
            if(guildData.requiredTrophy + 100 <= 3000)
            {
                guildData.requiredTrophy += 100;
            }
            else
            {
                guildData.requiredTrophy = 0;
            }
            this.UpdateGuildCondition();
		}

        [Beebyte.Obfuscator.SkipRename]
		public void OnClickDecTrophyButton()
		{
			var guildData = Controller.Main.instance.guildDataManager.myGuildData;

            // Mirror of the increase: 100 goes to 0, 0 wraps to 3000, and 50 also wraps to 3000
            // because 50 - 100 is negative.
            if(guildData.requiredTrophy - 100 >= 0)
            {
                guildData.requiredTrophy -= 100;
            }
            else
            {
                guildData.requiredTrophy = 3000;
            }
            this.UpdateGuildCondition();
		}

        [Beebyte.Obfuscator.SkipRename]
        public void OnClickEditGuildButton()
        {
            // The typed description is copied into the guild data first, because the request is
            // built from the data and not from the labels.
            this.SaveInputField();

            var param = SerializeGuildEditInfo();

            // The window stays open until the reply arrives in DidOnClickEditGuildButton.
            RenriVo.Manager.NetworkManager.instance.RequestGuildEdit(param, DidOnClickEditGuildButton);
        }

        // callback
        public void DidOnClickEditGuildButton(ServerErrorType errorType, object data)
        {
            // On failure the edited values stay in the guild data and the window stays open;
            // closing it afterwards still puts back the snapshot.
            if (errorType != ServerErrorType.NONE)
            {
                RenriVo.Manager.NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
                return;
            }

            // 성공
            // 커뮤니티 만료 시간 0초 초기화
            Controller.Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
            Controller.Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();

            // In build mode the cached guild hall's mark is created again after the edit is
            // accepted.
            if (Controller.Main.instance.gameMode == Controller.Main.GameModeType.BUILD)
            {
                var playerData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData;
                playerData.bgData.cachedGuildHall.compBgGuildHall.CreateGuildHallMark();
            }

            var requestedGuildData = RenriVo.Controller.Main.instance.guildDataManager.myGuildData;

            // In the guild modes the player's own guildSymbol is set to the texture id that was
            // sent.
            if (Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD || Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD_FORT)
            {
                Controller.Main.instance.guildDataManager.myGuildData.guildTextureId = requestedGuildData.guildTextureId;
                Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol = requestedGuildData.guildTextureId;
            }
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_GuildEditCompleteMessage), 5.0f);
            // This is the callback that came in through InitArguments.
            this.editCompleteHandler();
            // Cleared before closing so that OnClickCloseButton does not undo the values the
            // server has just accepted.
            restoreEdit = null;
            this.OnClickCloseButton();
        }

		/// <summary>
		/// Redraws every field from the shared guild data; it runs on Init and after a new symbol
		/// is picked, and it overwrites whatever is currently typed in the description label.
		/// </summary>
		public void UpdateEditGuildInputField()
		{
			var guildData = Controller.Main.instance.guildDataManager.myGuildData;

            this.editNameLabel.text = guildData.guildName;
            this.editInputDescLabel.text = guildData.guildDesc;

			UpdateGuildType();
			UpdateGuildCondition();

            this.editGuildImage.mainTexture = guildData.guildSymbolTexture;
		}

		public void UpdateGuildCondition()
		{
			var guildData = Controller.Main.instance.guildDataManager.myGuildData;

            // A requirement of 0 shows the localized no-condition text instead of a number, while
            // 1200 shows as "1200".
            if (guildData.requiredTrophy == 0)
			{
                this.editGuildConditionLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildCondition_None);
            }
            else
            {
                this.editGuildConditionLabel.text = guildData.requiredTrophy.ToString();
            }
		}

		public void UpdateGuildType()
		{
			var guildData = Controller.Main.instance.guildDataManager.myGuildData;

			this.editGuildTypeLabel.text = (guildData.guildType == GuildType.PUBLIC ? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Open) : LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Closed));
		}

        [Beebyte.Obfuscator.SkipRename]
        public void OnClickSelectGuildImageButton()
        {
            // The description is saved before the picker opens, because the Init and
            // UpdateEditGuildInputField that follow rewrite the label from the data and would drop
            // unsaved text.
            this.SaveInputField();

            BaseSystem.WindowManager.instance.PushWindow<SelectGuildImageWindow>(new SelectGuildImageWindow.ImageButtonClickedDelegate(DidOnClickSelectGuildImageButton));
        }

		public void DidOnClickSelectGuildImageButton(object arg)
		{
			GuildData guildData = Controller.Main.instance.guildDataManager.myGuildData;

			// The picker passes the chosen id as a string; the cast throws if it passes any other
			// type.
			string textureId = (string)arg;
            guildData.guildTextureId = textureId;
			this.UpdateEditGuildInputField();
		}

        void SaveInputField()
        {
            var guildData = Controller.Main.instance.guildDataManager.myGuildData;

			// Only the description is read back from a label, since the type, trophy and symbol
			// buttons already write into the data.
			guildData.guildDesc = this.editInputDescLabel.text;
        }

        Dictionary<string, object> SerializeGuildEditInfo()
        {
            // data
            var guildData = Controller.Main.instance.guildDataManager.myGuildData;

            // Payload shape: guild_uid, desc, type as the enum name such as "PUBLIC", condition as
            // a nested map like {"trophy": 1200}, and symbol as the texture id.
            var reqDic = new Dictionary<string, object>();
            reqDic.Add("guild_uid", guildData.guildUid);
            reqDic.Add("desc", guildData.guildDesc);
            reqDic.Add("type", guildData.guildType.ToString());

            var trophyDic = new Dictionary<string, object>();
            trophyDic.Add("trophy", guildData.requiredTrophy);

            reqDic.Add("condition", trophyDic);
            reqDic.Add("symbol", guildData.guildTextureId);

            return reqDic;
        }
    }
}
