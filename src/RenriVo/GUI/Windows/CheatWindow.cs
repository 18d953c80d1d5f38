/*
 * Debug window whose buttons either change local override settings or send cheat requests through
 * NetworkManager. The local handlers (enemy UID, summon hero product id, air support range,
 * mission difficulty) read a label or input, validate it, write Settings or ConfigDataTable, and
 * report the result in a popup or system message. The network handlers share _isNetworkIdle: a
 * click clears it before sending, and the matching Response method sets it back, hides the
 * progress dialog and usually calls Main.Reload. Init only copies overrides already stored in
 * Settings back into their labels, so a reopened window shows what is currently forced.
 */
using System;
using UnityEngine;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.Manager;

namespace RenriVo.GUI.Windows
{
    public class CheatWindow : BaseWindow
    {
        public GameObject				enemyUidTextInputGo;
        public UILabel					enemyUidLabel;
        public GameObject				enemyUidApplyGo;

        public GameObject				heroProductIdTextInputGo;
        public UILabel					heroProductIdLabel;
        public GameObject				heroProductIdApplyGo;

        public GameObject               levelTextInputGo;
        public UILabel                  levelLabel;
        public GameObject               expTextInputGo;
        public UILabel                  expLabel;
        public GameObject               playerLevelExpApplyGo;



        /// <summary>
        /// These two are read through UIInput.text, while the other values are read from UILabel
        /// text.
        /// </summary>
        public UIInput heroLevelTextInput;
        public UIInput rangeTextInput;

        /// <summary>
        /// Cleared when a cheat request is sent and set again in its response callback. While it is
        /// false, the guarded click handlers return at once, so a second click cannot send a
        /// duplicate request.
        /// </summary>
        private bool _isNetworkIdle = true;

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            // A zero enemyUid and an empty product id both mean no override, so in those cases the
            // labels keep their prefab text.
            if(Settings.instance.enemyUid != 0 && enemyUidLabel != null)
            {
                enemyUidLabel.text = Settings.instance.enemyUid.ToString();
            }

            if(!string.IsNullOrEmpty(Settings.instance.heroProductIdToSummon) && heroProductIdLabel != null)
            {
                heroProductIdLabel.text = Settings.instance.heroProductIdToSummon;
            }
        }

        public override void Close()
        {
            base.Close();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow();
        }

