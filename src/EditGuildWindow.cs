/*
 * Lets the player edit their guild's description, open or closed type, trophy requirement and
 * symbol, changing the shared myGuildData object in place as each button is pressed. On its first
 * Init the window saves the editable fields into restoreEdit, and closing without a successful
 * edit runs it to undo those in-place changes. The description label is copied into the data
 * before the server request and before the image picker opens, because redrawing the fields reads
 * everything back from the data. On a successful reply, ranking timestamps are reset, symbol
 * displays for the current mode are refreshed, the caller's callback runs, and the window closes
 * without rolling back.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Utility;
using Player.Guild;
using CacheStorageSystem;
using Cache;
using InventorySystem;
using CharacterAbilitySystem;
using Player.Quest;

public class EditGuildWindow : BaseWindow
{
    public UILabel editNameLabel;
    public UILabel editInputDescLabel;
    public UILabel editGuildTypeLabel;
    public UILabel editGuildConditionLabel;

    public UITexture editGuildImage;

    public struct InitArguments
    {
        public EditGuildComplete editCompleteCallback;
    }
    public delegate void EditGuildComplete();
    public event EditGuildComplete editCompleteHandler;

    // Puts back the guild values held when the window opened; cleared once the server accepts the
    // edit or the values are put back.
    Action restoreEdit;

    public override void Init(System.Object windowInitArg)
    {
        base.Init(windowInitArg);

        // Any other argument type returns after the base Init, so no values are saved and the
        // labels are not filled.
        if(windowInitArg is InitArguments == false) return;
        InitArguments initData = (InitArguments)windowInitArg;

        // Init runs again when the image picker closes, so only the first Init takes the values.
        if (restoreEdit == null)
        {
            // The closure keeps this object reference, so restoring writes back into whatever
            // myGuildData was when the window first opened.
            GuildData openedData = Main.instance.guildDataManager.myGuildData;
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
        // Plain assignment replaces any earlier subscriber with the caller's callback, which may
        // be null.
        editCompleteHandler = initData.editCompleteCallback;
    }

    public override void Close()
    {
        base.Close();
    }

    public override void BackButton()
    {
        OnClickCloseButton();
    }

    void OnClickCloseButton()
    {
        if (restoreEdit != null)
        {
            restoreEdit();
            restoreEdit = null;
        }
        WindowManager.instance.PopWindow();
    }

    public void OnClickShowPrevTypeButton()
    {
        GuildData guildData = Main.instance.guildDataManager.myGuildData;

        // Only PUBLIC and PRIVATE are flipped and any other type stays as it is; with two values,
        // going back and going forward give the same result.
        if (guildData.guildType == GuildType.PUBLIC)
        {
            guildData.guildType = GuildType.PRIVATE;
        }
        else if (guildData.guildType == GuildType.PRIVATE)
        {
            guildData.guildType = GuildType.PUBLIC;
        }

        editGuildTypeLabel.text = guildData.guildType == GuildType.PUBLIC ? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Open) : LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Closed);
    }

    public void OnClickShowNextTypeButton()
    {
        GuildData guildData = Main.instance.guildDataManager.myGuildData;

        // Same flip as the previous-type button.
        if (guildData.guildType == GuildType.PUBLIC)
        {
            guildData.guildType = GuildType.PRIVATE;
        }
        else if(guildData.guildType == GuildType.PRIVATE)
        {
            guildData.guildType = GuildType.PUBLIC;
        }

        editGuildTypeLabel.text = guildData.guildType == GuildType.PUBLIC ? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Open) : LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Closed);
    }

    public void OnClickIncTrophyButton()
    {
        GuildData guildData = Main.instance.guildDataManager.myGuildData;

        // The requirement moves in steps of 100 and wraps past 3000, so 2900 goes to 3000 and 3000
        // goes to 0.
        if (guildData.requiredTrophy + 100 <= 3000)
        {
            guildData.requiredTrophy += 100;
        }
        else
        {
            guildData.requiredTrophy = 0;
        }

        UpdateGuildCondition();
    }

    public void OnClickDecTrophyButton()
    {
        GuildData guildData = Main.instance.guildDataManager.myGuildData;

        // Going below zero wraps to the top, so 100 goes to 0 and 0 goes to 3000; a value such as
        // 50 also jumps to 3000.
        if (guildData.requiredTrophy - 100 >= 0)
        {
            guildData.requiredTrophy -= 100;
        }
        else
        {
            guildData.requiredTrophy = 3000;
        }
        
        UpdateGuildCondition();
    }

    public void OnClickEditGuildButton()
    {
        // The typed description lives only in the label until it is copied here, so it must be
        // saved before the payload is built.
        SaveInputField();

        NetworkManager.instance.RequestGuildEdit(SerializeGuildEditInfo(), DidOnClickEditGuildButton);
    }

    public void DidOnClickEditGuildButton(ServerErrorType errorType, System.Object data)
    {
        // On failure the window stays open and restoreEdit is still set, so a later close rolls
        // the local edits back.
        if (errorType != ServerErrorType.NONE)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType);
            return;
        }

        Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
        Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();

        // The guild hall mark is rebuilt only in build mode, where the hall object is expected to
        // exist.
        if (Main.instance.gameMode == Main.GameModeType.BUILD)
        {
            Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.compBgGuildHall.CreateGuildHallMark();
        }

        GuildData myGuildData = Main.instance.guildDataManager.myGuildData;
        // In guild modes the player's shown guild symbol is updated to the new texture id.
        if (Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
        {
            Main.instance.guildDataManager.myGuildData.guildTextureId = myGuildData.guildTextureId;
            Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol = myGuildData.guildTextureId;
        }

        NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Guild_GuildEditCompleteMessage));
        if (editCompleteHandler != null)
        {
            editCompleteHandler();
        }
        // Clearing this first stops the close below from undoing the values the server has just
        // accepted.
        restoreEdit = null;
        OnClickCloseButton();
    }

    public void UpdateEditGuildInputField()
    {
        GuildData guildData = Main.instance.guildDataManager.myGuildData;
        editNameLabel.text = guildData.guildName;
        editInputDescLabel.text = guildData.guildDesc;

        UpdateGuildType();
        UpdateGuildCondition();

        editGuildImage.mainTexture = guildData.guildSymbolTexture;
    }

    public void UpdateGuildCondition()
    {
        GuildData guildData = Main.instance.guildDataManager.myGuildData;
        // Zero means no requirement and shows the localized "none" text; any other value shows the
        // number, e.g. "1200".
        if (guildData.requiredTrophy == 0)
        {
            editGuildConditionLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildCondition_None);
        }
        else
        {
            editGuildConditionLabel.text = guildData.requiredTrophy.ToString();
        }
    }

    public void UpdateGuildType()
    {
        GuildData guildData = Main.instance.guildDataManager.myGuildData;
        editGuildTypeLabel.text = guildData.guildType == GuildType.PUBLIC ? LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Open) : LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildGuestWindow_GuildType_Closed);
    }

    public void OnClickSelectGuildImageButton()
    {
        // The picker's callback redraws every field from the data, which would drop unsaved
        // description text.
        SaveInputField();

        WindowManager.instance.PushWindow<SelectGuildImageWindow>(new SelectGuildImageWindow.ImageButtonClickedDelegate(DidOnClickSelectGuildImageButton));
    }

    public void DidOnClickSelectGuildImageButton(object arg)
    {
        GuildData guildData = Main.instance.guildDataManager.myGuildData;
        // A non-string argument throws on this cast, and a null argument sets the id to null.
        guildData.guildTextureId = (string)arg;
        UpdateEditGuildInputField();
    }

    void SaveInputField()
    {
        GuildData guildData = Main.instance.guildDataManager.myGuildData;
        guildData.guildDesc = editInputDescLabel.text;
    }

    Dictionary<string, object> SerializeGuildEditInfo()
    {
        GuildData guildData = Main.instance.guildDataManager.myGuildData;

        // The payload sends the type as its enum name, e.g. "PUBLIC", and nests the trophy inside
        // "condition", e.g. {"trophy": 1200}.
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("guild_uid", guildData.guildUid);
        dic.Add("desc", guildData.guildDesc);
        dic.Add("type", guildData.guildType.ToString());

        Dictionary<string, object> tmp = new Dictionary<string, object>();
        tmp.Add("trophy", guildData.requiredTrophy);
        dic.Add("condition", tmp);
        
        dic.Add("symbol", guildData.guildTextureId);

        return dic;
    }
}
