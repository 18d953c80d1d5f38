/*
 * Debug panel that stores forced matchmaking and hero-summon overrides in the shared Settings
 * singleton and sends server cheat requests: reset summon count, upgrade all, send gems, set
 * player level and experience, and set hero level. Override buttons write Settings locally and
 * confirm with an OK popup, while cheat buttons call NetworkManager with a Response method as
 * callback. The _isNetworkIdle flag is cleared when a request goes out and set again in its
 * response, so most cheat buttons ignore clicks while a request is pending. Most responses hide
 * the progress dialog and call Main.instance.Reload so the changed server state is shown.
 */
using UnityEngine;
using System;
using Player.Hero;

public class CheatWindow : BaseWindow
{
    public GameObject enemyUidTextInputGo;
    public UILabel enemyUidLabel;
    public GameObject enemyUidApplyGo;

    public GameObject heroProductIdTextInputGo;
    public UILabel heroProductIdLabel;
    public GameObject heroProductIdApplyGo;

    public GameObject levelTextInputGo;
    public UILabel levelLabel;
    public GameObject expTextInputGo;
    public UILabel expLabel;
    public GameObject playerLevelExpApplyGo;

    public UIInput heroLevelTextInput;

    /// <summary>
    /// True while no cheat request is pending; the guarded buttons check it, and if a response
    /// never arrives they stay unresponsive.
    /// </summary>
    private bool _isNetworkIdle = true;

    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);
        // A zero enemyUid or an empty product id is the "no override" state, so the label keeps
        // its scene text; otherwise reopening the window shows the value already forced.
        if (Settings.instance.enemyUid != 0 && enemyUidLabel != null)
        {
            enemyUidLabel.text = Settings.instance.enemyUid.ToString();
        }

        if (!string.IsNullOrEmpty(Settings.instance.heroProductIdToSummon) && heroProductIdLabel != null)
        {
            heroProductIdLabel.text = Settings.instance.heroProductIdToSummon;
        }
    }

    public override void Close()
    {
        base.Close();
    }

    private void OnClickCloseButton()
    {
        WindowManager.instance.PopWindow();
    }

    /// <summary>
    /// Non-empty trimmed text turns on forced matchmaking with the parsed id; empty text turns it
    /// off and resets the id to 0, the value Init treats as unset. Convert.ToInt64 throws on
    /// non-numeric text, and this method has no catch.
    /// </summary>
    private void OnClickSetEnemyUidButton()
    {
        if (enemyUidLabel != null)
        {
            string enemyUid = enemyUidLabel.text.Trim();
            if (enemyUid.Length > 0)
            {
                Settings.instance.isForceEnemyUid = true;
                Settings.instance.enemyUid = Convert.ToInt64(enemyUidLabel.text);
                PopupManager.instance.ShowMessageOK("Enemy UID 강제 지정", "강제로 매칭될 유저 아이디 설정 : " + enemyUidLabel.text);
            }
            else
            {
                Settings.instance.isForceEnemyUid = false;
                Settings.instance.enemyUid = 0;
                PopupManager.instance.ShowMessageOK("Enemy UID 강제 지정 취소", "이제 공격갈 때 정상 매칭됩니다.");
            }
        }
    }

    private void OnClickSetSummonHeroTableIdButton()
    {
        // Only an id that HeroTable can resolve is stored. An unknown id shows an error, clears
        // the label and returns before Settings is touched, so any earlier override stays active.
        if (heroProductIdLabel != null)
        {
            string productId = heroProductIdLabel.text.Trim();
            if (productId.Length > 0)
            {
                HeroProductTable heroProductTable = HeroTable.instance.GetHeroProductTableFromId(productId);
                if (heroProductTable == null)
                {
                    PopupManager.instance.ShowMessageOK("오류", productId + "은 존재하지 않는 product table id 입니다.");
                    heroProductIdLabel.text = string.Empty;
                    return;
                }
                Settings.instance.isForceSummonHeroProductId = true;
                Settings.instance.heroProductIdToSummon = productId;
                PopupManager.instance.ShowMessageOK("소환 영웅 product ID강제 지정", "강제로 소환할 영웅 product ID 설정 : " + productId);
            }
            else
            {
                // Empty input turns off the summon override and clears the stored id.
                Settings.instance.isForceSummonHeroProductId = false;
                Settings.instance.heroProductIdToSummon = string.Empty;
                PopupManager.instance.ShowMessageOK("소환 영웅 product ID강제 지정 취소", "이제 소환할 때 랜덤하게 소환됩니다");
            }
        }
    }

    private void OnClickResetSummonCountButton()
    {
        // The same guard-then-send pattern is used by the other cheat buttons, so a second tap
        // before the response cannot queue a duplicate request.
        if (_isNetworkIdle)
        {
            _isNetworkIdle = false;
            NetworkManager.instance.RequestCheatResetSummonCount(ResponseCheatResetSummonCount);
        }
    }

    /// <summary>
    /// errorType is not inspected here: the flag is restored and the game reloads on success and
    /// failure alike.
    /// </summary>
    private void ResponseCheatResetSummonCount(ServerErrorType errorType, object result)
    {
        NguiController.instance.HideProgressDialog(false);
        _isNetworkIdle = true;

        Main.instance.Reload();
    }

    private void OnClickUpgradeAllButton()
    {
        if (_isNetworkIdle)
        {
            _isNetworkIdle = false;
            NetworkManager.instance.RequestCheatUpgradeAllBg(ResponseCheatUpgradeAllBg);
        }
    }

    private void ResponseCheatUpgradeAllBg(ServerErrorType errorType, object result)
    {
        NguiController.instance.HideProgressDialog(false);
        _isNetworkIdle = true;

        Main.instance.Reload();
    }

    private void OnClickSendGemButton()
    {
        if (_isNetworkIdle)
        {
            _isNetworkIdle = false;
            NetworkManager.instance.RequestCheatSendGem(ResponseCheatSendGem);
        }
    }

    private void ResponseCheatSendGem(ServerErrorType errorType, object result)
    {
        // Unlike the other responses there is no reload. The gems are delivered as inbox mail, so
        // only the inbox data is refreshed before the popup, which is shown whatever errorType
        // holds.
        NguiController.instance.HideProgressDialog(false);
        _isNetworkIdle = true;
        Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(null, true);
        PopupManager.instance.ShowMessageOK("성공", "우편함에 젬을 지급하였습니다");
    }

    /// <summary>
    /// Zero in level or exp means "not entered". Level must be 1..maxLevel and not below the
    /// current level, and exp must be non-negative. At least one must be non-zero, and any exp must
    /// reach the accumulated exp of the target level, which is the current level when level is
    /// blank. Non-numeric or overflowing text makes Convert.ToInt32 throw, and the catch at the end
    /// shows the exception message.
    /// </summary>
    private void OnClickSetLevelExpButton()
    {
        if (!_isNetworkIdle)
        {
            return;
        }

        int level = 0;
        int exp = 0;

        try
        {
            if (levelLabel != null)
            {
                string levelString = levelLabel.text.Trim();
                if (levelString.Length > 0)
                {
                    level = Convert.ToInt32(levelString);
                    if (level > Player.Basic.BasicTable.instance.maxLevel || level < 1)
                    {
                        PopupManager.instance.ShowMessageOK("레벨 오류", "레벨은 1 ~ " + Player.Basic.BasicTable.instance.maxLevel + "이어야 합니다");
                        levelLabel.text = string.Empty;
                        return;
                    }
                    if (level < Main.instance.myPlayerDataManager.playerData.basicData.level)
                    {
                        PopupManager.instance.ShowMessageOK("레벨 오류", "현재 레벨보다 작습니다");
                        return;
                    }
                }
            }
            if (expLabel != null)
            {
                string expString = expLabel.text.Trim();
                if (expString.Length > 0)
                {
                    exp = Convert.ToInt32(expString);
                    if (exp < 0)
                    {
                        PopupManager.instance.ShowMessageOK("경험치 오류", "경험치는 0 보다 커야 합니다");
                        return;
                    }
                }
            }

            // An exp typed as 0 with a blank level also ends here, because 0 cannot be told apart
            // from "not entered".
            if (level == 0 && exp == 0)
            {
                PopupManager.instance.ShowMessageOK("데이터 오류", "레벨과 경험치 중 하나라도 입력해야 합니다");
                return;
            }
            // Example: level blank, current level 10, exp 500, and the level-10 table has
            // accumulateExp 800. Then 500 < 800 and the request is rejected with the "current
            // level" message.
            if (exp > 0)
            {
                int checkLevel = level;
                if (level == 0)
                {
                    checkLevel = Main.instance.myPlayerDataManager.playerData.basicData.level;
                }
                Player.Basic.PlayerExpTable currPlayerExpTable = Player.Basic.BasicTable.instance.GetPlayerExpTableFromLevel(checkLevel);
                if (currPlayerExpTable == null)
                {
                    PopupManager.instance.ShowMessageOK("데이터 오류", level + "에 해당하는 경험치 테이블이 없어서 처리할 수 없습니다");
                    levelLabel.text = string.Empty;
                    return;
                }
                if (exp < currPlayerExpTable.accumulateExp)
                {
                    if (level == 0)
                    {
                        PopupManager.instance.ShowMessageOK("데이터 오류", "입력한 경험치가 현재 레벨의 시작 경험치보다 작습니다.");
                    }
                    else
                    {
                        PopupManager.instance.ShowMessageOK("데이터 오류", "입력한 경험치가 설정한 래밸의 시작 경험치보다 작습니다.");
                    }
                    expLabel.text = string.Empty;
                    return;
                }
            }

            // The flag is cleared only after every check has passed, so each early return above
            // leaves the buttons usable.
            _isNetworkIdle = false;
            NetworkManager.instance.RequestCheatSetUserInfo(level, exp, ResponseCheatLevelExp);
        }
        catch (Exception e)
        {
            PopupManager.instance.ShowMessageOK("오류", "알 수 없는 오류 발생!! 오류 메시지 : " + e.Message);
        }
    }

    private void ResponseCheatLevelExp(ServerErrorType errorType, object objectData)
    {
        NguiController.instance.HideProgressDialog(false);
        _isNetworkIdle = true;

        Main.instance.Reload();
    }

    private void OnClickSetHeroLevelButton()
    {
        // This button sends without checking _isNetworkIdle first.
        _isNetworkIdle = false;

        int level = 0;
        // int.TryParse leaves level at 0 for empty or non-numeric text, and that 0 is sent as is.
        int.TryParse(heroLevelTextInput.text, out level);

        NetworkManager.instance.RequestCheatSetHeroLevel(level, ResponseCheatHeroLevel);
    }

    private void ResponseCheatHeroLevel(ServerErrorType errorType, object objectData)
    {
        NguiController.instance.HideProgressDialog(false);
        _isNetworkIdle = true;

        Main.instance.Reload();
    }
}