        /// <summary>
        /// Non-blank label text turns on the forced opponent and stores the parsed id. Blank text
        /// turns the override off and resets enemyUid to 0, the value Init treats as unset.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickSetEnemyUidButton()
        {
            if (enemyUidLabel != null)
            {
                string userIdStr = enemyUidLabel.text.Trim();
                if(userIdStr.Length > 0)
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

        /// <summary>
        /// Checks the typed product id against HeroTable before storing it. An unknown id clears
        /// the label and leaves the previous Settings untouched, a known id turns on the forced
        /// summon, and blank text clears both the flag and the stored id.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickSetSummonHeroTableIdButton()
        {
            if (heroProductIdLabel != null)
            {
                string heroProductId = heroProductIdLabel.text.Trim();
                if(heroProductId.Length > 0)
                {
                    var table = Player.Hero.HeroTable.instance.GetHeroProductTableFromId(heroProductId);
                    if (table == null)
                    {
                        PopupManager.instance.ShowMessageOK("오류", heroProductId + "은 존재하지 않는 product table id 입니다.");
                        heroProductIdLabel.text = "";
                    }
                    else
                    {
                        Settings.instance.isForceSummonHeroProductId = true;
                        Settings.instance.heroProductIdToSummon = heroProductId;
                        PopupManager.instance.ShowMessageOK("소환 영웅 product ID강제 지정", "강제로 소환할 영웅 product ID 설정 : " + heroProductId);
                    }
                }
                else
                {
                    Settings.instance.isForceSummonHeroProductId = false;
                    Settings.instance.heroProductIdToSummon = "";
                    PopupManager.instance.ShowMessageOK("소환 영웅 product ID강제 지정 취소", "이제 소환할 때 랜덤하게 소환됩니다");
                }
            }
        }

        /// <summary>
        /// Every network cheat follows the same pattern: return if a request is in flight, mark the
        /// window busy, send, and let the response callback free it again.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickResetSummonCountButton()
        {       
            if(_isNetworkIdle == false)
                return;

            _isNetworkIdle = false;
            NetworkManager.instance.RequestCheatResetSummonCount(ResponseCheatResetSummonCount);
        }

        /// <summary>
        /// errorType and result are not read, so a failed request ends the same way as a successful
        /// one: the progress dialog is hidden, the window is freed for another request, and
        /// Main.Reload is called.
        /// </summary>
        private void ResponseCheatResetSummonCount(ServerErrorType errorType, object result)
        {
            NguiController.instance.HideProgressDialog();
            _isNetworkIdle = true;
            Main.instance.Reload();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickUpgradeAllButton()
        {
            if(_isNetworkIdle == false)
                return;

            _isNetworkIdle = false;
            NetworkManager.instance.RequestCheatUpgradeAllBg(ResponseCheatUpgradeAllBg);            
        }

        private void ResponseCheatUpgradeAllBg(ServerErrorType errorType, object result)
        {
            NguiController.instance.HideProgressDialog();
            _isNetworkIdle = true;
            Main.instance.Reload();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickSendGemButton()
        {
            if(_isNetworkIdle == false)
                return;

            _isNetworkIdle = false;
            NetworkManager.instance.RequestCheatSendGem(ResponseCheatSendGem);
        }

        /// <summary>
        /// Unlike the other responses, this one does not reload Main. It refreshes the inbox data
        /// and shows the success popup without looking at errorType.
        /// </summary>
        private void ResponseCheatSendGem(ServerErrorType errorType, object result)
        {
            NguiController.instance.HideProgressDialog();

            _isNetworkIdle = true;
            Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(null);
            PopupManager.instance.ShowMessageOK("성공", "우편함에 젬을 지급하였습니다");
        }

        /// <summary>
        /// Validates both fields before a single RequestCheatSetUserInfo call, and an empty field
        /// is sent as 0. Level must lie in 1..maxLevel and must not be below the current level
        /// (equal is allowed). Exp must not be negative, and at least one of the two values must be
        /// non-zero. Format and overflow exceptions from Convert.ToInt32 land in the catch below.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickSetLevelExpButton()
        {
            if(_isNetworkIdle == false)
                return;

            int level = 0;
            int exp   = 0;

            try
            {
                if(levelLabel != null)
                {
                    string levelStr = levelLabel.text.Trim();
                    if(levelStr.Length > 0)
                    {
                        level = Convert.ToInt32(levelStr);
                        if(level > Player.Basic.BasicTable.instance.maxLevel || level < 1)
                        {
                            PopupManager.instance.ShowMessageOK("레벨 오류", "레벨은 1 ~ " + Player.Basic.BasicTable.instance.maxLevel + "이어야 합니다");
                            levelLabel.text = "";
                            return;
                        }
                        if(level < Main.instance.myPlayerDataManager.playerData.basicData.level)
                        {
                            PopupManager.instance.ShowMessageOK("레벨 오류", "현재 레벨보다 작습니다");
                            return;
                        }
                    }                  
                }

                if(expLabel != null)
                {
                    string expStr = expLabel.text.Trim();
                    if(expStr.Length > 0)
                    {
                        exp = Convert.ToInt32(expStr);
                        if(exp < 0)
                        {
                            PopupManager.instance.ShowMessageOK("경험치 오류", "경험치는 0 보다 커야 합니다");
                            return;
                        }
                    }                    
                }         

                if(level == 0 && exp == 0)
                {
                    PopupManager.instance.ShowMessageOK("데이터 오류", "레벨과 경험치 중 하나라도 입력해야 합니다");
                    return;
                }

                // A positive exp must reach the starting cumulative exp of the target level: the
                // entered level, or the current level if the level field was empty. Example: level
                // field empty, current level 10, and say its accumulateExp is 450. Exp 500 passes
                // and sends (0, 500), while exp 300 is rejected and the exp label is cleared.
                if(exp > 0)
                {
                    int checkLevel = level;
                    if(level == 0)
                    {
                        checkLevel = Main.instance.myPlayerDataManager.playerData.basicData.level;
                    }

                    var expTable = Player.Basic.BasicTable.instance.GetPlayerExpTableFromLevel(checkLevel);
                    if(expTable == null)
                    {
                        PopupManager.instance.ShowMessageOK("데이터 오류", level + "에 해당하는 경험치 테이블이 없어서 처리할 수 없습니다");
                        levelLabel.text = "";
                        return;
                    }

                    if(exp < expTable.accumulateExp)
                    {
                        if(level == 0)
                        {
                            PopupManager.instance.ShowMessageOK("데이터 오류", "입력한 경험치가 현재 레벨의 시작 경험치보다 작습니다.");
                        }
                        else
                        {
                            PopupManager.instance.ShowMessageOK("데이터 오류", "입력한 경험치가 설정한 래밸의 시작 경험치보다 작습니다.");
                        }
                        expLabel.text = "";
                        return;
                    }
                }

                // The busy flag is cleared only after every check has passed, so a rejected entry
                // leaves the window free for another try.
                _isNetworkIdle = false;
                NetworkManager.instance.RequestCheatSetUserInfo(level, exp, ResponseCheatLevelExp);
            }
            catch(Exception e)
            {
                // Any exception thrown by parsing or by the table lookups is shown with its
                // message instead of propagating. If the throw happens before the request line,
                // _isNetworkIdle is still true.
                PopupManager.instance.ShowMessageOK("오류", "알 수 없는 오류 발생!! 오류 메시지 : " + e.Message);
            }

        }

        void ResponseCheatLevelExp(ServerErrorType errorType, object objectData)
        {
            NguiController.instance.HideProgressDialog();
            _isNetworkIdle = true;
            Main.instance.Reload();
        }

        /// <summary>
        /// int.TryParse leaves level at 0 when the input text is not a valid integer, and that 0 is
        /// what gets sent.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickSetHeroLevelButton()
        {
            _isNetworkIdle = false;

            int level = 0;
            int.TryParse(heroLevelTextInput.text, out level);
            NetworkManager.instance.RequestCheatSetHeroLevel(level, ResponseCheatHeroLevel);
        }

        void ResponseCheatHeroLevel(ServerErrorType errorType, object objectData)
        {
            NguiController.instance.HideProgressDialog();
            _isNetworkIdle = true;
            Main.instance.Reload();
        }

        /// <summary>
        /// Changes the air unit support range directly in ConfigDataTable, with no server call.
        /// Text that fails to parse sets the range to 0.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickSetAirSupportRange()
        {
            int range = 0;
            int.TryParse(rangeTextInput.text, out range);
            ConfigDataTable.instance.airTroopObjectCounterAttackRange = range;
            PopupManager.instance.ShowMessageOK("성공", "공중 유닛 아군 지원 범위를 " + range + "로 변경!");
        }

        /// <summary>
        /// Each click flips the setting, so a second press restores normal difficulty. The system
        /// message states which mode is now active.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickIgnoreMissionDifficulty()
        {
            Settings.instance.ignoreMissionDifficulty = !Settings.instance.ignoreMissionDifficulty;
            if(Settings.instance.ignoreMissionDifficulty)
            {
                NguiController.instance.SystemMessage("지금부터 모든 미션 난이도가 쉬움 난이도로 적용됩니다", 5);
            }
            else
            {
                NguiController.instance.SystemMessage("미션 난이도가 정상적으로 적용됩니다", 5);
            }
        }
    }
}
