/*
 * Runs one boss-defense mission. The player's base and a mission map are loaded, timed enemy waves
 * and per-row line troops are spawned from mission tables, the player deploys troops and heroes,
 * and a result payload is sent to the server at the end. ActivateInterval rebuilds both PlayerData
 * objects, pre-creates every wave and line troop, builds the scene and plays an intro before input
 * is enabled; after that the UpdatePreBattleMode override feeds plundered aether, wave timing, the
 * boss face and heartbeats. Destroying BgBuildersHut line objects releases their line troops and
 * shrinks _deployablePosList, and destroying the mission townhall starts the boss entrance in
 * EnterHadesMode. Every ending goes through EndBattle, which fires once until ContinueMission
 * clears its flag; EndBattleCoroutine then pauses, opens the result window and calls
 * RequestAttackResult. Dead troops and heroes are tracked in dictionaries that the revive and
 * continue paths drain and the server payload reports.
 */
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.GUI.WhiteInOut;
using RenriVo.Manager;
using LocalizationSystem;
using Player;
using Player.Bg;
using Player.Boosting;
using Player.Common.Interface;
using Player.Component.Utilities;
using Player.Guild;
using Player.Hero;
using Player.Hero.FSM;
using Player.Mission;
using Player.Product;
using Player.Troop;
using Player.Troop.FSM;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RenriVo.Controller.MainController
{
    /// <summary>
    /// Specializes BattleController so the player always attacks from myPlayerData and the defender
    /// is myPlayerData.enemyPlayerData, which ActivateInterval builds and links; most base hooks
    /// are overridden so deployment depends only on the defender's tile map.
    /// </summary>
    public class HadesMissionController : BattleController
    {
        /// <summary>
        /// Seconds between consecutive troops of one scheduled wave in DeployHadesTroopInterval; a
        /// wave of 5 troops takes about 0.4 s after the first spawn, plus frame time.
        /// </summary>
        public const float DEPLOY_INTERVAL = 0.1f;

        public string hadesMissionId { get; private set; }

        /// <summary>
        /// Reset to 0 by Init and not otherwise written in this class.
        /// </summary>
        public int continueCount { get; set; }

        /// <summary>
        /// Reads the countdown from the HUD; before InitUI assigns _hadesMissionHud, or after
        /// OnDestroy clears it, this reports 0.
        /// </summary>
        public long currentRemainingTime
        {
            get
            {
                if (_hadesMissionHud != null)
                {
                    return _hadesMissionHud.currentRemainingTime;
                }

                return 0;
            }
        }

        /// <summary>
        /// Aether that plunder would have added beyond _aetherCapacity, accumulated by
        /// UpdateResource and sent to the server under resourceOverflowAether.
        /// </summary>
        public int resourceOverflowAether { get; set; }

        /// <summary>
        /// Map thirds set in Init; RandomizeDeployPosition uses half of HORIZONTAL_DISTANCE as the
        /// jitter range around a sector's x.
        /// </summary>
        int VERTICAL_DISTANCE;
        int HORIZONTAL_DISTANCE;

        /// <summary>
        /// Playable bounds one tile inside the map edge; z runs negative downward, so BOTTOM is the
        /// most negative row and TOP is -1. Init assigns the same values again.
        /// </summary>
        int LEFT = 1, RIGHT = BgData.MAP_WIDTH - 2, BOTTOM = -1 * (BgData.MAP_HEIGHT - 2), TOP = -1;

        /// <summary>
        /// Spot where the boss reappears in EnterHadesMode; doubled and with z negated it gives the
        /// path-finder tile (44, 20), the potential-field target after the mission townhall falls.
        /// </summary>
        Vector3 HADES_TOWNHALL_POS = new Vector3(22f, 0f, -10f);

        /// <summary>
        /// Server timestamp taken in EnterAttackMode and sent as startTime; Init sets it to 0.
        /// </summary>
        long _battleStartTime
        {
            get;
            set;
        }

        /// <summary>
        /// Recorded in EndBattle from the server clock.
        /// </summary>
        long _battleEndTime
        {
            get;
            set;
        }

        /// <summary>
        /// Sum of HUD play time over every EndBattle, so a continued mission adds each segment;
        /// shown in the result window as totalPlayTime.
        /// </summary>
        long _totalPlayTime
        {
            get;
            set;
        }

        public bool isPause
        {
            get
            {
                return _isPause;
            }
        }

        public bool isEndImmediately
        {
            get;
            set;
        }

        /// <summary>
        /// Set when the MISSIONTOWNHALL object is destroyed; once true, UpdatePreBattleMode stops
        /// scheduling waves, UpdateHadesFace switches to boss HP faces and ChangeAniStateBattleEnd
        /// also transitions the boss.
        /// </summary>
        public bool isDestroyHadesTownhall
        {
            get
            {
                return _isDestroyHadesTownhall;
            }
            set
            {
                _isDestroyHadesTownhall = value;
            }
        }

        /// <summary>
        /// While either of these flags is true, AddReviveTroopObjectCount records revivals in the
        /// gem dictionary instead of the normal revive dictionary; Init clears both.
        /// </summary>
        public bool isUseNectarToGem
        {
            get;
            set;
        }

        public bool isUseAetherToGem
        {
            get;
            set;
        }

        /// <summary>
        /// Counts dead nectar-group troops still awaiting revival by summing the per-type lists; it
        /// drops to 0 after ReviveTroopObject(false) clears them.
        /// </summary>
        public int deadNectarTroopCount
        {
            get
            {
                int deadNectarTroopCount = 0;

                foreach (KeyValuePair<TroopType, List<TroopObject>> kvp in _deadNectarTroopObjects)
                {
                    if (kvp.Value != null && kvp.Value.Count > 0)
                    {
                        deadNectarTroopCount += kvp.Value.Count;
                    }
                }

                return deadNectarTroopCount;
            }
        }

        /// <summary>
        /// Aether-group counterpart of deadNectarTroopCount, summed the same way over
        /// _deadAetherTroopObjects.
        /// </summary>
        public int deadAetherTroopCount
        {
            get
            {
                int deadAetherTroopCount = 0;
                foreach (KeyValuePair<TroopType, List<TroopObject>> kvp in _deadAetherTroopObjects)
                {
                    if (kvp.Value != null && kvp.Value.Count > 0)
                    {
                        deadAetherTroopCount += kvp.Value.Count;
                    }
                }

                return deadAetherTroopCount;
            }
        }

        /// <summary>
        /// Top entry of the descending _deployablePosList. After ActivateInterval the list holds a
        /// duplicated head and a 0 sentinel, e.g. rows [30, 20, 10] become [30, 30, 20, 10, 0] and
        /// this returns 30.
        /// </summary>
        public int currentDeployablePos
        {
            get
            {
                return _deployablePosList[0];
            }
        }

        // REDMINE 19903 : [기능]적 웨이브 편성시 100% 예외처리근거 : 데빌던전 오프라인 플레이 데이터 기획 정의 요청
        protected override bool IsDeployAllowed()
        {
            // Deployment is not limited by battle phase here; only the tile checks below restrict
            // where troops land.
            return true;
        }

        /// <summary>
        /// Both position checks defer to the defender's tile map, so placement follows its
        /// deployable tiles, which OnDestroyEnemyBgObject widens through RefreshDeployable.
        /// </summary>
        protected override bool IsDeployAllowedAtPos(Vector3 worldPos)
        {
            return GetDefender().bgData.CanDeploy(worldPos);
        }

        protected override bool IsDeployAllowedAtTile(IntVector2 tilePos)
        {
            return GetDefender().bgData.CanDeploy(tilePos);
        }

        /// <summary>
        /// Values set by SetDeployTroopType or OnDeployButtonClick.
        /// </summary>
        protected override TroopType GetDeployTroopType()
        {
            return _toBeDeployTroopType;
        }

        protected override ProductType GetDeployProductType()
        {
            return _toBeDeployProductType;
        }

        /// <summary>
        /// The defender is whatever PlayerData ActivateInterval linked as
        /// myPlayerData.enemyPlayerData; Deactivate clears that link on the shared player data.
        /// </summary>
        public override PlayerData GetDefender()
        {
            return myPlayerData.enemyPlayerData;
        }

        protected override PlayerData GetAttacker()
        {
            return myPlayerData;
        }

        /// <summary>
        /// Adjusts a tapped position. If its tile is not deployable and the troop is not a trojan
        /// horse, the tile's fixed offset is added, but the shifted point is kept only while
        /// dragging and only if it is deployable; otherwise the raw position stays. Without a
        /// defender it returns Vector3.zero.
        /// </summary>
        protected override Vector3 GetDeployablePosFromPos(TroopType deployTroopType, Vector3 pos)
        {
            Vector3 deployPos = pos;

            PlayerData enemyPlayerData = GetDefender();
            if (enemyPlayerData == null)
            {
                return Vector3.zero;
            }

            IntVector2 tilePos = enemyPlayerData.bgData.ConvertPosToTilePos(pos);
            if (IsDeployAllowedAtTile(tilePos) == false)
            {
                if (deployTroopType != TroopType.TROJANHORSE)
                {
                    Vector3 triedPos = pos + enemyPlayerData.bgData.GetFixedPosition(tilePos);

                    if (_fingerInput.isDragging)
                    {
                        if (IsDeployAllowedAtPos(triedPos))
                        {
                            deployPos = triedPos;
                        }
                    }
                }
            }

            // 깃발 위에 배치되는 문제
            if (enemyPlayerData.bgData.GetTile(tilePos.x, tilePos.y) is BgObstacle)
            {
                // The point moves one world unit straight away from the obstacle's center, e.g. a
                // point at (5, 0, -3) next to a center at (4, 0, -3) ends at (6, 0, -3).
                deployPos += (deployPos - (enemyPlayerData.bgData.GetTile(tilePos.x, tilePos.y).compBgTileObject.centerPoint)).normalized;
            }

            return deployPos;
        }

        /// <summary>
        /// Positions are used unchanged; no walkable-tile snapping happens in this mode.
        /// </summary>
        protected override Vector3 GetWalkablePos(Vector3 pos)
        {
            return pos;
        }

        /// <summary>
        /// True once every troop object is deployed and the deployed hero count equals the number
        /// of heroes brought into battle.
        /// </summary>
        protected override bool IsAllDeployed()
        {
            return myPlayerData.troopData.isAllTroopObjectsDeployed && myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count;
        }

        public bool isHeroDeployed
        {
            get;
            private set;
        }

        public Player.Hero.BossHeroObject hadesHeroObject
        {
            get
            {
                return _hadesHeroObject;
            }
        }

        /// <summary>
        /// Boss HP percentage, or 0 before CreateBoss and after DestroyBoss; it feeds hadesScore
        /// and the hadesHeroHpRate payload field.
        /// </summary>
        public int hadesHpRate
        {
            get
            {
                if (_hadesHeroObject != null)
                {
                    return _hadesHeroObject.HpRate;
                }

                return 0;
            }
        }

        /// <summary>
        /// _hadesMissionTables holds the timed wave rows for the mission id;
        /// _hadesMissionLineDeployTables holds one line-troop table per deployable row, indexed in
        /// the same descending order as _orgDeployablePosList.
        /// </summary>
        List<HadesMissionTable> _hadesMissionTables;
        List<HadesMissionLineDeployTable> _hadesMissionLineDeployTables;
        /// <summary>
        /// _elapsedTime counts seconds since the wave cycle last restarted and
        /// _hadesMissionTableIndex names the next wave row; both reset when the cycle wraps.
        /// </summary>
        float _elapsedTime;
        Vector3 _hadesHeroObjectPos;
        Vector3 _myTownHallPos;
        int _hadesMissionTableIndex;
        bool _isPause;
        bool _isDestroyHadesTownhall;

        /// <summary>
        /// Storage capacities and starting amounts copied from the player's base in
        /// ActivateInterval; _aetherCapacity caps plundered aether, and initialNectar and
        /// initialAether are the baseline for spent amounts.
        /// </summary>
        int _nectarCapacity;
        int _goldCapacity;
        int _aetherCapacity;
        int _smallestAether;
        /// <summary>
        /// _smallestGem comes from heroData.GetSmallestResourceHeroValue and is compared with the
        /// player's gem count in CheckGameOverResourceAndDeadTroopHero.
        /// </summary>
        int _smallestNectar;
        int _smallestGem;
        int initialNectar;
        int initialAether;
        /// <summary>
        /// Recomputed in RequestAttackResult from hero and troop revivals and then reported by
        /// ResponseAttackResult.
        /// </summary>
        int _totalGemUsedForRevival;

        /// <summary>
        /// _deployablePosList is the live descending row list whose entries limit skills and shrink
        /// as line objects fall; _orgDeployablePosList is a descending snapshot without the 0
        /// sentinel or the duplicated head, used to map a row to its table index.
        /// </summary>
        List<int> _deployablePosList;
        List<int> _orgDeployablePosList;
        /// <summary>
        /// Pre-created line troops per type wait here until DeployLineTroopObjectInterval takes
        /// them from the front and moves them to _deployLineTroopObjectList, so
        /// DestroyHadesLineTroop can destroy both groups.
        /// </summary>
        Dictionary<TroopType, List<TroopObject>> _troopObjectsInLineBgObject = new Dictionary<TroopType, List<TroopObject>>();
        List<TroopObject> _deployLineTroopObjectList = new List<TroopObject>();
        PlayerData _enemyPlayerData;

        Player.Hero.BossHeroObject _hadesHeroObject;

        /// <summary>
        /// Dead-troop bookkeeping: the Count maps are added back to troopCounts on revive, the
        /// Objects maps hold the instances to reset and return to the pool, and _deadAllTroopDic,
        /// _reviveAllTroopDic and _reviveTroopByGemDic are only reported to the server.
        /// </summary>
        Dictionary<TroopType, int> _deadNectarTroopCount = new Dictionary<TroopType, int>();
        Dictionary<TroopType, int> _deadAetherTroopCount = new Dictionary<TroopType, int>();
        Dictionary<TroopType, List<TroopObject>> _deadNectarTroopObjects = new Dictionary<TroopType, List<TroopObject>>();
        Dictionary<TroopType, List<TroopObject>> _deadAetherTroopObjects = new Dictionary<TroopType, List<TroopObject>>();
        Dictionary<TroopType, int> _deadAllTroopDic = new Dictionary<TroopType, int>();
        Dictionary<TroopType, int> _reviveAllTroopDic = new Dictionary<TroopType, int>();
        Dictionary<TroopType, int> _reviveTroopByGemDic = new Dictionary<TroopType, int>();
        /// <summary>
        /// Hero tallies keyed by hero id: deaths, paid revivals, continue revivals, deploy count
        /// and first use; ReviveAllHero clears the death, revival and deploy tallies.
        /// </summary>
        Dictionary<string, int> _deadAllHeroDic = new Dictionary<string, int>();
        Dictionary<string, int> _reviveAllHeroDic = new Dictionary<string, int>();
        Dictionary<string, int> _continueAllHeroDic = new Dictionary<string, int>();
        Dictionary<string, int> _deployedHeroDic = new Dictionary<string, int>();
        Dictionary<string, int> _usedHeroDic = new Dictionary<string, int>();

        /// <summary>
        /// Last seen plunder totals, so UpdateResource adds only the change since its previous
        /// call.
        /// </summary>
        protected int _prevPlunderedGold;
        protected int _prevPlunderedNectar;
        protected int _prevPlunderedAether;
        /// <summary>
        /// _selectedButtonTroopType mirrors the selected button; _toBeDeployTroopType and
        /// _toBeDeployProductType are what GetDeployTroopType and GetDeployProductType return.
        /// </summary>
        private TroopType _selectedButtonTroopType = TroopType.NONE;
        private TroopType _toBeDeployTroopType = TroopType.NONE;

        /// <summary>
        /// Resource path of the selection-ring prefab, instantiated in InitUI or on demand in
        /// SetHeroSelectEffect.
        /// </summary>
        [GameObjectWeakRef]
        public string heroSelectionPrefabRes;
        private GameObject _heroSelectionEffect = null;

        private ProductType _toBeDeployProductType;

        /// <summary>
        /// Increment-or-insert counter: the first death of a hero id stores 1 and later ones add 1.
        /// The two methods below keep their own dictionaries the same way.
        /// </summary>
        public void AddDeadHeroObject(string heroId)
        {
            if (_deadAllHeroDic.ContainsKey(heroId))
            {
                _deadAllHeroDic[heroId]++;
            }
            else
            {
                _deadAllHeroDic.Add(heroId, 1);
            }
        }

        public void AddReviveHeroObject(string heroId)
        {
            if (_reviveAllHeroDic.ContainsKey(heroId))
            {
                _reviveAllHeroDic[heroId]++;
            }
            else
            {
                _reviveAllHeroDic.Add(heroId, 1);
            }
        }

        public void AddContinueHeroObject(string heroId)
        {
            if (_continueAllHeroDic.ContainsKey(heroId))
            {
                _continueAllHeroDic[heroId]++;
            }
            else
            {
                _continueAllHeroDic.Add(heroId, 1);
            }
        }

        /// <summary>
        /// Paid single-hero revival; the recorded count is what RequestAttackResult later
        /// multiplies by CalculateGemByTime of the hero's cool time.
        /// </summary>
        public void ReviveHero(AttackDeployButton deployButton)
        {
            AddReviveHeroObject(deployButton.currentHeroObject.id);
            _hadesMissionHud.ReviveHero(deployButton);
            myPlayerData.heroData.ReviveHero(deployButton.currentHeroObject);
        }

        /// <summary>
        /// Continue path: revives every deployed hero that is dead, logging each in the continue
        /// tally rather than the paid one, then clears the death, revival and deploy tallies so the
        /// next payload reports only the new segment. Heroes never deployed are untouched.
        /// </summary>
        public void ReviveAllHero()
        {
            for (int i = 0; i < heroObjectsInHeroTemple.Count; ++i)
            {
                if (heroObjectsInHeroTemple[i].isDeployed == true && heroObjectsInHeroTemple[i].isAlive == false)
                {
                    AddContinueHeroObject(heroObjectsInHeroTemple[i].id);

                    // A hero without a HUD button is still revived in hero data; only the button
                    // refresh is skipped.
                    AttackDeployButton attackDeployButton = _hadesMissionHud.GetAttackDeployButton(heroObjectsInHeroTemple[i].id);
                    if (attackDeployButton != null)
                    {
                        _hadesMissionHud.ReviveHero(attackDeployButton);
                    }

                    myPlayerData.heroData.ReviveHero(heroObjectsInHeroTemple[i]);
                }
            }

            _deadAllHeroDic.Clear();
            _reviveAllHeroDic.Clear();
            _deployedHeroDic.Clear();
        }

        public HadesMissionResultServerParam attackResult
        {
            get;
            private set;
        }

        /// <summary>
        /// Result returned by the server for the mission end request; ResponseAttackResult compares
        /// its final resource amounts with initialNectar and initialAether to get spent amounts.
        /// </summary>
        public class HadesMissionResultServerParam
        {
            public Dictionary<string, int> deployedHeroExpList
            {
                get;
                set;
            }

            public List<AttackController.AttackReward> rewards
            {
                get;
                set;
            }

            public int finalGold
            {
                get;
                set;
            }

            public int finalNectar
            {
                get;
                set;
            }

            public int finalAether
            {
                get;
                set;
            }
        }

        public delegate void AttackResultDelegate(int errorCode, HadesMissionResultServerParam param);

        /// <summary>
        /// Battle resource totals are kept in SecureInt wrappers and exposed as plain ints by the
        /// properties below; SpendNectar, SpendAether and UpdateResource change them.
        /// </summary>
        SecureInt _nectar = new SecureInt(false);
        SecureInt _gold = new SecureInt(false);
        SecureInt _aether = new SecureInt(false);

        public int totalNectar
        {
            get
            {
                return _nectar.value;
            }
            set
            {
                this._nectar.value = value;
            }
        }

        public int totalGold
        {
            get
            {
                return _gold.value;
            }
            set
            {
                this._gold.value = value;
            }
        }

        public int totalAether
        {
            get
            {
                return _aether.value;
            }
            set
            {
                this._aether.value = value;
            }
        }

        /// <summary>
        /// 준비 단계에서 퇴각한 경우
        /// </summary>
        public void Retreat()
        {
            // Counts as a loss and goes to EndBattle; isEndImmediately is left as it is, so the
            // usual 1.5 s wait before results still runs unless it was set.
            _winBattle = false;
            EndBattle(null);
        }

        /// <summary>
        /// Defaults to 1 and is replaced by the player's guild hall level when one exists; it
        /// labels the donation button and is sent with guild troop data.
        /// </summary>
        private int _guildhallLevel = 1;

        /// <summary>
        /// Runs once per battle segment: _endBattleInvoked blocks repeat calls from the several end
        /// triggers (townhall loss, timeout, boss death, lack of resources, retreat, confirm popup)
        /// until ContinueMission resets it. It closes an open popup, stops the clock, adds this
        /// segment's play time, shows the game-over UI and hands off to EndBattleCoroutine.
        /// </summary>
        private void EndBattle(System.Object args)
        {
            if (_endBattleInvoked == false)
            {
                // REDMINE 16488 : [기능][크래시][공성전] 소탕권 사용화면에서 정보보기 클릭.
                // 전투 종료시에 정보보기 팝업을 닫아준다.
                if (PopupManager.instance.IsPopupActive() == true)
                {
                    PopupManager.instance.Dequeue();
                }

                _endBattleInvoked = true;
                Main.instance.backButtonAction = null;
                _hadesMissionHud.StopBattleTime();
                // The end timestamp comes from the server clock rather than the device clock.
                _battleEndTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                _totalPlayTime += _hadesMissionHud.GetTotalPlayTime();

                _hadesMissionHud.GameoverUI();
                StartCoroutine(EndBattleCoroutine());
            }
        }

        /// <summary>
        /// Marks time-over, which the result window receives as isTimeOver, and ends the battle as
        /// a loss.
        /// </summary>
        public void TimeOver(System.Object args)
        {
            _isTimeOver = true;
            _winBattle = false;
            EndBattle(null);
        }

        // REDMINE 17250 : [기능][버그]피해 정보 팝업의 합산이 전체 공격력과 맞지 않음.
        int _myDeadTroopCount = 0;
        /// <summary>
        /// Enemy kills (wave and line troops) and the player's own non-external troop losses; both
        /// feed the score formulas in ActivateResultWindow and the payload.
        /// </summary>
        int _enemyDeadTroopCount = 0;

        /// <summary>
        /// Ordered shutdown: show progress, freeze animations, pause simulation and input, restore
        /// normal time speed, wait 1.5 s unless ending immediately, and on a loss destruct every
        /// live deployed troop and hero. Summoned troops are removed before the result UI is built,
        /// and the server request goes out one frame later.
        /// </summary>
        private IEnumerator EndBattleCoroutine()
        {
            NguiController.instance.ShowProgressDialog();

            ChangeAniStateBattleEnd(true);
            yield return StartCoroutine(Pause(true));

            TimerManager.instance.speed = 1.0f;

            // 아직 전투가 진행중이면 전부 퇴장.
            if (isEndImmediately == false)
            {
                yield return new WaitForSeconds(1.5f);
            }

            // 졌으면 다 퇴장
            if (_winBattle == false)
            {
                // Only live, deployed units are destructed; dead or undeployed ones are left for
                // revive bookkeeping.
                foreach (TroopObject troopObject in myPlayerData.troopData.deployedTroopObjects)
                {
                    if ((troopObject.isDeploy == true) && (troopObject.isAlive == true))
                    {
                        troopObject.compTroopObject.Destruct();
                    }
                }

                for (int i = 0; i < heroObjectsInHeroTemple.Count; ++i)
                {
                    if ((heroObjectsInHeroTemple[i].isDeployed == true) && (heroObjectsInHeroTemple[i].isAlive == true))
                    {
                        heroObjectsInHeroTemple[i].compHeroObject.Destruct();
                    }
                }
            }
            yield return null;

            myPlayerData.troopData.RemoveAllSummonedTroops();

            CreateBattleResultUI(_winBattle);

            yield return null;

            RequestAttackResult(ResponseAttackResult);
        }

        /// <summary>
        /// Clears popups and the top window before switching state; the win or lose interval then
        /// plays music and opens the result window.
        /// </summary>
        private void CreateBattleResultUI(bool isWon)
        {
            PopupManager.instance.Clear();
            WindowManager.instance.PopWindow(null);
            if (isWon == true)
            {
                state = StateType.WIN;
                uiMode = UIModeType.WIN_ENTERING;
                StartCoroutine(WinInterval());
            }
            else
            {
                state = StateType.LOSE;
                uiMode = UIModeType.LOSE_ENTERING;
                StartCoroutine(LoseInterval());
            }
        }

        /// <summary>
        /// Stores the server result and reports spent currency and gem use to analytics; a null
        /// result leaves attackResult unchanged.
        /// </summary>
        private void ResponseAttackResult(HadesMissionResultServerParam param)
        {
            if (param != null)
            {
                attackResult = param;

                if (attackResult != null)
                {
                    bool isWonTheBattle = (state == StateType.WIN) ? true : false;

                    // 소비한 네타, 에타 양 산출. 현재 보유한 자원에서 전투 종료전 보유한 자원양 빼기.
                    int spentNectar = initialNectar - param.finalNectar;
                    // Example: starting with 5000 nectar and a reported final 3200 gives 1800
                    // spent; if the final amount exceeds the start, the value is floored to 0.
                    if (spentNectar < 0)
                    {
                        spentNectar = 0;   // 분명 있어선 안되는 케이스.
                    }

                    int spentAether = initialAether - param.finalAether;
                    if (spentAether < 0)
                    {
                        spentAether = 0;   // 분명 있어선 안되는 케이스.
                    }

                    FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.HADES_MISSION_REVIVAL, _totalGemUsedForRevival);
                    FiveRocksManager.instance.TrackHadesMissionEnd(hadesMissionId, isWonTheBattle, spentNectar, spentAether, _totalGemUsedForRevival);
                }
            }
        }

        /// <summary>
        /// Builds a confirm/cancel popup whose text depends on whether the battle is already won;
        /// confirming ends immediately, cancelling only closes the popup.
        /// </summary>
        private void CallBack_EndBattle()
        {
            TwoButtonPopup.InitArguments popupArguments = new TwoButtonPopup.InitArguments();

            if (_winBattle == true)
            {
                popupArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Title);
                popupArguments.descText = LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Desc);
            }
            else
            {
                popupArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.RetreatPopup_Title);
                popupArguments.descText = LocalizationTable.instance.GetString(LocalizationType.RetreatPopup_Desc);
            }

            popupArguments.resourceType = BasePopup.ResourceType.NONE;

            popupArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
            popupArguments.firstButtonClickHandler = ConfirmEndBattleInPopup;
            popupArguments.firstButtonArg = null;

            popupArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            popupArguments.secondButtonClickHandler = CancelEndBattleInPopup;
            popupArguments.secondButtonArg = null;

            popupArguments.dontApplyTargetFrame = true;

            PopupManager.instance.Enqueue<TwoButtonPopup>(popupArguments, BasePopup.PopupType.NORMAL);
        }

        private void ConfirmEndBattleInPopup(System.Object arg)
        {
            PopupManager.instance.Dequeue();

            isEndImmediately = true;
            EndBattle(null);   // isEndImmediately 가 true면 바로 종료된다.
        }

        private void CancelEndBattleInPopup(System.Object arg)
        {
            PopupManager.instance.Dequeue();
        }

        const float HEARTBEAT_TIME = 60f;
        /// <summary>
        /// Builds the end-of-mission payload: start time, enemy hero deaths, plunder per storage,
        /// deployed troops by product id, deployed and used heroes, guild troops, townhall flags,
        /// death and revival tallies, score inputs and overflow aether, then sends it with the
        /// callback. It also recomputes _totalGemUsedForRevival as a side effect.
        /// </summary>
        void RequestAttackResult(System.Action<HadesMissionResultServerParam> callbackFunction)
        {
            // Reads the player data registered on Main; ActivateInterval made it the same object
            // as this.myPlayerData.
            PlayerData myPlayerData = Main.instance.myPlayerDataManager.playerData;
            PlayerData enemyPlayerData = myPlayerData.enemyPlayerData;

            Dictionary<string, System.Object> dic = new Dictionary<string, System.Object>()
                                                        {
                                                            { "uid", myPlayerData.userId },
                                                            { "startTime", _battleStartTime },
                                                            { "killedHero", enemyPlayerData.heroData.deadHeroObjectCount },
                                                        };

            if (_winBattle == true)
            {
                // usedHero, the distinct hero ids ever deployed, is sent only on a win.
                dic.Add("usedHero", _usedHeroDic.Keys.ToList());
            }

            Dictionary<string, object> resourceDic = new Dictionary<string, object>();
            // Storages with zero plunder are left out; gold, nectar and aether storages share one
            // dictionary keyed by storage id.
            foreach (BgGoldStorage storage in enemyPlayerData.bgData.cachedBgGoldStorages)
            {
                int plunderedGold = storage.currentPlunderedGold;
                if (plunderedGold != 0)
                {
                    resourceDic.Add(storage.id, plunderedGold);
                }
            }

            foreach (BgNectarStorage storage in enemyPlayerData.bgData.cachedBgNectarStorages)
            {
                int plunderedNectar = storage.currentPlunderedNectar;
                if (plunderedNectar != 0)
                {
                    resourceDic.Add(storage.id, plunderedNectar);
                }
            }

            foreach (BgAetherStorage storage in enemyPlayerData.bgData.cachedBgAetherStorages)
            {
                int plunderedAether = storage.currentPlunderedAether;
                if (plunderedAether != 0)
                {
                    resourceDic.Add(storage.id, plunderedAether);
                }
            }

            dic.Add("resource", resourceDic);

            Dictionary<string, object> deployedTroopDic = new Dictionary<string, object>();
            TroopData troopData = myPlayerData.troopData;
            // Counts deployed troops per product table id, skipping external troops, the DONATION
            // type, donation troops and troops without a table; three troops sharing one table id
            // give that id the value 3.
            foreach (TroopObject troopObject in troopData.deployedTroopObjects)
            {
                // 외부용병은 제외.
                if (troopObject.isExternal == true)
                    continue;

                if (troopObject.troopType == TroopType.DONATION)
                    continue;

                if (troopObject.isDonationTroop == true)
                    continue;

                if (troopObject.troopProductTable == null)
                    continue;

                if (deployedTroopDic.ContainsKey(troopObject.troopProductTable.id.ToString()) == true)
                {
                    int count = deployedTroopDic.GetInt(troopObject.troopProductTable.id.ToString());
                    count++;
                    deployedTroopDic[troopObject.troopProductTable.id.ToString()] = count;
                }
                else
                {
                    deployedTroopDic.Add(troopObject.troopProductTable.id.ToString(), 1);
                }
            }

            dic.Add("deployedTroop", deployedTroopDic);
            dic.Add("deployedHero", _deployedHeroDic);

            if (isDeployedDonationTroops == true)
            {
                // REDMINE 18124 : [기능] 공성전에서 길드용병 정보 추가 요청
                // {"deployedDonationTroops": {"troopTypeName#1":{"levelN#1":count , "levelN#2":count }}, "guildhallLevel":2 }
                var deployedGuildTroopDic = new Dictionary<string, object>();
                // Guild troops are nested by type name and then level; two level-3 troops and one
                // level-4 troop of one type become {type: {"3": 2, "4": 1}}.
                var donationTroopObjectInGuildHall = deployedTroopObjectsInDonation;
                foreach (TroopObject troopObject in donationTroopObjectInGuildHall)
                {
                    string troopTypeName = troopObject.troopTypeName;
                    string level = troopObject.troopProductTable.level.ToString();
                    if (deployedGuildTroopDic.ContainsKey(troopTypeName))
                    {
                        var levelNumDic = deployedGuildTroopDic.GetObject(troopTypeName) as Dictionary<string, int>;
                        if (levelNumDic.ContainsKey(level))
                        {
                            int count = levelNumDic.GetInt(level);
                            count++;
                            levelNumDic[level] = count;
                        }
                        else
                        {
                            levelNumDic.Add(level, 1);
                        }
                    }
                    else
                    {
                        var levelNumDic = new Dictionary<string, int>();
                        levelNumDic.Add(level, 1);
                        deployedGuildTroopDic.Add(troopTypeName, levelNumDic);
                    }
                }

                dic.Add("deployedGuildTroop", deployedGuildTroopDic);
                dic.Add("guildhallLevel", _guildhallLevel);
            }

            dic.Add("isMyDestroyTH", _isDestroyMyTownhall);
            dic.Add("isEnemyDestroyTH", _isDestroyHadesTownhall);
            dic.Add("deadTroop", _deadAllTroopDic);
            dic.Add("reviveTroop", _reviveAllTroopDic);
            dic.Add("deadHero", _deadAllHeroDic);
            dic.Add("reviveHero", _reviveAllHeroDic);

            // 서버 전송용 총 소비한 유료재화 계산
            _totalGemUsedForRevival = 0;
            // Each paid hero revival costs CalculateGemByTime of that hero's cool time times its
            // revival count; ids not found in the shared hero data add nothing.
            foreach (KeyValuePair<string, int> revivedHero in _reviveAllHeroDic)
            {
                // HeroObject는 공유중이라 ResetGamePlayData를 호출할 시 같이 날라감.
                // 부활에 필요한 유료재화는 rebirth_time에 의존하며 Main.instance.myPlayerDataManager.playerData.heroData를 통해서 부활시킨 영웅들을 검사함
                HeroObject heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(revivedHero.Key);
                if (heroObject != null)
                {
                    _totalGemUsedForRevival += Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(heroObject.heroProductTable.coolTime) * revivedHero.Value;
                }
            }
            dic.Add("reviveTroopByGem", _reviveTroopByGemDic);

            // 군대 부활에서 계산한 소비한 네타, 에타양을 추가하여 서버에 전송.
            dic.Add("reviveAetherTroopByGemCount", _hadesMissionHud.reviveAetherTroopByGemCount);
            dic.Add("reviveNectarTroopByGemCount", _hadesMissionHud.reviveNectarTroopByGemCount);
            // Troop revivals by gem add a flat config cost each, e.g. 2 nectar revivals at cost 10
            // and 1 aether revival at cost 15 add 35.
            _totalGemUsedForRevival += _hadesMissionHud.reviveNectarTroopByGemCount * ConfigDataTable.instance.hadesNectarTroopReviveGemCost;
            _totalGemUsedForRevival += _hadesMissionHud.reviveAetherTroopByGemCount * ConfigDataTable.instance.hadesAetherTroopReviveGemCost;

            // 전투 결과 서버 전송용
            dic.Add("enemyDeadTroopCount", _enemyDeadTroopCount);
            dic.Add("myDeadTroopCount", _myDeadTroopCount);
            dic.Add("bgDestroyedRate", enemyPlayerData.bgData.destroyedRate);
            dic.Add("hadesHeroHpRate", hadesHpRate);
            dic.Add("resourceOverflowAether", resourceOverflowAether);

            // 해커 판단 기준 추가
            dic.Add("hp", RenriVoUtility.hp);

            NetworkManager.instance.RequestHadesMissionEnd(callbackFunction, dic);
        }

        /// <summary>
        /// Plays the lose theme unless it is already playing, sets the final UI mode and opens the
        /// result window; the coroutine finishes in one step.
        /// </summary>
        private IEnumerator LoseInterval()
        {
            AudioController.StopMusic();
            if (Settings.instance.music == true)
            {
                if (AudioController.IsPlaying("Lose") == false)
                {
                    AudioController.PlayMusic("Lose", Settings.instance.musicVolume);
                }
            }

            uiMode = UIModeType.LOSE;
            UIResult();
            yield break;
        }

        /// <summary>
        /// Win counterpart of LoseInterval with the win theme.
        /// </summary>
        private IEnumerator WinInterval()
        {
            AudioController.StopMusic();
            if (Settings.instance.music == true)
            {
                if (AudioController.IsPlaying("Win") == false)
                {
                    AudioController.PlayMusic("Win", Settings.instance.musicVolume);
                }
            }

            uiMode = UIModeType.WIN;
            UIResult();
            yield break;
        }

        private void UIResult()
        {
            StartCoroutine(ActivateResultWindow());
        }

        /// <summary>
        /// Waits one second at normal speed, then fills the result window. Continue is offered
        /// unless the boss exists and is dead. Example score: 12 kills at troop score 10 plus 50%
        /// destruction of a 1000-point total gives 620; 4 own losses at 5 give -20; a boss at 40%
        /// HP with a 500-point pool adds floor(60 × 0.01 × 500) = 300; total 900.
        /// </summary>
        private IEnumerator ActivateResultWindow()
        {
            TimerManager.instance.speed = 1.0f;
            yield return new WaitForSeconds(1f);

            HadesMissionResultWindow.InitArguments initArgs = new HadesMissionResultWindow.InitArguments();
            initArgs.alreadyWin = _winBattle;

            if (_isDestroyMyTownhall == true)
            {
                initArgs.isDestroyMyTownhall = true;
            }
            else
            {
                initArgs.isDestroyMyTownhall = false;
            }

            // Hades가 이미 죽었으면 계속하기 불가
            if (_hadesHeroObject != null && _hadesHeroObject.isAlive == false)
            {
                initArgs.isEnableContinue = false;
            }
            else
            {
                initArgs.isEnableContinue = true;
            }

            initArgs.isTimeOver = _isTimeOver;
            initArgs.isResourceLack = _isResourceLack;

            initArgs.TroopAndDestroyedBgScore = _enemyDeadTroopCount * ConfigDataTable.instance.hadesTroopScore
                + Mathf.FloorToInt(myPlayerData.enemyPlayerData.bgData.destroyedRate * 0.01f * ConfigDataTable.instance.hadesObjectTotalScore);
            initArgs.deathMyTroopScore = -(_myDeadTroopCount * ConfigDataTable.instance.hadesPlayerTroopDeathScore);

            // Boss damage scores only when a boss object exists and has been deployed.
            if (_hadesHeroObject != null && _hadesHeroObject.isDeployed == true)
            {
                initArgs.hadesScore = Mathf.FloorToInt((100 - hadesHpRate) * 0.01f * ConfigDataTable.instance.hadesHealthTotalScore);
            }
            else
            {
                initArgs.hadesScore = 0;
            }

            initArgs.totalPlayTime = _totalPlayTime;
            initArgs.totalScore = initArgs.TroopAndDestroyedBgScore + initArgs.deathMyTroopScore + initArgs.hadesScore;
            initArgs.obtainedAether = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedAether;
            initArgs.isAnimate = true;

            WindowManager.instance.PushWindow<HadesMissionResultWindow>(initArgs, true);
        }

        /// <summary>
        /// Starts the real battle: music, BATTLE mode and state, the server start timestamp and the
        /// HUD clock. StartHadesAttack calls it during the intro.
        /// </summary>
        public void EnterAttackMode()
        {
            PlayBGM();

            uiMode = UIModeType.BATTLE;
            state = StateType.BATTLE;

            _battleStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            _hadesMissionHud.StartBattleTime();
        }

        private void PlayBGM()
        {
            if (Settings.instance.music == true)
            {
                AudioController.PlayMusic("HellGate2BGM", Settings.instance.musicVolume);
            }
        }

        /// <summary>
        /// BattleController에서 오버로딩된 함수가 3개
        /// </summary>
        /// <param name="gameMode"></param>
        /// <param name="argument"></param>
        public override void Exit(Main.GameModeType gameMode, System.Object argument)
        {
            // Any game-mode switch goes to the parameterless Exit, ignoring the target mode and
            // argument.
            this.Exit(null);
        }

        /// <summary>
        /// BattleController에서 오버로딩된 함수가 3개 이다.
        /// </summary>
        /// <param name="argument"></param>
        public void Exit(System.Object argument = null)
        {
            // Timers are cleared and speed reset before the exit coroutine so nothing scheduled
            // runs during teardown.
            TimerManager.instance.Clear();
            TimerManager.instance.speed = 1;

            uiMode = UIModeType.EXITING;
            StartCoroutine(ExitInterval(argument));
        }

        /// <summary>
        /// Teardown order: loading screen, windows and popups, scene objects, controller state and
        /// MonoController unpausing, then a request for full player data to rebuild the home base.
        /// </summary>
        private IEnumerator ExitInterval(System.Object argument = null)
        {
            yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0));

            WindowManager.instance.PopAllWindow();
            PopupManager.instance.Clear();

            DestroyAll();
            Deactivate();
            MonoController.isStop = false;

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(10f));

            // 맵 정보 지우기
            // 마을로 돌아가니까 다시 데이터 받아오기.
            NetworkManager.instance.RequestReadAll(ResponseReadAll);
        }

        /// <summary>
        /// On success hides the progress dialog and activates the build controller with the fresh
        /// data; on any error it returns without changing screens.
        /// </summary>
        public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> myPlayerDataDic)
        {
            if (errorType != ServerErrorType.NONE)
            {
                return;
            }

            NguiController.instance.HideProgressDialog();
            Main.instance.buildController.Activate(myPlayerDataDic, true);
        }

        /// <summary>
        /// Resets per-battle state and recomputes the map bounds and thirds; ActivateInterval calls
        /// it before any mission or player data is loaded.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // 1보다 작게 나오지 못하도록 조정한 코드
            LEFT = 1;
            RIGHT = BgData.MAP_WIDTH - 2;
            BOTTOM = -1 * (BgData.MAP_HEIGHT - 2);
            TOP = -1;

            VERTICAL_DISTANCE = BgData.MAP_HEIGHT / 3;
            HORIZONTAL_DISTANCE = BgData.MAP_WIDTH / 3;

            _elapsedTime = 0;
            _hadesMissionTableIndex = 0;
            hadesMissionId = string.Empty;
            continueCount = 0;

            InitDeploySector();

            _enemyPlayerData = null;
            isHeroDeployed = false;
            _toBeDeployTroopType = TroopType.NONE;

            _battleStartTime = 0;
            deadTroopObjects.Clear();

            _winBattle = false;
            _isPause = false;
            isEndImmediately = false;

            _isDestroyMyTownhall = false;
            _isDestroyHadesTownhall = false;

            _isTimeOver = false;

            _totalPlayTime = 0;
            isUseNectarToGem = false;
            isUseAetherToGem = false;
            attackResult = null;

            _enemyDeadTroopCount = 0;
            _myDeadTroopCount = 0;

            _prevPlunderedGold = 0;
            _prevPlunderedNectar = 0;
            _prevPlunderedAether = 0;
            _deadNectarTroopCount.Clear();
            _deadAetherTroopCount.Clear();
            _deadAllTroopDic.Clear();
            _reviveAllTroopDic.Clear();
            _deadNectarTroopObjects.Clear();
            _deadAetherTroopObjects.Clear();
            _deadAllHeroDic.Clear();
            _reviveAllHeroDic.Clear();
            _continueAllHeroDic.Clear();
            _deployedHeroDic.Clear();
            _usedHeroDic.Clear();
        }

        Dictionary<DeploySector, Vector3> _deploySectorList = new Dictionary<DeploySector, Vector3>();

        /// <summary>
        /// Fills the sector map once; later calls return early because the dictionary persists
        /// between battles. All three sectors sit on row z = -3, at the center and halfway between
        /// center and each edge; with a map width of 40, LEFT 1 and RIGHT 38 give x = 10.25, 19.5
        /// and 28.75.
        /// </summary>
        private void InitDeploySector()
        {
            if (_deploySectorList.Count > 0)
            {
                return;
            }

            float deployZ = -3;

            float centerX = (LEFT + RIGHT) * 0.5f;
            _deploySectorList.Add(DeploySector.TOP_LEFT, new Vector3((LEFT + centerX) * 0.5f, 0f, deployZ));
            _deploySectorList.Add(DeploySector.TOP_CENTER, new Vector3(centerX, 0f, deployZ));
            _deploySectorList.Add(DeploySector.TOP_RIGHT, new Vector3((centerX + RIGHT) * 0.5f, 0f, deployZ));
        }

        /// <summary>
        /// Base activation runs first; a null parameter stops after it, otherwise the private
        /// overload unpacks both player dictionaries and the mission id.
        /// </summary>
        public override void Activate(BattleParam param)
        {
            base.Activate(param);

            if (param == null)
            {
                return;
            }

            Activate(param.playerData, param.enemyPlayerData, param.hadesMissionId);
        }

        /// <summary>
        /// Registers this as the current battle controller and disables back navigation before
        /// loading starts.
        /// </summary>
        private void Activate(Dictionary<string, System.Object> myPlayerDataDic, Dictionary<string, System.Object> enemyPlayerDataDic, string hadesMissionId)
        {
            Main.instance.backButtonAction = null;
            Main.instance.currentBattleController = this;

            StartCoroutine(ActivateInterval(myPlayerDataDic, enemyPlayerDataDic, hadesMissionId));
        }

        /// <summary>
        /// Loading sequence with progress 20 to 100: free memory, reset via Init, load mission
        /// tables, snapshot resources, rebuild both PlayerData objects, pre-create every wave and
        /// line troop, then create scene objects, path fields, troops, heroes, boss and shot pools,
        /// build the HUD, fade in and play the intro before input is allowed.
        /// </summary>
        private IEnumerator ActivateInterval(Dictionary<string, System.Object> myPlayerDataDic, Dictionary<string, System.Object> enemyPlayerDataDic, string hadesMissionId)
        {
            JGUI.instance.isGameInputAllowed = false;

            // 이 window popup 은 lowspec인 경우나 game quality 설정에 따라서 일반적으로는 destroy 가 필요없지만
            // 사용자에게 날리는 popup에서 pprefab reference 를 유저에게 날렸을 시에 false 가 아니여도 destroy해야 할 시 발생할수 있는 내용을 위해서 추가한 조건문
            GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
            if (JWWW.instance.myIni.lowSpec == true || gameQuality.clearWindowPopup == true || Main.instance.clearWindowPopup == true)
            {
                PopupManager.instance.DestroyInvisibleWindows();
                WindowManager.instance.DestroyInvisibleWindows();
            }

            yield return null;

            yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

            Main.instance.gameMode = Main.GameModeType.HADES_MISSION;

            if (UndeployableArea.instance != null)
            {
                UndeployableArea.instance.ChangeArea(40, 80);
            }

            Init();
            // The heartbeat timer starts here, so the first heartbeat comes about 60 real seconds
            // after loading.
            _lastHeartBeatTime = Time.realtimeSinceStartup;

            if (string.IsNullOrEmpty(hadesMissionId) == false)
            {
                this.hadesMissionId = hadesMissionId;
                _hadesMissionTables = MissionTable.instance.GetHadesMissionTableById(hadesMissionId);
                _hadesMissionLineDeployTables = MissionTable.instance.GetHadesMissionLineDeployTableById(hadesMissionId);
            }

            if (_hadesMissionTables == null || _hadesMissionLineDeployTables == null)
            {
                yield return null;
            }

            _nectarCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
            _goldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
            _aetherCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalAetherCapacity;

            totalNectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
            totalGold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
            totalAether = Main.instance.myPlayerDataManager.playerData.bgData.totalAether;

            // Baseline for the spent-resource figures in ResponseAttackResult.
            initialNectar = totalNectar;
            initialAether = totalAether;

            if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null)
            {
                _guildhallLevel = Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.bgProductTable.level;
            }

            if (myPlayerDataDic != null)
            {
                // A fresh PlayerData replaces the shared one, and the heroes chosen for attack are
                // resolved again by id inside it so this battle uses the new data's hero objects.
                myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
                myPlayerData.Deserialize(myPlayerDataDic);
                // The heroes the battle window sent out, as this data's own hero objects.
                foreach (HeroObject heroObject in Main.instance.myPlayerDataManager.playerData.heroData.attackHeroList)
                {
                    myPlayerData.heroData.attackHeroList.Add(myPlayerData.heroData.GetHeroObjectByHeroID(heroObject.id));
                }
                GuildData myGuildData = Main.instance.guildDataManager.myGuildData;
                myPlayerData.SetGuildData(myGuildData);

                myPlayerData.ArrangeData();
                myPlayerData.ResetGamePlayData();

                // Tile state is cleared and the player's base moved by (0, 40) before its townhall
                // position is cached for the intro camera pan.
                myPlayerData.bgData.ClearTile();
                myPlayerData.bgData.MovePositionBgTileObjects(0, 40);

                _myTownHallPos = myPlayerData.bgData.cachedBgTownHall.position;

                Main.instance.myPlayerDataManager.playerData = myPlayerData;

                int airTroopCapacity = 0;
                int groundTroopCapacity = 0;
                // Fills troopCounts and troopLevels from undeployed troops, excluding DONATION,
                // and sums housing space separately for air and ground troops for analytics.
                foreach (KeyValuePair<TroopType, int> kvp in myPlayerData.troopData.undeployedTroopTypeCounts)
                {
                    if (kvp.Key == TroopType.DONATION)
                        continue;

                    troopCounts.Add(kvp.Key, kvp.Value);
                    TroopProductTable troopProductTable = myPlayerData.troopData.GetCurrentLevelTroopProductTable(kvp.Key);
                    if (troopProductTable != null)
                    {
                        troopLevels.Add(kvp.Key, myPlayerData.troopData.GetCurrentLevelTroopProductTable(kvp.Key).level);
                        int troopTotalHousingSpace = troopProductTable.housingSpace * kvp.Value;
                        if (troopProductTable.isGroundTroop)
                        {
                            groundTroopCapacity += troopTotalHousingSpace;
                        }
                        else
                        {
                            airTroopCapacity += troopTotalHousingSpace;
                        }
                    }
                }

                int numFairy = 0, numPenguin = 0, numGriffin = 0;
                if (troopCounts.ContainsKey(TroopType.FAIRY))
                {
                    numFairy = troopCounts[TroopType.FAIRY];
                }
                if (troopCounts.ContainsKey(TroopType.BALLOON))
                {
                    numPenguin = troopCounts[TroopType.BALLOON];
                }
                if (troopCounts.ContainsKey(TroopType.GRIFFIN))
                {
                    numGriffin = troopCounts[TroopType.GRIFFIN];
                }

                int airUnitPercentage = -1;
                int totalTroopCapacity = airTroopCapacity + groundTroopCapacity;
                if (totalTroopCapacity != 0)
                {
                    // Example: 30 air and 90 ground housing gives 30 × 100 / 120 = 25; with no
                    // housing at all the value stays -1.
                    airUnitPercentage = airTroopCapacity * 100 / (airTroopCapacity + groundTroopCapacity);
                }
                FiveRocksManager.instance.TrackHadesMissionStart(airUnitPercentage, totalNectar, numFairy, numPenguin, numGriffin);
            }

            if (enemyPlayerDataDic != null)
            {
                _enemyPlayerData = new PlayerData(int.MaxValue, false);
                _enemyPlayerData.Deserialize(enemyPlayerDataDic);

                // 라인 몹 배치 가능 공간 저장
                _deployablePosList = _enemyPlayerData.bgData.GetHadesDeployableAreaBgObject();
                // The comparator compares its second argument with its first, so the snapshot is
                // sorted with larger rows first.
                _orgDeployablePosList = new List<int>(_deployablePosList);
                _orgDeployablePosList.Sort((int cmp2, int cmp1) => { return cmp1.CompareTo(cmp2); });

                // The live list gets a 0 sentinel and a duplicated head: rows [30, 20, 10] become
                // [30, 30, 20, 10, 0], so removing the head once still leaves a top value and
                // isUseSkill can index count-2.
                _deployablePosList.Add(0);
                _deployablePosList.Sort((int cmp2, int cmp1) => { return cmp1.CompareTo(cmp2); });
                if (_deployablePosList.Count > 0)
                {
                    // 최상단에 다시 추가 (제일 앞 배치 포지션 방어 방식 대신 사용한 방식)
                    _deployablePosList.Insert(0, _deployablePosList[0]);
                }

                _enemyPlayerData.ArrangeData();
                _enemyPlayerData.ResetGamePlayData();

                // HadesMission.csv 배치될 몹 생성
                for (int i = 0; i < _hadesMissionTables.Count; ++i)
                {
                    // Every troop any wave row can deploy is created up front, undeployed at the
                    // origin; DeployHadesTroopInterval later pulls them by type and
                    // OnDeathEnemyTroop returns them to the pool.
                    HadesMissionTable hadesMissionTable = _hadesMissionTables[i];
                    for (int j = 0; j < hadesMissionTable.count; ++j)
                    {
                        _enemyPlayerData.troopData.CreateNewTroopObject(hadesMissionTable.troopProductTable, false, false, Vector3.zero, false, true);
                    }
                }

                // HadesMissionLine.csv 라인에 배치될 몹 생성
                TroopObject lineTroopObject = null;
                List<TroopObject> troopObjects = null;
                string troopId = string.Empty;
                int troopCount = 0;
                for (int i = 0; i < _orgDeployablePosList.Count; ++i)
                {
                    // For row i, each line object on that row takes the next entry of table i's
                    // deploy list, wrapping at the end; with 5 objects and a 2-entry list the
                    // entries go 0, 1, 0, 1, 0, each contributing its count of troops.
                    int count = _enemyPlayerData.bgData.GetHadesMissionLineBgObjectCount(_orgDeployablePosList[i]);
                    int troopIndex = 0;
                    int troopDeployMaxIndex = _hadesMissionLineDeployTables[i].hadesMissionLineDeployList.Count;

                    for (int j = 0; j < count; ++j)
                    {
                        if (troopIndex == troopDeployMaxIndex)
                        {
                            troopIndex = 0;
                        }

                        HadesMissionLineDeployTroopData hadesMissionLineDeployTroopData = _hadesMissionLineDeployTables[i].hadesMissionLineDeployList[troopIndex];
                        for (int k = 0; k < hadesMissionLineDeployTroopData.count; ++k)
                        {
                            troopId = "HLT" + troopCount.ToString();
                            // Created troops are filed by type so DeployLineTroopObjectInterval
                            // can later take them in creation order.
                            lineTroopObject = _enemyPlayerData.troopData.CreateNewTroopObject(troopId, hadesMissionLineDeployTroopData.troopProductTable, false, true);

                            if (_troopObjectsInLineBgObject.ContainsKey(lineTroopObject.troopType))
                            {
                                troopObjects = _troopObjectsInLineBgObject[lineTroopObject.troopType];
                                troopObjects.Add(lineTroopObject);
                            }
                            else
                            {
                                troopObjects = new List<TroopObject>();
                                troopObjects.Add(lineTroopObject);
                                _troopObjectsInLineBgObject[lineTroopObject.troopType] = troopObjects;
                            }
                        }

                        ++troopIndex;
                        ++troopCount;
                    }
                }
            }

            // When the enemy map has no deploy grid of its own, it uses the player's refreshed
            // deployable tiles.
            if (_enemyPlayerData.bgData.tileCanDeployEnemy == null)
            {
                myPlayerData.bgData.RefreshDeployableArea();
                _enemyPlayerData.bgData.tileCanDeployEnemy = myPlayerData.bgData.tileCanDeploy;
            }

            // heroObjectsInHeroTemple is the same list object as attackHeroList, so deploy
            // buttons, revive loops and end checks all see the re-resolved heroes.
            heroObjectsInHeroTemple = myPlayerData.heroData.attackHeroList;

            SetupDonationTroops();
            isDeployedDonationTroops = false;

            // Both sides are linked before the cheapest hero and troop costs are looked up for the
            // out-of-resources check.
            myPlayerData.enemyPlayerData = _enemyPlayerData;
            myPlayerData.enemyPlayerData.enemyPlayerData = myPlayerData;
            myPlayerData.heroData.GetSmallestResourceHeroValue(out _smallestGem);
            myPlayerData.troopData.GetSmallestResourceTroopValue(out _smallestNectar, out _smallestAether);

            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
            CreateAudioController();

            // 전투 시작 시 선택된 영웅 초기화
            selectedHero = null;
            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(20f));

            // The quarter map starts with fixed bounds and an enlarged path grid; Deactivate sets
            // the grid back to 88 by 88.
            Main.instance.quarterMapSubController.Activate(null, -19, 94, -70, 42);
            _hadesHeroObjectPos = Main.instance.quarterMapSubController.hadesPos;
            Main.instance.quarterMapSubController.pathFinder.ResizeGrid(88, 168);

            CreateJEffect();
            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(30f));

            // 오브젝트 미리 생성해 놓는다.
            BgData.ClearStaticCaches();

            CreateAllBgObjectGo();
            yield return new WaitForSeconds(1f);
            // Each attackable tile object adds a flow field before the potential field is built,
            // so path finding sees every target from the start.
            List<BgObject> bgObjects = _enemyPlayerData.bgData.GetAttackableBgObjects();
            for (int i = 0; i < bgObjects.Count; ++i)
            {
                if (bgObjects[i].compBgObject is CompBgTileObject)
                {
                    ((bgObjects[i].compBgObject) as CompBgTileObject).AddFlowField();
                }
            }

            Main.instance.quarterMapSubController.pathFinder.SetPotentialField();
            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(50f));

            // Player and wave troops get the death callbacks that drive loss tallies and enemy
            // reuse; line troops only count kills and start hidden.
            CreateTroopObjectGo(OnDeathMyTroop, OnDeathEnemyTroop);
            CreateLineTroopObjectGo(OnDeathEnemyLineTroop);
            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60f));

            CreateHeroIndicator();
            CreateHeroObjectGo(true);
            CreateHeroAudio(true);

            // CreateBoss sets _hadesHeroObject, which the intro coroutines and boss-related reads
            // depend on; CreateHeroShot then creates a shot pool for each boss hero.
            CreateBoss();
            Main.instance.quarterMapSubController.InitTileCanDeploy(Color.red);
            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(70f));

            CreateHeroShot();
            CreateTroopShot();
            CreateBgShot();
            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80f));

            CreateGuildMarkMaterial();
            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100f));

            enabled = true;

            yield return null;
            uiMode = UIModeType.NORMAL;
            state = StateType.NORMAL;

            InitUI();
            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
            WhiteInOut.instance.WhiteOut(0.5f);
            yield return new WaitForSeconds(0.51f);

            yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());
            yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

            if (Settings.instance.music == true)
            {
                if (AudioController.IsPlaying("BattleLobby") == false)
                {
                    AudioController.PlayMusic("BattleLobby", Settings.instance.musicVolume);
                }
            }

            if (Settings.instance.sound == true)
            {
                AudioController.SetCategoryVolume("SFX", Settings.instance.soundVolume);
            }
            else
            {
                AudioController.SetCategoryVolume("SFX", 0f);
            }
            // The intro pans to the boss, waits for its dialogue, starts the battle clock via
            // StartHadesAttack and pans home; only then is input enabled and the enemy deploy area
            // updated.
            WhiteInOut.instance.WhiteIn(1.0f);
            yield return new WaitForSeconds(1f);

            // 히든던전 시작
            yield return StartCoroutine(MoveToHadesPosition());
            yield return StartCoroutine(ShowHadesTalking());
            yield return StartCoroutine(StartHadesAttack());
            yield return StartCoroutine(MoveToPlayerTownHall());

            JGUI.instance.isGameInputAllowed = true;

            _enemyPlayerData.bgData.UpdateCanDeployArea(false);
        }

        /// <summary>
        /// Releases global links (current controller, enemy link, loading state), disables updates
        /// and timers, destroys the HUD when quality settings ask for it, restores the path grid
        /// and removes the audio controller. ExitInterval calls it after DestroyAll.
        /// </summary>
        public void Deactivate()
        {
            selectedHero = null;

            isHeroDeployed = false;
            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
            Main.instance.currentBattleController = null;
            Main.instance.myPlayerDataManager.playerData.enemyPlayerData = null;

            enabled = false;
            TimerManager.instance.Clear();

            GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
            if (gameQuality.clearHud == true || Main.instance.clearHud == true)
            {
                Hud hud = GetHud();
                if (hud != null && hud.gameObject != null)
                {
                    UnityEngine.Object.Destroy(hud.gameObject);
                }
            }

            Main.instance.quarterMapSubController.pathFinder.ResizeGrid(88, 88);

            DestroyAudioController();
        }

        /// <summary>
        /// Besides base teardown, removes line troops, both bases' scene objects, the boss, the
        /// selection ring, indicators and the line marker cube.
        /// </summary>
        public override void DestroyAll(bool refreshMode = false)
        {
            base.DestroyAll(refreshMode);

            DestroyHadesLineTroop();
            DestroyAllBgObjectGo();
            DestroyBoss();
            DestroyHeroSelectionEffect();
            DestoryIndicator();

            /* 맵에 나타나는 foamming 이펙트 지우기 */
            if (_cube != null)
            {
                GameObject.Destroy(_cube);
            }

            NguiController.instance.RemoveProgressBarAll();

            uiMode = UIModeType.NONE;
        }

        /// <summary>
        /// Destroys the game objects of waiting and released line troops, then empties both
        /// collections.
        /// </summary>
        private void DestroyHadesLineTroop()
        {
            foreach (var kvp in _troopObjectsInLineBgObject)
            {
                foreach (TroopObject baseTroopObject in kvp.Value)
                {
                    if (baseTroopObject != null && baseTroopObject.troopGo != null)
                    {
                        DestroyObject(baseTroopObject.troopGo);
                    }
                }
            }

            _troopObjectsInLineBgObject.Clear();

            foreach (TroopObject baseTroopObject in _deployLineTroopObjectList)
            {
                if (baseTroopObject != null && baseTroopObject.troopGo != null)
                {
                    DestroyObject(baseTroopObject.troopGo);
                }
            }

            _deployLineTroopObjectList.Clear();
        }

        /// <summary>
        /// Destroys both bases' scene objects, resets the static tile caches and sets the
        /// undeployable area back from the 40 by 80 size chosen in ActivateInterval to 40 by 40.
        /// </summary>
        protected override void DestroyAllBgObjectGo()
        {
            if (GetDefender() != null)
            {
                GetDefender().bgData.DestroyAllBgObjectGo();
            }
            if (GetAttacker() != null)
            {
                GetAttacker().bgData.DestroyAllBgObjectGo();
            }

            // 640x680(40x40)으로 재설정 (겹치는 문제)
            BgData.ClearStaticCaches();

            if (UndeployableArea.instance != null)
            {
                UndeployableArea.instance.ChangeArea(40, 40);
            }
        }

        /// <summary>
        /// For the player, every attack hero gets a hidden scene object at the origin wired to
        /// OnDeathMyHero; for the enemy side only the first hero is created, at the townhall
        /// position.
        /// </summary>
        private void CreateHeroObjectGo(bool isMine)
        {
            PlayerData myPlayerData = (isMine == true) ? this.myPlayerData : this.myPlayerData.enemyPlayerData;

            if (isMine == true)
            {
                foreach (HeroObject heroObject in myPlayerData.heroData.attackHeroList)
                {
                    heroObject.CreateHeroGo(Vector3.zero, false, OnDeathMyHero);
                    heroObject.compHeroObject.gameObject.SetActive(false);
                }
            }
            else
            {
                foreach (HeroObject heroObject in myPlayerData.heroData.heroObjects)
                {
                    heroObject.CreateHeroGo(HADES_TOWNHALL_POS, false, OnDeathEnemyHero);
                    break;
                }
            }
        }

        /// <summary>
        /// Creates scene objects and audio for all player troops with the HUMAN race; since
        /// IsDeployAllowed returns true here, only missing troop data or an empty troop list skips
        /// it.
        /// </summary>
        protected override void CreateMyTroopObject(CallbackTroopObjectDelegate cbMyTroopDeath)
        {
            if (IsDeployAllowed())
            {
                if (myPlayerData.troopData != null && myPlayerData.troopData.troopObjectCount > 0)
                {
                    myPlayerData.troopData.CreateAllTroopGo(Vector3.zero, cbMyTroopDeath, TroopRaceType.HUMAN);
                    CreateTroopAudioController(myPlayerData.troopData.troopTypes);
                }
            }
        }

        protected override void CreateEnemyTroop(CallbackTroopObjectDelegate cbEnemyTroopDeath)
        {
            if (myPlayerData.enemyPlayerData.troopData != null && myPlayerData.enemyPlayerData.troopData.troopObjectCount > 0)
            {
                myPlayerData.enemyPlayerData.troopData.CreateAllTroopGo(Vector3.zero, cbEnemyTroopDeath, TroopRaceType.DARK);
                CreateTroopAudioController(myPlayerData.enemyPlayerData.troopData.troopTypes);
            }
        }

        /// <summary>
        /// Line troops get scene objects up front but stay hidden until
        /// DeployLineTroopObjectInterval places them.
        /// </summary>
        protected void CreateLineTroopObjectGo(CallbackTroopObjectDelegate callbackTroopDeath)
        {
            if (_troopObjectsInLineBgObject.Count > 0)
            {
                foreach (var kvp in _troopObjectsInLineBgObject)
                {
                    foreach (TroopObject baseTroopObject in kvp.Value)
                    {
                        var obj = baseTroopObject.CreateTroopGo(Vector3.zero, callbackTroopDeath, TroopRaceType.DARK);
                        if (obj != null)
                        {
                            obj.SetActive(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks every object alive on both bases and creates their scene objects, skipping ship,
        /// trojan horse and altar types, and on low-spec devices also the mission rock and tree.
        /// </summary>
        private void CreateAllBgObjectGo()
        {
            _enemyPlayerData.bgData.SetAllBgAlive();
            myPlayerData.bgData.SetAllBgAlive();

            List<BgType> exceptBgTypesList = new List<BgType>();
            exceptBgTypesList.Add(BgType.ARMYSHIP);
            exceptBgTypesList.Add(BgType.TROJANHORSE);
            exceptBgTypesList.Add(BgType.HEROHIGHALTAR);
            exceptBgTypesList.Add(BgType.HEROALTAR);

            // lowSpec 에서는 애니메니션 하는 빌딩들은 한번에 생성.
            if (JWWW.instance.myIni.lowSpec == true)
            {
                exceptBgTypesList.Add(BgType.MISSIONROCK);
                exceptBgTypesList.Add(BgType.MISSIONTREE);
            }

            _enemyPlayerData.bgData.CreateAllBgObjectGoExceptBgType(exceptBgTypesList, OnDestroyEnemyBgObject, true);

            myPlayerData.bgData.CreateAllBgObjectGoExceptBgType(exceptBgTypesList, OnDestroyMyBgObject, true);
        }

        /// <summary>
        /// Tallies every troop object that can appear in this battle per product table: player,
        /// trojan-horse and preset troops, donation troops of both sides, enemy wave troops and
        /// line troops; objects without a table are skipped. Four line troops and two wave troops
        /// sharing one table give that table 6.
        /// </summary>
        protected override Dictionary<TroopProductTable, int> GetTroopProductTableCounts()
        {
            List<TroopObject> currentTroopObjectList = new List<TroopObject>();

            if (IsDeployAllowed() == true)
            {
                foreach (TroopObject troopObject in myPlayerData.troopData.troopObjects)
                {
                    currentTroopObjectList.Add(troopObject);
                }

                foreach (TroopObject troopObject in myPlayerData.troopData.troopObjectsInTrojanHorse)
                {
                    currentTroopObjectList.Add(troopObject);
                }

                foreach (TroopObject troopObject in presetTroopObjects)
                {
                    currentTroopObjectList.Add(troopObject);
                }


                foreach (TroopObject troopObject in presetTroopObjectsInTrojanHorse)
                {
                    currentTroopObjectList.Add(troopObject);
                }

                foreach (TroopObject donationTroopObject in myPlayerData.troopData.troopObjectsListInDonation)
                {
                    currentTroopObjectList.Add(donationTroopObject);
                }

                if (myPlayerData.enemyPlayerData != null)
                {
                    foreach (TroopObject donationTroopObject in myPlayerData.enemyPlayerData.troopData.troopObjectsListInDonation)
                    {
                        currentTroopObjectList.Add(donationTroopObject);
                    }
                }
            }

            if (myPlayerData.enemyPlayerData != null)
            {
                foreach (TroopObject troopObject in myPlayerData.enemyPlayerData.troopData.troopObjects)
                {
                    currentTroopObjectList.Add(troopObject);
                }
            }

            foreach (KeyValuePair<TroopType, List<TroopObject>> pair in _troopObjectsInLineBgObject)
            {
                if (pair.Value != null && pair.Value.Count > 0)
                {
                    foreach (var item in pair.Value)
                    {
                        currentTroopObjectList.Add(item);
                    }
                }
            }

            Dictionary<TroopProductTable, int> troopProductTableCounts = new Dictionary<TroopProductTable, int>();
            foreach (TroopObject troopObject in currentTroopObjectList)
            {
                if (troopObject.troopProductTable == null) continue;
                if (troopProductTableCounts.ContainsKey(troopObject.troopProductTable) == false)
                {
                    troopProductTableCounts.Add(troopObject.troopProductTable, 0);
                }
                troopProductTableCounts[troopObject.troopProductTable]++;
            }

            return troopProductTableCounts;
        }

        /// <summary>
        /// Creates a one-object shot pool per attack hero that has a shot prefab and one per boss
        /// hero.
        /// </summary>
        protected override void CreateHeroShot()
        {
            foreach (HeroObject heroObject in myPlayerData.heroData.attackHeroList)
            {
                if (string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) == true)
                {
                    continue;
                }

                JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(heroObject.heroProductTable.shotPrefabFullPath), heroObject.heroProductTable.shotName, 1, true, false);
            }

            foreach (BossHeroObject heroObject in myPlayerData.enemyPlayerData.heroData.bossHeroObjects)
            {
                JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(heroObject.heroProductTable.shotPrefabFullPath), heroObject.heroProductTable.shotName, 1, true, false);
            }
        }

        /// <summary>
        /// Deletes the pools made for the player's heroes, and for enemy heroes only those with a
        /// shot prefab and a hero temple id.
        /// </summary>
        protected override void DestroyHeroShot()
        {
            // 추가된 코드. 나가기 버튼 클릭 후 로비로 진입하기 전에 풀링된 Resource들을 모두 날려주지 않으면 문제가 발생하기 때문에 추가함.
            if (myPlayerData != null)
            {
                foreach (HeroObject heroObject in myPlayerData.heroData.attackHeroList)
                {
                    if (heroObject == null || string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) == true)
                    {
                        continue;
                    }

                    if (JPool.instance != null)
                    {
                        JPool.instance.DeletePool(heroObject.heroProductTable.shotName);
                    }
                }

                if (myPlayerData.enemyPlayerData != null)
                {
                    foreach (HeroObject heroObject in myPlayerData.enemyPlayerData.heroData.heroObjects)
                    {
                        if (heroObject == null || string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) == true || string.IsNullOrEmpty(heroObject.currentBgHeroTempleId) == true)
                        {
                            continue;
                        }

                        if (JPool.instance != null)
                        {
                            JPool.instance.DeletePool(heroObject.heroProductTable.shotName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resumes after a defeat: revives all dead troops and heroes, restores animations, returns
        /// to BATTLE, clears the end flags so EndBattle can fire again, resets revive buttons,
        /// unpauses, restarts clock and music, and sends a heartbeat at once.
        /// </summary>
        public void ContinueMission()
        {
            ReviveAllTroop();
            ReviveAllHero();

            ChangeAniStateBattleEnd(false);

            state = StateType.BATTLE;
            uiMode = UIModeType.BATTLE;
            _endBattleInvoked = false;

            _isTimeOver = false;
            _isResourceLack = false;
            attackResult = null;
            _hadesMissionHud.ResetReviveTroopButtons();
            StartCoroutine(Pause(false));
            _hadesMissionHud.StartBattleTime();

            PlayBGM();

            NetworkManager.instance.RequestHeartBeat(null);
        }

        /// <summary>
        /// Sets defender buildings and troops idle or active; after the mission townhall fell, the
        /// boss also moves to GAMEOVER when idling or LOST_TARGET when resuming. CheckDefense runs
        /// last.
        /// </summary>
        protected override void ChangeAniStateBattleEnd(bool isIdle = true)
        {
            GetDefender().bgData.ChangeIdleAllAttackableBg(isIdle);
            GetDefender().troopData.ChangeIdleAllTroop(isIdle);

            if (_isDestroyHadesTownhall == true)
            {
                HeroTransitionType heroTransitionType = HeroTransitionType.LOST_TARGET;
                if (isIdle == true)
                {
                    heroTransitionType = HeroTransitionType.GAMEOVER;
                }

                if (_hadesHeroObject.compHeroObject != null)
                {
                    _hadesHeroObject.compHeroObject.fsm.PerformTransition(heroTransitionType, true);
                }
            }

            CheckDefense();
        }

        float _lastHeartBeatTime;
        float heartBeatCycle = HEARTBEAT_TIME;
        /// <summary>
        /// Sends a heartbeat at most once per 60 real seconds, measured with realtimeSinceStartup
        /// so pauses and time scaling do not delay it; nothing is sent after the battle has ended.
        /// </summary>
        public void UpdateHeartBeat()
        {
            if (isEndBattle)
            {
                return;
            }

            if (Time.realtimeSinceStartup - _lastHeartBeatTime > heartBeatCycle)
            {
                _lastHeartBeatTime = Time.realtimeSinceStartup;
                NetworkManager.instance.RequestHeartBeat(null);
            }
        }

        /// <summary>
        /// Per-tick work: plunder into aether, boss face, waves (only while the mission townhall
        /// stands and EndBattle has not fired) and heartbeat. Returns true while game input is
        /// blocked, as during loading, the intro and pauses.
        /// </summary>
        protected override bool UpdatePreBattleMode()
        {
            UpdateResource();
            UpdateHadesFace();

            if (_isDestroyHadesTownhall == false && _endBattleInvoked == false)
            {
                UpdateHadesTroop();
            }

            UpdateHeartBeat();

            if (JGUI.instance.isGameInputAllowed == false)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Input priority: a skill tap beats hero movement, which beats troop deployment; the first
        /// two also turn auto deploy off.
        /// </summary>
        protected override void UpdateBattleMode()
        {
            // 스킬 세팅 후 화면 좌클릭 시 스킬사용
            if (ProcessSkill() == true)
            {
                _isAutoDeployMode = false;
                return;
            }

            // Moving
            if (ProcessHeroMove() == true)
            {
                _isAutoDeployMode = false;
                return;
            }

            // 병사 어떤 유닛 선택되었는지 입력체크
            if (ProcessDeploy() == true)
            {
                return;
            }
        }

        /// <summary>
        /// Pausing stops MonoController updates and blocks input; unpausing restores both. Each
        /// call completes after one frame.
        /// </summary>
        private IEnumerator Pause(bool isPause)
        {
            _isPause = isPause;
            MonoController.isStop = isPause;

            if (isPause == true)
            {
                JGUI.instance.isGameInputAllowed = false;
                yield return null;
            }
            else
            {
                JGUI.instance.isGameInputAllowed = true;
                yield return null;
            }
        }

        /// <summary>
        /// Wave scheduler: adds frame time and, once it reaches the current row's attackTime,
        /// deploys that row and moves on; after the last row both counters reset so the schedule
        /// repeats. With rows at 5 s and 10 s, waves come at 5, 10, 15 and 20 s; at most one row
        /// fires per call.
        /// </summary>
        protected void UpdateHadesTroop()
        {
            if (_hadesMissionTables.Count == 0)
            {
                return;
            }

            _elapsedTime += Time.deltaTime;

            if (_elapsedTime >= _hadesMissionTables[_hadesMissionTableIndex].attackTime)
            {
                DeployHadesTroops(_hadesMissionTables[_hadesMissionTableIndex]);

                ++_hadesMissionTableIndex;
                if (_hadesMissionTableIndex >= _hadesMissionTables.Count)
                {
                    _hadesMissionTableIndex = 0;
                    _elapsedTime = 0f;
                }
            }
        }

        private void DeployLineTroopObject(List<BgBuildersHut> bgBuildersHutList, HadesMissionLineDeployTable hadesMissionLineDeployTable)
        {
            // 특정 포지션을 공격하면 라인 + 파괴된 포지션 오브젝트 배치
            StartCoroutine(DeployLineTroopObjectInterval(bgBuildersHutList, hadesMissionLineDeployTable));
        }

        /// <summary>
        /// Releases line troops for a destroyed line: for each object position the next table entry
        /// (wrapping) picks a type and count, and waiting troops of that type are taken from the
        /// front, deployed as external troops and placed with clamped x jitter. Types with no
        /// waiting troops are skipped.
        /// </summary>
        private IEnumerator DeployLineTroopObjectInterval(List<BgBuildersHut> bgBuildersHutList, HadesMissionLineDeployTable hadesMissionLineDeployTable)
        {
            List<HadesMissionLineDeployTroopData> hadesMissionLineDeployList = hadesMissionLineDeployTable.hadesMissionLineDeployList;
            if (hadesMissionLineDeployList.Count == 0)
            {
                yield break;
            }

            int troopDeployMaxIndex = hadesMissionLineDeployList.Count;
            int troopIndex = 0;

            for (int i = 0; i < bgBuildersHutList.Count; ++i)
            {
                Vector3 pos = bgBuildersHutList[i].position;

                if (troopIndex == troopDeployMaxIndex)
                {
                    troopIndex = 0;
                }

                TroopType troopType = hadesMissionLineDeployList[troopIndex].troopProductTable.troopResourceTable.troopType;
                for (int j = 0; j < hadesMissionLineDeployList[troopIndex].count; ++j)
                {
                    if (_troopObjectsInLineBgObject.ContainsKey(troopType) == false)
                    {
                        continue;
                    }

                    List<TroopObject> troopObjectList = _troopObjectsInLineBgObject[troopType];
                    if (troopObjectList == null || (troopObjectList != null && troopObjectList.Count == 0))
                    {
                        continue;
                    }

                    TroopObject troopObject = troopObjectList[0];
                    troopObjectList.RemoveAt(0);
                    _deployLineTroopObjectList.Add(troopObject);
                    _enemyPlayerData.troopData.DeployExternalTroopObject(troopObject);

                    float randomPos = Random.Range(-hadesMissionLineDeployList[troopIndex].random, hadesMissionLineDeployList[troopIndex].random);
                    // pos is reused across the inner loop, so each troop's jitter is added to the
                    // previous troop's clamped x within one object.
                    pos.x = GetClampPosX(pos.x + randomPos);
                    if (CreateTroopGoWithEffect(troopObject, pos) == true)
                    {
                        troopObject.compTroopObject.fsm.PerformTransition(TroopTransitionType.LOST_TARGET, false);

                        yield return null;
                    }
                }

                ++troopIndex;
            }

            yield return null;
        }

        /// <summary>
        /// Keeps x at least three units inside LEFT and RIGHT; with LEFT 1, any x below 4 becomes
        /// 4.
        /// </summary>
        public float GetClampPosX(float x)
        {
            return Mathf.Clamp(x, LEFT + 3, RIGHT - 3);
        }

        /// <summary>
        /// Same margin on z; with TOP at -1 the highest allowed z is -4.
        /// </summary>
        public float GetClampPosZ(float z)
        {
            return Mathf.Clamp(z, BOTTOM + 3, TOP - 3);
        }

        // 거점 몹 배치
        private Coroutine _coroutineForDeployHadesTroopInterval;

        /// <summary>
        /// Starting a new wave stops any wave still spawning, so only one wave coroutine runs at a
        /// time.
        /// </summary>
        private void DeployHadesTroops(HadesMissionTable hadesMissionTable)
        {
            if (_coroutineForDeployHadesTroopInterval != null)
            {
                StopCoroutine(_coroutineForDeployHadesTroopInterval);
                _coroutineForDeployHadesTroopInterval = null;
            }
            _coroutineForDeployHadesTroopInterval = StartCoroutine(DeployHadesTroopInterval(hadesMissionTable));
        }

        /// <summary>
        /// Pulls undeployed enemy troops of the row's type, resets them and spawns them 0.1 s apart
        /// at randomized sector positions; troops without a scene component are skipped, and a
        /// failed spawn ends the wave early.
        /// </summary>
        private IEnumerator DeployHadesTroopInterval(HadesMissionTable hadesMissionTable)
        {
            for (int i = 0; i < hadesMissionTable.count; ++i)
            {
                TroopObject troopObject = myPlayerData.enemyPlayerData.troopData.DeployTroopObject(hadesMissionTable.troopProductTable.troopResourceTable.troopType);
                if (troopObject == null || (troopObject != null && troopObject.compTroopObject == null))
                {
                    continue;
                }
                troopObject.ResetGamePlayData();

                Vector3 pos = RandomizeDeployPosition(hadesMissionTable.deploySector, hadesMissionTable.random);
                if (CreateTroopGoWithEffect(troopObject, pos) == true)
                {
                    troopObject.compTroopObject.fsm.PerformTransition(TroopTransitionType.LOST_TARGET, false);

                    yield return new WaitForSeconds(DEPLOY_INTERVAL);
                }
                else
                {
                    yield break;
                }
            }
        }

        // 거점 몹 배치
        private Vector3 RandomizeDeployPosition(DeploySector deploySector, int random)
        {
            // Starts at the sector anchor (TOP_CENTER for an unknown sector), adds up to half a
            // map third of jitter, then the row's integer offset, and clamps x to LEFT..RIGHT; z
            // stays -3. With a 40-wide map and random 2 (an integer from -2 to 1), TOP_LEFT at
            // 10.25 lands between 1.75 and 17.75.
            Vector3 deployPos = Vector3.zero;

            if (_deploySectorList.ContainsKey(deploySector))
            {
                deployPos = _deploySectorList[deploySector];
            }
            else
            {
                deployPos = _deploySectorList[DeploySector.TOP_CENTER];
            }

            float offsetX = HORIZONTAL_DISTANCE * 0.5f;
            deployPos.x += UnityEngine.Random.Range(-offsetX, offsetX);

            float random2 = UnityEngine.Random.Range(-random, random);
            deployPos.x = Mathf.Clamp(deployPos.x + random2, LEFT, RIGHT);

            return
            deployPos;
        }

        /// <summary>
        /// Drops the HUD reference, so currentRemainingTime falls back to 0.
        /// </summary>
        void OnDestroy()
        {
            _hadesMissionHud = null;
        }

        private void OnDisable()
        {
            _heroSelectionEffect = null;
        }

        /// <summary>
        /// Skills fire only for a deployed hero in skill input mode while the HUD skill button is
        /// pressed.
        /// </summary>
        protected override bool IsReadyToUseSkill()
        {
            if (myDeployedHero != null && myDeployedHero.isHeroSkillInputMode == true && myDeployedHero.isDeployed == true && _hadesMissionHud.isPressedSkillButton == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Allows a target only at or below the second-to-last entry of _deployablePosList, negated
        /// into world z. With [30, 30, 20, 10, 0], any z above -10 is refused; once the list has
        /// two or fewer entries every target is allowed, and a null list refuses all.
        /// </summary>
        protected override bool isUseSkill(Vector3 worldPos)
        {
            bool isUseSkill = false;

            if (_deployablePosList != null)
            {
                if (_deployablePosList.Count <= 2)
                {
                    isUseSkill = true;
                }
                else
                {
                    int index = _deployablePosList.Count - 1;
                    if (worldPos.z > -(_deployablePosList[index - 1]))
                    {
                        isUseSkill = false;
                    }
                    else
                    {
                        isUseSkill = true;
                    }
                }
            }

            return isUseSkill;
        }

        /// <summary>
        /// Checks the HUD cool time, that the hero is not dead, and the row limit (only while the
        /// list has more than one entry), then turns this controller's transform toward the target,
        /// fires the skill, leaves skill mode, shakes the camera once and starts the cool time.
        /// </summary>
        public override void UseSkill(Vector3 worldPos)
        {
            if (_hadesMissionHud.isEnableHeroSkill(myDeployedHero.id) == false)
            {
                return;
            }

            if (myDeployedHero.compHeroObject.fsm.currentState.stateId == HeroStateType.DEAD)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_SkillReject), 5f);
                return;
            }

            if (_deployablePosList.Count > 1)
            {
                if (isUseSkill(worldPos) == false)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_HeroSkillReject), 5f);
                    return;
                }
            }

            Vector3 offset = (Vector3)worldPos - this.transform.position;
            this.transform.rotation = Quaternion.LookRotation(offset);

            myDeployedHero.compHeroObject.UseActiveSkill(worldPos);

            myDeployedHero.isHeroSkillInputMode = false;
            Main.instance.quarterMapSubController.ShakeCamera(true, WrapMode.Once);

            _hadesMissionHud.RegisterHeroSkillCoolTime(myDeployedHero.id, myDeployedHero.currentHeroActiveSkillTable.coolTime);
        }

        /// <summary>
        /// Selects troop deployment of the given type without touching button highlight state.
        /// </summary>
        public override void SetDeployTroopType(TroopType troopType)
        {
            _toBeDeployProductType = ProductType.TROOP;
            _toBeDeployTroopType = troopType;
        }

        public bool isPressActiveButton
        {
            set
            {
                _hadesMissionHud.isPressedSkillButton = value;
            }
        }

        /// <summary>
        /// Refreshes button counts after every successful base deploy.
        /// </summary>
        protected override bool Deploy(Vector3 worldPos)
        {
            if (base.Deploy(worldPos))
            {
                UpdateTroopUI();

                return true;
            }
            return false;
        }

        /// <summary>
        /// 병력 장소 배치
        /// </summary>
        /// <param name="troopType"></param>
        /// <param name="isPresetTroop"></param>
        /// <returns></returns>
        protected override TroopObject DeployTroopObject(TroopType troopType, bool isPresetTroop)
        {
            // Takes one troop from the player's pool only while troopCounts shows stock, and
            // lowers the count only when a troop was actually returned; the deploy sound comes
            // from the level-1 table of the type.
            if (troopCounts[troopType] <= 0)      // 각 병력의 수가 0 일 경우 병력 배치를 하지 않음.
            {
                return null;
            }

            TroopObject troopObject = null;

            // 병력 장소일 경우 배치
            troopObject = myPlayerData.troopData.DeployTroopObject(troopType); // 여기서 군대 위치 지정

            if (troopObject == null)
                return null;

            troopCounts[troopType]--;   // 병력 장소에 병력 수 계산.

            TroopProductTable troopProductTable = TroopTable.instance.GetTroopProductTable(troopType, 1);
            if (troopProductTable != null)
            {
                if (Settings.instance.sound == true)
                {
                    AudioController.Play(troopProductTable.deploySoundId);
                }
            }

            return troopObject;
        }

        /// <summary>
        /// After a successful base deploy, tallies the deploy and first use, switches the HUD to
        /// the skill button, then recalculates the hero's stats and adds the mission's config
        /// bonuses; maxHp is set to the boosted hp so the hero starts at full health.
        /// </summary>
        public override bool DeployHero(Vector3 worldPos)
        {
            if (base.DeployHero(worldPos) == true)
            {
                if (myDeployedHero != null)
                {
                    if (_deployedHeroDic.ContainsKey(myDeployedHero.id))
                    {
                        _deployedHeroDic[myDeployedHero.id]++;
                    }
                    else
                    {
                        _deployedHeroDic.Add(myDeployedHero.id, 1);
                    }

                    if (_usedHeroDic.ContainsKey(myDeployedHero.id) == false)
                    {
                        _usedHeroDic.Add(myDeployedHero.id, 1);
                    }

                    _hadesMissionHud.ShowSkillButton(selectedHero.id, true);
                    _hadesMissionHud.ChangeActiveSkillButton(myDeployedHero);
                    _hadesMissionHud.ChangeHeroThumb(null);

                    // 해커에 의해 부정하게 HP 계산되지 않도록 서버에서 HP를 계산해줄 수 있도록 수정
                    myDeployedHero.CalculateHpDamageSpeed();
                    myDeployedHero.attackDamage += ConfigDataTable.instance.hadesMissionHeroDmgAdd;
                    myDeployedHero.hp += ConfigDataTable.instance.hadesMissionHeroHpAdd;
                    myDeployedHero.maxHp = myDeployedHero.hp;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Fever mode follows whether the player has an active battle fever coupon.
        /// </summary>
        public override bool IsFeverMode()
        {
            return myPlayerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.BATTLE_FEVER);
        }

        /// <summary>
        /// 플레이어 본진 callback 함수. 본진 파괴됨.
        /// </summary>
        /// <param name="destroyedObject"></param>
        public void OnDestroyMyBgObject(System.Object destroyedObject)
        {
            // Losing the player's TOWNHALL ends the battle as a loss; other player buildings have
            // no effect here.
            BgObject bgObject = destroyedObject as BgObject;

            if (bgObject.bgType == BgType.TOWNHALL)
            {
                _winBattle = false;
                _isDestroyMyTownhall = true;
                EndBattle(null);
            }
        }

        /// <summary>
        /// Hades 본진 callback함수, Hades 팩 효과연출 진행
        /// </summary>
        /// <param name="destroyedObject"></param>
        public void OnDestroyEnemyBgObject(System.Object destroyedObject)
        {
            // Rebuilds flow fields for remaining attackable objects except mission walls and dead
            // ones, then reacts by type: the mission townhall stops wave spawning and starts the
            // boss entrance; walls are rearranged; BgBuildersHut objects destroy the rest of their
            // line, release its line troops and open the deploy area one row further.
            BgObject bgObject = destroyedObject as BgObject;

            if (bgObject != null)
            {
                List<BgObject> bgObjects = _enemyPlayerData.bgData.GetAttackableBgObjects();
                for (int i = 0; i < bgObjects.Count; ++i)
                {
                    if (bgObjects[i].bgType == BgType.MISSIONWALL)
                    {
                        continue;
                    }

                    if (bgObjects[i] is IDestructible && (bgObjects[i] as IDestructible).isAlive == false)
                    {
                        continue;
                    }

                    if (bgObjects[i].compBgObject is CompBgTileObject)
                    {
                        (bgObjects[i].compBgObject as CompBgTileObject).AddFlowField();
                    }
                }

                if (_isDestroyHadesTownhall == true)
                {
                    // After the townhall fell, paths keep targeting its tile: (22, -10) becomes
                    // tile (44, 20).
                    Main.instance.quarterMapSubController.pathFinder.SetPotentialField(new IntVector2((int)(HADES_TOWNHALL_POS.x * 2f), (int)-(HADES_TOWNHALL_POS.z * 2f)));
                }

                if (bgObject.bgType == BgType.MISSIONTOWNHALL)
                {
                    // Hades 파괴, Hades Mission 종료
                    _isDestroyHadesTownhall = true;

                    Main.instance.quarterMapSubController.pathFinder.SetPotentialField(new IntVector2((int)(HADES_TOWNHALL_POS.x * 2f), (int)-(HADES_TOWNHALL_POS.z * 2f)));

                    if (_coroutineForDeployHadesTroopInterval != null)
                    {
                        StopCoroutine(_coroutineForDeployHadesTroopInterval);
                        _coroutineForDeployHadesTroopInterval = null;
                    }
                    StartCoroutine(EnterHadesMode());
                }
                else
                {
                    Main.instance.quarterMapSubController.pathFinder.SetPotentialField();
                    if (bgObject.bgType == BgType.WALL || bgObject.bgType == BgType.GUILDWALL)
                    {
                        ArrangeDestroyedWall(bgObject as BgWall);
                    }

                    if (bgObject is BgBuildersHut)
                    {
                        // The tile row identifies which line was hit; remaining live objects of
                        // that line are destructed with their death callback removed, so they do
                        // not come back into this handler.
                        int index = (bgObject as BgBuildersHut).tileCoord.y;
                        var bgObjectList = _enemyPlayerData.bgData.GetHadesMissionLineBgObject(bgObject as BgBuildersHut);
                        if (bgObjectList != null && bgObjectList.Count > 0)
                        {
                            // 파괴된 부쉰 건물 이펙트 제거
                            for (int i = 0; i < bgObjectList.Count; ++i)
                            {
                                if (bgObjectList[i].isAlive == true)
                                {
                                    bgObjectList[i].CallbackWhenDie = null;
                                    bgObjectList[i].Destruct();
                                }
                            }
                        }

                        int bgObjectIndex = 0;
                        // The row's index in the descending snapshot selects the line deploy
                        // table; a row not found leaves index 0.
                        for (int i = 0; i < _orgDeployablePosList.Count; ++i)
                        {
                            if (index == _orgDeployablePosList[i])
                            {
                                bgObjectIndex = i;
                                break;
                            }
                        }

                        DeployLineTroopObject(bgObjectList, _hadesMissionLineDeployTables[bgObjectIndex]);

                        // 배치 가능 공간을 뒤에서부터 제거
                        int lastIndex = 0;
                        // The snapshot row one step above the hit row (or the first row when the
                        // top line is hit) is removed once from the live list. With snapshot [30,
                        // 20, 10] and live [30, 30, 20, 10, 0], hitting row 20 removes one 30,
                        // leaving [30, 20, 10, 0].
                        for (int i = 0; i < _orgDeployablePosList.Count; ++i)
                        {
                            // 뒤에서부터 오브젝트 파괴
                            if (_orgDeployablePosList[i] == index)
                            {
                                if (i != 0)
                                {
                                    // 뒤에서부터 하나씩 파괴
                                    lastIndex = _orgDeployablePosList[i - 1];
                                }
                                else
                                {
                                    // 제일 앞에 Object를 파괴할 경우 0이 시작.
                                    lastIndex = _orgDeployablePosList[0];
                                }
                            }
                        }

                        // 실제 몹 배치 가능 공간이 설정저장된 리스트에서 해당 값 제거
                        for (int i = 0; i < _deployablePosList.Count; ++i)
                        {
                            if (_deployablePosList[i] == lastIndex)
                            {
                                _deployablePosList.RemoveAt(i);
                                break;
                            }
                        }

                        // Hades Mission 배틀 UI에서의 몹 배치 범위 수정
                        _enemyPlayerData.bgData.RefreshDeployable();

                        // UndeployableArea를 사용해 Hades Mission UI에서의 몹 배치 지도 표시 수정
                        UndeployableArea.instance.RepeatTileCanDeploy();
                    }
                }
            }
        }

        public override void OnDeathMyTroop(System.Object destroyedObject)
        {
            // Moves the troop's state machine to GAME_END, then for non-external troops counts the
            // loss and files it as aether or nectar by whether training costs aether, updating the
            // HUD revive label; the game-over check runs for every death.
            TroopObject troopObject = destroyedObject as TroopObject;

            if (troopObject.compTroopObject == null)
            {
                return;
            }

            troopObject.compTroopObject.fsm.PerformTransition(TroopTransitionType.GAME_END, true);

            // 레이드몹 제외.
            if (troopObject.isExternal == false)
            {
                _myDeadTroopCount++;
                AddDeadTroopObjectCount(troopObject.troopType, 1);

                // 에타가 배치되어 있으면 에타로 계산.
                if (troopObject.troopProductTable.trainAether > 0)
                {
                    AddDeadTroopObject(troopObject, true);

                    if (_deadAetherTroopCount.ContainsKey(troopObject.troopType))
                    {
                        _deadAetherTroopCount[troopObject.troopType]++;
                    }
                    else
                    {
                        _deadAetherTroopCount.Add(troopObject.troopType, 1);
                    }
                }
                // 아니면 NECTAR로 계산.
                else
                {
                    AddDeadTroopObject(troopObject, false);

                    if (_deadNectarTroopCount.ContainsKey(troopObject.troopType))
                    {
                        _deadNectarTroopCount[troopObject.troopType]++;
                    }
                    else
                    {
                        _deadNectarTroopCount.Add(troopObject.troopType, 1);
                    }
                }

                _hadesMissionHud.UpdateReviveTroopLabel(troopObject);
            }

            // 적당 승패를 판단할 수 없는 공성상황을 판단하는 코드
            CheckGameOverResourceAndDeadTroopHero();
        }

        /// <summary>
        /// Ends the battle as a loss and sets _isResourceLack when every troop is deployed and
        /// dead, every hero is deployed and dead, and the player's gems are below _smallestGem.
        /// </summary>
        public void CheckGameOverResourceAndDeadTroopHero()
        {
            // 듀란돌에서 user 가 자신의 인원을 다 배치하고 user 자신의 인원들이 전부 사라졌을 시 이를 체크해서 run battle 을 종료하는 코드
            if (myPlayerData.troopData.isAllTroopObjectsDeployed == true && myPlayerData.troopData.isAllDeployedTroopObjectsDead == true
                && myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count && myPlayerData.heroData.deadHeroObjectCount == myPlayerData.heroData.deployedHeroObjectCount
                && myPlayerData.basicData.gem < _smallestGem)
            {
                _winBattle = false;
                _isResourceLack = true;
                EndBattle(null);
            }
        }

        /// <summary>
        /// Counts the kill and returns the wave troop to the enemy pool so a later wave row can
        /// deploy it again.
        /// </summary>
        public override void OnDeathEnemyTroop(System.Object destroyedObject)
        {
            // 죽일 수 있는 적 부대 카운트를 업데이트.
            _enemyDeadTroopCount++;

            TroopObject baseTroopObject = destroyedObject as TroopObject;

            _enemyPlayerData.troopData.ReviveTroopObject(baseTroopObject.troopType, baseTroopObject);
        }

        /// <summary>
        /// Line troops only count toward kills; they are not returned to any pool.
        /// </summary>
        public void OnDeathEnemyLineTroop(System.Object destroyedObject)
        {
            // 죽일 수 있는 적 부대 카운트를 업데이트.
            _enemyDeadTroopCount++;
        }

        /// <summary>
        /// Villagers and builders are not created in this mode.
        /// </summary>
        protected override void CreateVillagers()
        {
        }

        protected override void CreateBuilders()
        {
        }

        /// <summary>
        /// Donation troops deployed here are marked external, so OnDeathMyTroop and
        /// RequestAttackResult leave them out of loss tallies and the deployed troop report.
        /// </summary>
        protected override List<TroopObject> DeployTroopObjectInDonation(bool isPresetTroop)
        {
            var deployTroops = base.DeployTroopObjectInDonation(isPresetTroop);
            for (int i = 0; i < deployTroops.Count; ++i)
            {
                if (deployTroops[i] != null)
                {
                    deployTroops[i].isExternal = true;
                }
            }

            return deployTroops;
        }

        /// <summary>
        /// 부대가 죽었을 시 callback으로 불려지는 함수.
        /// </summary>
        /// <param name="troopObject"></param>
        public void AddDeadTroopObject(TroopObject troopObject, bool isAetherTroop)
        {
            // Files the instance under its type in the aether or nectar list, creating the list on
            // first use.
            if (isAetherTroop)
            {
                if (_deadAetherTroopObjects.ContainsKey(troopObject.troopType))
                {
                    List<TroopObject> troopObjectList = _deadAetherTroopObjects[troopObject.troopType];
                    troopObjectList.Add(troopObject);
                }
                else
                {
                    List<TroopObject> troopObjectList = new List<TroopObject>();
                    troopObjectList.Add(troopObject);
                    _deadAetherTroopObjects.Add(troopObject.troopType, troopObjectList);
                }
            }
            else
            {
                if (_deadNectarTroopObjects.ContainsKey(troopObject.troopType))
                {
                    List<TroopObject> troopObjectList = _deadNectarTroopObjects[troopObject.troopType];
                    troopObjectList.Add(troopObject);
                }
                else
                {
                    List<TroopObject> troopObjectList = new List<TroopObject>();
                    troopObjectList.Add(troopObject);
                    _deadNectarTroopObjects.Add(troopObject.troopType, troopObjectList);
                }
            }
        }

        /// <summary>
        /// Adds to the all-deaths tally that the payload reports as deadTroop.
        /// </summary>
        public void AddDeadTroopObjectCount(TroopType troopType, int count)
        {
            if (_deadAllTroopDic.ContainsKey(troopType))
            {
                _deadAllTroopDic[troopType] += count;
            }
            else
            {
                _deadAllTroopDic.Add(troopType, count);
            }
        }

        /// <summary>
        /// Revivals while either gem flag is set go to reviveTroopByGem, others to reviveTroop;
        /// reviving 3 troops of one type with isUseNectarToGem set adds 3 to the gem tally only.
        /// </summary>
        public void AddReviveTroopObjectCount(TroopType troopType, int count)
        {
            // 유료 재화로 부활하는 경우
            if (isUseAetherToGem == true || isUseNectarToGem == true)
            {
                if (_reviveTroopByGemDic.ContainsKey(troopType))
                {
                    _reviveTroopByGemDic[troopType] += count;
                }
                else
                {
                    _reviveTroopByGemDic.Add(troopType, count);
                }
            }
            // 화면 구석에 있는 부활 버튼으로 부활하는 경우
            else
            {
                if (_reviveAllTroopDic.ContainsKey(troopType))
                {
                    _reviveAllTroopDic[troopType] += count;
                }
                else
                {
                    _reviveAllTroopDic.Add(troopType, count);
                }
            }
        }

        /// <summary>
        /// 부대 배치 가능 리스트에 재 추가
        /// </summary>
        /// <param name="isAetherTroop"></param>
        public void ReviveTroopObject(bool isAetherTroop)
        {
            // 에타
            if (isAetherTroop)
            {
                // Drains one currency group: each type's revival count is recorded, each instance
                // is reset and handed back to the player's troop pool, and the group is cleared.
                // troopCounts is not changed here; the ReviveTroop...All methods do that.
                foreach (KeyValuePair<TroopType, List<TroopObject>> kvp in _deadAetherTroopObjects)
                {
                    TroopType troopType = kvp.Key;
                    TroopObject troopObject = null;
                    int troopCount = kvp.Value.Count;

                    AddReviveTroopObjectCount(troopType, troopCount);

                    for (int i = 0; i < troopCount; ++i)
                    {
                        troopObject = kvp.Value[i];
                        troopObject.ResetGamePlayData();
                        myPlayerData.troopData.ReviveTroopObject(troopType, troopObject);
                    }
                }

                _deadAetherTroopObjects.Clear();
            }
            // 요정
            else
            {
                foreach (KeyValuePair<TroopType, List<TroopObject>> kvp in _deadNectarTroopObjects)
                {
                    TroopType troopType = kvp.Key;
                    TroopObject troopObject = null;
                    int troopCount = kvp.Value.Count;

                    AddReviveTroopObjectCount(troopType, troopCount);

                    for (int i = 0; i < troopCount; ++i)
                    {
                        troopObject = kvp.Value[i];
                        troopObject.ResetGamePlayData();
                        myPlayerData.troopData.ReviveTroopObject(troopType, troopObject);
                    }
                }

                _deadNectarTroopObjects.Clear();
            }
        }

        /// <summary>
        /// Sums hadesMissionReviveCost over the dead troops of each group; three dead aether troops
        /// at cost 20 give aether 60, and nectar is summed the same way.
        /// </summary>
        public void CalculateReviveTroopCost(out int nectar, out int aether)
        {
            aether = 0;
            nectar = 0;

            foreach (KeyValuePair<TroopType, List<TroopObject>> kvp in _deadAetherTroopObjects)
            {
                for (int i = 0; i < kvp.Value.Count; ++i)
                {
                    aether += kvp.Value[i].troopProductTable.hadesMissionReviveCost;
                }
            }

            foreach (KeyValuePair<TroopType, List<TroopObject>> kvp in _deadNectarTroopObjects)
            {
                for (int i = 0; i < kvp.Value.Count; ++i)
                {
                    nectar += kvp.Value[i].troopProductTable.hadesMissionReviveCost;
                }
            }
        }

        /// <summary>
        /// Returns the number of dead nectar-group troops of the type, or 0 when the type has no
        /// entry.
        /// </summary>
        public int GetDeadTroopObjectCount(TroopType troopType)
        {
            if (_deadNectarTroopObjects.ContainsKey(troopType))
            {
                List<TroopObject> troopObjectList = _deadNectarTroopObjects[troopType];
                return troopObjectList.Count;
            }

            return 0;
        }

        /// <summary>
        /// 에타, 요정인 모든 TroopObjects return
        /// </summary>
        /// <returns></returns>
        public Dictionary<TroopType, List<TroopObject>> GetDeadTroopObjectAllList()
        {
            // Copies the nectar map and adds aether types not already present, so a type in both
            // maps returns only its nectar list; the lists are shared with the originals, not
            // copied.
            Dictionary<TroopType, List<TroopObject>> troopObjectsByTypeDic = new Dictionary<TroopType, List<TroopObject>>(_deadNectarTroopObjects);

            foreach (KeyValuePair<TroopType, List<TroopObject>> kvp in _deadAetherTroopObjects)
            {
                if (troopObjectsByTypeDic.ContainsKey(kvp.Key) == false)
                {
                    troopObjectsByTypeDic.Add(kvp.Key, kvp.Value);
                }
            }

            return troopObjectsByTypeDic;
        }

        /// <summary>
        /// 요정 부활
        /// </summary>
        public void ReviveTroopNetarAll()
        {
            // Revives the nectar group, adds its dead counts back to troopCounts for types that
            // already have an entry there, clears those counts and refreshes the buttons.
            ReviveTroopObject(false);

            foreach (KeyValuePair<TroopType, int> kvp in _deadNectarTroopCount)
            {
                if (troopCounts.ContainsKey(kvp.Key))
                {
                    troopCounts[kvp.Key] += kvp.Value;
                }
            }

            _deadNectarTroopCount.Clear();

            UpdateTroopUI();
        }

        /// <summary>
        /// 에타 부활
        /// </summary>
        public void ReviveTroopAetherAll()
        {
            // Aether counterpart of ReviveTroopNetarAll.
            ReviveTroopObject(true);

            foreach (KeyValuePair<TroopType, int> kvp in _deadAetherTroopCount)
            {
                if (troopCounts.ContainsKey(kvp.Key))
                {
                    troopCounts[kvp.Key] += kvp.Value;
                }
            }

            _deadAetherTroopCount.Clear();

            UpdateTroopUI();
        }

        /// <summary>
        /// Used by ContinueMission: revives both groups, clears the report tallies so the next
        /// payload covers only the new segment, and empties the deployed troop list.
        /// </summary>
        private void ReviveAllTroop()
        {
            ReviveTroopNetarAll();
            ReviveTroopAetherAll();

            _reviveAllTroopDic.Clear();
            _deadAllTroopDic.Clear();
            _reviveTroopByGemDic.Clear();

            myPlayerData.troopData.deployedTroopObjects.Clear();
        }

        /// <summary>
        /// Marks the death on the hero's button by recording it, dropping its skill cool time and
        /// showing the revive option, then runs the game-over check; a hero without a matching
        /// button is not recorded.
        /// </summary>
        public void OnDeathMyHero(System.Object destroyedObject)
        {
            HeroObject heroObject = destroyedObject as HeroObject;
            foreach (AttackDeployButton attackDeployButton in _heroDeployButton)
            {
                if (attackDeployButton.currentHeroObject != null && attackDeployButton.currentHeroObject.id == heroObject.id)
                {
                    AddDeadHeroObject(heroObject.id);
                    _hadesMissionHud.RemoveheroSkillCoolTime(heroObject.id);
                    attackDeployButton.ShowHeroRevivalButton();
                    break;
                }
            }

            CheckGameOverResourceAndDeadTroopHero();
        }

        /// <summary>
        /// Only the boss's death wins the battle; other enemy hero deaths are ignored.
        /// </summary>
        public void OnDeathEnemyHero(System.Object destroyedObject)
        {
            BaseHeroObject heroObject = destroyedObject as BaseHeroObject;
            if (_hadesHeroObject != null && _hadesHeroObject.id == heroObject.id)
            {
                _winBattle = true;
                EndBattle(null);
            }
        }

        protected override Hud GetHud()
        {
            return _hadesMissionHud;
        }

        private HadesMissionHud _hadesMissionHud;

        bool _isDestroyMyTownhall = false;

        private bool _isTimeOver = false;
        private bool _isResourceLack = false;
        /// <summary>
        /// Activates the mission HUD and its resource bars, creates hero buttons before troop
        /// buttons, sorts them, preselects the first hero (or the first troop when there are no
        /// heroes), prepares the hidden selection ring and parks the line cube at z -1000.
        /// </summary>
        private void InitUI()
        {
            _winBattle = false;
            NguiController.instance.ActivateHud(NguiController.HudType.HadesMission);
            _hadesMissionHud = NguiController.instance.hadesMissionHud.GetComponent<HadesMissionHud>();
            _hadesMissionHud.onInitFinishedHandler = OnInitFinish;
            _hadesMissionHud.InitUI(_goldCapacity, _nectarCapacity, _aetherCapacity);

            CreateHeroDeployButtonUI();
            CreateTroopDeployButtonUI();
            UpdateTroopUI();

            // UI Deploy버튼 sprite 정렬
            _hadesMissionHud.SortAttackDeploybuttons();

            // 전투 시작 시 첫번째 버튼이 선택 되도록..
            // 버튼이 있는 경우에만 배치
            if (heroObjectsInHeroTemple.Count > 0)
            {
                _heroDeployButton.ElementAt(0).Process();
            }
            else if (_troopDeployButtons.Count > 0)
            {
                _troopDeployButtons.ElementAt(0).Value.Process();
            }

            if (string.IsNullOrEmpty(heroSelectionPrefabRes) == false)
            {
                _heroSelectionEffect = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(heroSelectionPrefabRes), Vector3.zero, Quaternion.identity) as GameObject;
                if (_heroSelectionEffect != null)
                {
                    _heroSelectionEffect.SetActive(false);
                }
            }

            if (_cube != null)
            {
                lineY = -1000f;
                _cube.transform.position = new Vector3(0f, 0f, lineY);
            }
        }

        private void OnInitFinish()
        {
        }

        private Dictionary<TroopType, AttackDeployButton> _troopDeployButtons = new Dictionary<TroopType, AttackDeployButton>();

        /// <summary>
        /// Rebuilds troop buttons from troopCounts; a DONATION entry with count 1 shows the guild
        /// hall level, others their troop level. Only non-null buttons are kept and counted for
        /// layout.
        /// </summary>
        private void CreateTroopDeployButtonUI()
        {
            _troopDeployButtons.Clear();
            _hadesMissionHud.RemoveButtons();

            int buttonCount = 0;

            foreach (KeyValuePair<TroopType, int> kvp in troopCounts)
            {
                AttackDeployButton attackDeployButton = null;

                if (kvp.Key == TroopType.DONATION && kvp.Value == 1)
                {
                    attackDeployButton = _hadesMissionHud.CreateDeployButton(kvp.Key, kvp.Value, _guildhallLevel, false);
                }
                else
                {
                    attackDeployButton = _hadesMissionHud.CreateDeployButton(kvp.Key, kvp.Value, troopLevels[kvp.Key], false);
                }

                if (attackDeployButton != null)
                {
                    buttonCount += 1;
                    _troopDeployButtons.Add(kvp.Key, attackDeployButton);
                    attackDeployButton.isPressed = false;
                }
            }

            _hadesMissionHud.ArrangeDeployButtons(buttonCount);
        }

        private List<AttackDeployButton> _heroDeployButton = new List<AttackDeployButton>();

        /// <summary>
        /// One button per hero in the temple list, created in list order.
        /// </summary>
        private void CreateHeroDeployButtonUI()
        {
            int heroCount = heroObjectsInHeroTemple.Count;
            _heroDeployButton = new List<AttackDeployButton>();
            for (int i = 0; i < heroCount; ++i)
            {
                AttackDeployButton attackDeployButton = _hadesMissionHud.CreateHeroDeployButton(i, false, heroObjectsInHeroTemple[i]);
                _heroDeployButton.Add(attackDeployButton);
            }
        }

        /// <summary>
        /// Pushes the current troopCounts into existing buttons; types without a button are
        /// skipped.
        /// </summary>
        private void UpdateTroopUI()
        {
            foreach (KeyValuePair<TroopType, int> kvp in troopCounts)
            {
                AttackDeployButton attackDeployButton;
                if (_troopDeployButtons.TryGetValue(kvp.Key, out attackDeployButton))
                {
                    attackDeployButton.UpdateTroopCount(kvp.Value);
                }
            }
        }

        /// <summary>
        /// Highlights only the chosen troop button. For HERO it unpresses other hero buttons, moves
        /// the selection ring and selects HERO deployment while isHeroDeployed is false; otherwise
        /// the troop type is cleared and the product stays HERO only if some hero is still
        /// undeployed. For a troop it unpresses heroes and selects it only if deployable stock
        /// remains.
        /// </summary>
        public void OnDeployButtonClick(TroopType selectedButtonTroopType, bool isSelectedPresetTroop)
        {
            // NGUI에서 UI버튼만 클릭할 때 active skill mode 를 끄는 코드
            // 근데 NGUI CLICK 이벤트가 이것을 침범해서 별로 사용되지 않는 코드임
            if (myDeployedHero != null && selectedButtonTroopType != TroopType.NONE)
            {
                myDeployedHero.isHeroSkillInputMode = false;
            }

            foreach (AttackDeployButton attackDeployButton in _troopDeployButtons.Values)
            {
                if (attackDeployButton.deployTroopType == selectedButtonTroopType)
                {
                    attackDeployButton.isPressed = true;
                }
                else
                {
                    attackDeployButton.isPressed = false;
                }
            }

            if (selectedButtonTroopType == TroopType.HERO)
            {
                int heroCount = heroObjectsInHeroTemple.Count;
                for (int i = 0; i < heroCount; ++i)
                {
                    if (_hadesMissionHud.heroDeployButtons[i].currentHeroObject != selectedHero)
                    {
                        _hadesMissionHud.heroDeployButtons[i].isPressed = false;
                    }
                }

                if (_heroSelectionEffect != null)
                {
                    if (selectedHero.isAlive == true)
                    {
                        SetHeroSelectEffect(selectedHero, true);
                    }
                    else
                    {
                        SetHeroSelectEffect(null, false);
                    }
                }

                if (isHeroDeployed == false)
                {
                    _toBeDeployTroopType = TroopType.HERO;
                    _selectedButtonTroopType = TroopType.HERO;
                    _toBeDeployProductType = ProductType.HERO;
                }
                else
                {
                    _toBeDeployTroopType = TroopType.NONE;
                    _selectedButtonTroopType = TroopType.NONE;

                    bool heroDeadFlag = true;
                    foreach (var hero in heroObjectsInHeroTemple)
                    {
                        if (hero.isDeployed == false)
                        {
                            heroDeadFlag = false;
                            break;
                        }
                    }

                    // 모든 영웅이 배치완료되면 보유중인 영웅을 배치할 수 없음
                    if (heroDeadFlag == true)
                    {
                        _toBeDeployProductType = ProductType.NONE;
                    }
                    else
                    {
                        _toBeDeployProductType = ProductType.HERO;
                    }
                }
            }
            else
            {
                int heroCount = heroObjectsInHeroTemple.Count;
                for (int i = 0; i < heroCount; ++i)
                {
                    _heroDeployButton[i].isPressed = false;
                }

                int num = GetDeployableTroopObjectCount(selectedButtonTroopType, isSelectedPresetTroop);
                if (num > 0)
                {
                    _selectedButtonTroopType = selectedButtonTroopType;
                    _toBeDeployProductType = ProductType.TROOP;
                    _toBeDeployTroopType = selectedButtonTroopType;
                }
                else
                {
                    _selectedButtonTroopType = TroopType.NONE;
                    _toBeDeployProductType = ProductType.NONE;
                    _toBeDeployTroopType = TroopType.NONE;
                }
            }
        }

        /// <summary>
        /// Creates the ring on demand; on deactivate it just hides it, otherwise it moves it to the
        /// hero at unit scale, shows it only for a deployed hero and, when the hero's object is
        /// active, parents it there and starts a coroutine that keeps it unrotated.
        /// </summary>
        public override void SetHeroSelectEffect(HeroObject selectedHero, bool activate)
        {
            if (_heroSelectionEffect == null && string.IsNullOrEmpty(heroSelectionPrefabRes) == false)
            {
                _heroSelectionEffect = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(heroSelectionPrefabRes), Vector3.zero, Quaternion.identity) as GameObject;
                if (_heroSelectionEffect != null)
                {
                    _heroSelectionEffect.SetActive(false);
                }
                else
                {
                    return;
                }
            }

            if (activate == false)
            {
                _heroSelectionEffect.SetActive(false);
                return;
            }

            if (selectedHero == null)
            {
                return;
            }

            _heroSelectionEffect.transform.position = selectedHero.position;
            _heroSelectionEffect.transform.localScale = Vector3.one;

            if (selectedHero.isDeployed == true)
            {
                _heroSelectionEffect.SetActive(true);
            }
            else
            {
                _heroSelectionEffect.SetActive(false);
            }

            if (selectedHero.compHeroObject != null && selectedHero.compHeroObject.gameObject.activeSelf == true)
            {
                _heroSelectionEffect.transform.parent = selectedHero.compHeroObject.transform;
                selectedHero.compHeroObject.StartCoroutine(HeroSelectionEffectFixedRotation());
            }
        }

        /// <summary>
        /// Runs on the hero's component each frame until the ring is hidden or destroyed,
        /// cancelling the rotation inherited from the hero.
        /// </summary>
        private IEnumerator HeroSelectionEffectFixedRotation()
        {
            while (_heroSelectionEffect != null && _heroSelectionEffect.activeSelf == true)
            {
                _heroSelectionEffect.transform.rotation = Quaternion.identity;
                yield return null;
            }
        }

        private void DestroyHeroSelectionEffect()
        {
            if (_heroSelectionEffect != null)
            {
                GameObject.Destroy(_heroSelectionEffect);
            }
        }

        GameObject _cube;
        public GameObject cube;
        float lineY = -1000f;

        /// <summary>
        /// Spends only when the full amount is available; otherwise nothing is taken and false is
        /// returned, e.g. 300 aether against a total of 250 fails.
        /// </summary>
        public bool SpendAether(int aether)
        {
            if (totalAether >= aether)
            {
                totalAether -= aether;
                return true;
            }

            return false;
        }

        public bool SpendNectar(int nectar)
        {
            if (totalNectar >= nectar)
            {
                totalNectar -= nectar;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds plunder gained since the last call and caps at capacity, recording the excess.
        /// Example: previous plunder 100, now 130, total 980, capacity 1000: the sum 1010 exceeds
        /// by 10, so overflow gains 10 and the total becomes 1000.
        /// </summary>
        public void UpdateResource()
        {
            int aether = _enemyPlayerData.bgData.totalPlunderedAether;
            if (aether != _prevPlunderedAether)
            {
                if (aether - _prevPlunderedAether + totalAether > _aetherCapacity)
                {
                    resourceOverflowAether += (aether - _prevPlunderedAether + totalAether) - _aetherCapacity;
                }
                totalAether = Mathf.Min(aether - _prevPlunderedAether + totalAether, _aetherCapacity);
                _prevPlunderedAether = aether;
            }
        }

        /// <summary>
        /// Creates the marker cube on first use, then eases lineY toward the reported line: the
        /// player's side only moves it up, the enemy's only down. From -1000 toward 5 with a 0.02 s
        /// frame: -1000 + 1005 × 0.02 = -979.9.
        /// </summary>
        public void SetLine(bool isMine, float line)
        {
            if (_cube == null)
            {
                _cube = GameObject.Instantiate(cube);
            }

            if (isMine)
            {
                if (line > lineY)
                {
                    lineY = Mathf.Lerp(lineY, line, Time.deltaTime);
                }
            }
            else
            {
                if (line < lineY)
                {
                    lineY = Mathf.Lerp(lineY, line, Time.deltaTime);
                }
            }

            _cube.transform.position = new Vector3(24f, -2f, lineY);
        }

        /// <summary>
        /// Shows the boss dialogue and waits until the HUD reports that it has finished.
        /// </summary>
        private IEnumerator ShowHadesTalking()
        {
            _hadesMissionHud.ShowHadesMissionTalking();
            while (_hadesMissionHud.isEndTalking == false)
            {
                // REDMINE 13233 : 음성 대사 후 빠져나오기로 튕김 현상 수정
                yield return null;
            }
        }

        /// <summary>
        /// Each camera pan waits as long as its tween, so intro steps do not overlap.
        /// </summary>
        private IEnumerator MoveToHadesPosition()
        {
            Main.instance.quarterMapSubController.TweenPan(_hadesHeroObjectPos, 1.5f);
            yield return new WaitForSeconds(1.5f);
        }

        /// <summary>
        /// Starts the battle clock during the intro and plays the boss action animation before
        /// continuing.
        /// </summary>
        private IEnumerator StartHadesAttack()
        {
            EnterAttackMode();

            if (Settings.instance.sound == true)
            {
                AudioController.Play("DeployHades1");
            }
            _hadesHeroObject.compHeroObject.ChangeAnimation("Action", true);

            yield return new WaitForSeconds(1.5f);
        }

        /// <summary>
        /// Pans back to the player's townhall, then hides the HUD.
        /// </summary>
        private IEnumerator MoveToPlayerTownHall()
        {
            Main.instance.quarterMapSubController.TweenPan(_myTownHallPos, 1.5f);
            yield return new WaitForSeconds(1.5f);

            _hadesMissionHud.HideHud();
        }

        /// <summary>
        /// Boss entrance after the mission townhall falls: stop auto deploy and the clock, hide the
        /// line cube, pause, move the boss far off the map, zoom and pan to the townhall, shake for
        /// 3 s, place the boss at HADES_TOWNHALL_POS, then after half a second set it idle, unpause
        /// and restart the clock. It stops early if the battle ended during the pans.
        /// </summary>
        private IEnumerator EnterHadesMode()
        {
            // 히든던전의 본진을 깎기 시작하자마자 히어로부터 타격하여 미션 실패하는 문제를 수정하기 위해 방어코드 추가
            if (_hadesHeroObject == null)
            {
                yield break;
            }

            _isAutoDeployMode = false;

            _hadesMissionHud.StopBattleTime();
            _cube.SetActive(false);
            yield return StartCoroutine(Pause(true));

            // 히어로 숨김
            _hadesHeroObject.transformHero.position = new Vector3(-1000, 0, -1000);

            Main.instance.quarterMapSubController.TweenZoom(10f, 0.5f);
            yield return new WaitForSeconds(0.6f);

            Main.instance.quarterMapSubController.TweenPan(HADES_TOWNHALL_POS, 1f);
            yield return new WaitForSeconds(1f);

            if (isEndBattle == true)
                yield break;

            Main.instance.quarterMapSubController.ShakeCamera(true, WrapMode.Loop);
            yield return new WaitForSeconds(3f);
            Main.instance.quarterMapSubController.ShakeCamera(false, WrapMode.Once);

            // 히어로 HADES_TOWNHALL_POS에 생성
            _hadesHeroObject.transformHero.position = HADES_TOWNHALL_POS;

            if (Settings.instance.sound == true)
            {
                AudioController.Play("DeployHades2");
            }

            if (isEndBattle == true)
                yield break;

            yield return new WaitForSeconds(0.5f);

            // 대기 상태
            _hadesHeroObject.compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
            yield return StartCoroutine(Pause(false));
            _hadesMissionHud.StartBattleTime();
        }

        /// <summary>
        /// Goes straight to the exit coroutine, without the timer clearing that Exit does first.
        /// </summary>
        public override void Close()
        {
            StartCoroutine(ExitInterval());
        }

        /// <summary>
        /// Takes the first boss hero of the enemy data, creates it at the map's boss position with
        /// OnDeathEnemyHero, marks it deployed and scales it threefold.
        /// </summary>
        private void CreateBoss()
        {
            foreach (BossHeroObject heroObject in _enemyPlayerData.heroData.bossHeroObjects)
            {
                _hadesHeroObject = heroObject;
                break;
            }

            Vector3 pos = Main.instance.quarterMapSubController.hadesPos;
            _hadesHeroObject.CreateHeroGo(pos, false, OnDeathEnemyHero);
            _hadesHeroObject.heroData.DeployHero(_hadesHeroObject);
            _hadesHeroObject.compHeroObject.transform.localScale = Vector3.one * 3f;
        }

        /// <summary>
        /// Destroys the boss's skills and object and clears the reference, so later hadesHpRate
        /// reads return 0.
        /// </summary>
        private void DestroyBoss()
        {
            if (_hadesHeroObject.compHeroObject != null)
            {
                _hadesHeroObject.compHeroObject.DestroyAllSkill(true);
            }
            _hadesHeroObject.DestroyHeroGo();
            _hadesHeroObject = null;
        }

        private int _prevHadesFaceIndex = 0;
        /// <summary>
        /// Picks a face from base destruction before the townhall falls (under 50% gives 0, 50 to
        /// 99 gives 1) and from boss HP after it (50 and up gives 2, 25 to 49 gives 3, below 25
        /// gives 4); the HUD is told only when the index changes.
        /// </summary>
        private void UpdateHadesFace()
        {
            int faceIndex = 0;
            if (_isDestroyHadesTownhall == false)
            {
                if (myPlayerData.enemyPlayerData.bgData.destroyedRate < 50)
                {
                    faceIndex = 0;
                }
                else if (myPlayerData.enemyPlayerData.bgData.destroyedRate < 100)
                {
                    faceIndex = 1;
                }
            }
            else
            {
                if (_hadesHeroObject != null)
                {
                    int hpRate = _hadesHeroObject.HpRate;

                    if (hpRate > 49)
                    {
                        faceIndex = 2;
                    }
                    else if (hpRate > 24)
                    {
                        faceIndex = 3;
                    }
                    else
                    {
                        faceIndex = 4;
                    }
                }
            }

            if (_prevHadesFaceIndex != faceIndex)
            {
                _prevHadesFaceIndex = faceIndex;
                StartCoroutine(_hadesMissionHud.UpdateHadesFace(faceIndex, 1f));
            }
        }
    }
}
