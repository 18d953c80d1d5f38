/*
 * Holds one guild's client-side state: it is filled from server dictionaries and then changed
 * locally. DeserializeGuildInfo reads the main guild payload, which covers the profile, members,
 * guild-town resources, buffs, guardian heroes and war status. DeserializeBattlefieldInfo,
 * DeserializeBattlefieldForts and DeserializeBattlefieldProtectors fill the war-field view. The
 * info readers overwrite a field only when its key is present, but they always rebuild the master
 * and member lists, and the fort and protector readers always rebuild their lists. The Add and Use
 * methods change guild star, gem, gold and nectar in memory; spending needs a master and is
 * refused with a localized message when the balance is short. Guardian placement is kept twice: a
 * working map changed by SetGuardianPlaceInfo, and a snapshot taken by SaveGuardianPlaceInfo or on
 * load. isPlacedInfoChanged compares the two, and RevertGuardianPlaceInfo copies the snapshot back
 * into the working map.
 */
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.J;
using UnityEngine;

namespace Player.Guild
{
    /// <summary>
    /// 길드 데이터.
    /// </summary>
    public class GuildData : BaseData
    {
        /// <summary>
        /// Active buffs are keyed by troop type, so at most one buff per troop type is held.
        /// SetBuffDataFromGuildBuffTable replaces an existing entry, while both deserialization
        /// paths keep the first id they meet for a type.
        /// </summary>
        private Dictionary<Player.Troop.TroopType, GuildBuffTable> _activeBuffList = new Dictionary<Player.Troop.TroopType, GuildBuffTable>();
        /// <summary>
        /// Public and rebuilt as a whole by DeserializeBattlefieldForts; each entry's isEnemy flag
        /// is decided against this object's guildUid at load time.
        /// </summary>
        public List<GuildFortInfo> fortInfoList = new List<GuildFortInfo>();
        /// <summary>
        /// Rebuilt as a whole by DeserializeBattlefieldProtectors; IsFortLocked reads its slots and
        /// destroyedRate values to decide whether a fort still holds.
        /// </summary>
        public List<GuildProtectorInfo> protectorInfoList = new List<GuildProtectorInfo>();
        /// <summary>
        /// Cache behind guildStarCapacity. It keeps its last computed value whenever the getter
        /// cannot look up a table, so it reads 0 until a positive townhall level has been resolved.
        /// </summary>
        private int _guildStarCapacity = 0;
        //! 수호 HERO 데이터 List
        private Dictionary<string, GuardianInfo> _guardianList = new Dictionary<string, GuardianInfo>();
        //! 수호 HERO 배치정보 List - key: 거점 ID, value: [key:방어큐번호,value:UID]
        private Dictionary<string, Dictionary<string, string>> _guardianPlaceInfoList = new Dictionary<string, Dictionary<string, string>>();
        //! 수호 HERO 배치정보 저장 List - key: 거점 ID, value: [key:방어큐번호,value:UID]
        private Dictionary<string, Dictionary<string, string>> _tempGuardianPlaceInfoList = new Dictionary<string, Dictionary<string, string>>();
        //! 수호 HERO 최대 보유 가능 수량
        private int _maxGuardianCount = 0;

        /// <summary>
        /// 길드 데이터의 생성자.
        /// </summary>
        /// <param name="playerData">플레이어 데이터.</param>
        public GuildData(PlayerData playerData)
        {
            // Each Use method reads playerData.basicData.isMaster, so the player data passed here
            // must be non-null before any spend call.
            this.playerData = playerData;
            version = 100;
        }

        /// <summary>
        /// 길드의 고유번호.
        /// </summary>
        public long guildUid { get; set; }
        /// <summary>
        /// 길드의 이름.
        /// </summary>
        public string guildName { get; private set; }
        /// <summary>
        /// 길드 이름 변경 가능 시간.
        /// </summary>
        public long changeTimeGuildName { get; private set; }
        /// <summary>
        /// 길드의 랭킹.
        /// </summary>
        public int guildRank { get; private set; }
        /// <summary>
        /// 길드의 설명.
        /// </summary>
        public string guildDesc { get; set; }
        /// <summary>
        /// 길드의 가입형식 타입.
        /// </summary>
        public GuildType guildType { get; set; }
        /// <summary>
        /// 길드 타운홀의 레벨.
        /// </summary>
        public int guildTownhallLevel { get; set; }
        /// <summary>
        /// 길드의 심볼 텍스쳐 아이디
        /// </summary>
        public string guildTextureId
        {
            get;
            set;
        }

        /// <summary>
        /// Resolves the symbol id through the social logo table on every read. It yields null when
        /// the id is null or empty or has no table entry, so callers need their own fallback image.
        /// </summary>
        public Texture2D guildSymbolTexture
        {
            get
            {
                if (string.IsNullOrEmpty(guildTextureId))
                    return null;

                Player.Social.GuildLogoTable table = null;
                Player.Social.SocialTable.instance.guildLogoTables.TryGetValue(guildTextureId, out table);
                if (table != null)
                    return table.logoTexture;

                return null;
            }
        }
        /// <summary>
        /// 가입에 필요한 트로피.
        /// </summary>
        public int requiredTrophy { get; set; }
        
        /// <summary>
        /// 길드 회원의 트로피 합.
        /// </summary>
        public int totalTrophy { get; private set; }
        /// <summary>
        /// 길드 회원의 총 숫자.
        /// </summary>
        public int memberCount { get; private set; }
        
        /// <summary>
        /// 길드의 유저 정보 리스트.
        /// </summary>
        public List<GuildUserInfo> memberList { get; private set; }
        /// <summary>
        /// master 등급 멤버의 uid 리스트.
        /// </summary>
        public List<long> masterList { get; private set; }

        /// <summary>
        /// 길드의 활성화 되어있는 버프 데이터.
        /// </summary>
        public List<GuildBuffTable> activeBuffList { get { return _activeBuffList.Values.ToList(); } }
        /// <summary>
        /// Counts the dictionary directly, unlike activeBuffList, which builds a new List from the
        /// values on every read; the buff tables inside that list are the same objects held here.
        /// </summary>
        public int activeBuffCount { get { return (_activeBuffList == null) ? 0 : _activeBuffList.Count; } }

        public bool isMyGuild
        {
            // Compares the logged-in player's guild uid with this object's uid, so one class
            // serves both the player's own guild and other guilds. The answer can change once a
            // deserializer assigns guildUid.
            get { return RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid == this.guildUid; }
        }

        /// <summary>
        /// 길드 스타.
        /// </summary>
        public int guildStar { get; private set; }
        /// <summary>
        /// 젬으로 길드 스타를 교환한 양.
        /// </summary>
        public int guildStarExchangedByGem { get; set; }
        /// <summary>
        /// 길드 스타 수용량.
        /// </summary>
        public int guildStarCapacity {
            get
            {
                // Recomputes only for a positive townhall level; otherwise the cached value is
                // returned unchanged. Example: level 3 resolves to that row's capacity, and if the
                // level later drops to 0, reads keep returning the level-3 capacity.
                if (guildTownhallLevel > 0)
                {
                    List<Bg.BgProductTable> bgSearchTables = Bg.BgTable.instance.bgProductTablesForSearch[Bg.BgType.GUILDTOWNHALL];

                    if (bgSearchTables != null)
                    {
                        // Reset before the scan so that a level with no matching row yields 0
                        // instead of the previous level's capacity.
                        _guildStarCapacity = 0;

                        foreach (Bg.BgProductTable table in bgSearchTables)
                        {
                            if (table.level == guildTownhallLevel)
                            {
                                _guildStarCapacity = table.capacity;
                                // Stops at the first row whose level matches; later rows with the
                                // same level are never read.
                                break;
                            }
                        }
                    }
                }

                return _guildStarCapacity;
            }
        }
        /// <summary>
        /// 길드의 보유 젬.
        /// </summary>
        public int guildGem { get; private set; }
        /// <summary>
        /// 길드의 사용 젬.
        /// </summary>
        public int usedGuildGem { get; private set; }
        /// <summary>
        /// 길드의 보유 골드.
        /// </summary>
        public int guildGold { get; private set; }
        /// <summary>
        /// 길드의 보유 넥타.
        /// </summary>
        public int guildNectar { get; private set; }


        /// <summary>
        /// 전쟁 종료 후 약탈 골드
        /// </summary>
        public int guildWarTotalPlunderableGold { get; set; }
        /// <summary>
        /// 전쟁 종료 후 약탈 넥타
        /// </summary>
        public int guildWarTotalPlunderableNectar { get; set; }

        /// <summary>
        /// 전쟁 종료 후 약탈 에테르
        /// </summary>
        public int guildWarTotalPlunderableAether { get; set; }

        /// <summary>
        /// 전쟁에서 약탈 한 골드
        /// </summary>
        public int guildWarTotalPlunderedGold { get; set; }

        /// <summary>
        /// 전쟁에서 약탈 한 넥타
        /// </summary>
        public int guildWarTotalPlunderedNectar { get; set; }

        /// <summary>
        /// 전쟁에서 약탈 한 에테르
        /// </summary>
        public int guildWarTotalPlunderedAether { get; set; }

        /// <summary>
        /// 사용한 워 티켓 수
        /// </summary>
        public int usedTicketCount { get; private set; }
        
        /// <summary>
        /// 주간 사용한 워 티켓 총 수
        /// </summary>
        public int totalGuildWarTicketCount { get { return RenriVo.Base.ConfigDataTable.instance.guildWarTicketCount; } }

        /// <summary>
        /// 점수
        /// </summary>
        public int guildScore { get; private set; }
        /// <summary>
        /// 전쟁 점수
        /// </summary>
        public int guildWarScore { get; private set; }

        /// <summary>
        /// 기여 점수
        /// </summary>
        public int contributionScore { get; private set; }
        /// <summary>
        /// 전쟁 승리 회수
        /// </summary>
        public int guildWarWinCount { get; private set; }
        /// <summary>
        /// 전쟁 랭킹
        /// </summary>
        public int guildWarRank { get; private set; }

        /// <summary>
        /// 전쟁 등록 회수
        /// </summary>
        public int requestCount { get; private set; }
        /// <summary>
        /// 등록 했는지?
        /// </summary>
        public bool isRequest { get; private set; }
        /// <summary>
        /// These values have no public setter. guildWarCycle and updateCooltime come only from
        /// DeserializeBattlefieldInfo. isGuildWarProtector and registerTime come from either that
        /// method or the "war" block of DeserializeGuildInfo, whichever ran last.
        /// </summary>
        public int guildWarCycle { get; private set; }
        public bool isGuildWarProtector { get; private set; }
        public long updateCooltime { get; private set; }
        public long registerTime { get; private set; }

        /// <summary>
        /// 수호 Hero가 다 찼는지
        /// </summary>
        public bool isGuardianHeroFull
        {
            // True only when the two counts are exactly equal. Example: 4 guardians against a
            // limit of 4 gives true, and 3 against 4 gives false.
            get { return curGuardianCount == maxGuardianCount; }
        }

        /// <summary>
        /// 최대 수호 hero 수
        /// </summary>
        public int maxGuardianCount {
            get { return _maxGuardianCount; }
            // DeserializeGuildInfo writes _maxGuardianCount directly from LIMIT_COUNT, so a server
            // value can lower the limit even though this setter cannot.
            set
            {
                //  기존 값보다 하향 조절은 불가능하다
                if (value < _maxGuardianCount)
                    return;

                _maxGuardianCount = value;
            }
        }
        /// <summary>
        /// 현재 수호 hero 수
        /// </summary>
        public int curGuardianCount
        {
            // _guardianList is keyed by uid, so this is the number of distinct guardian uids
            // loaded or added.
            get { return _guardianList.Count; }
        }

        /// <summary>
        /// 수호 HERO 리스트
        /// </summary>
        public Dictionary<string, GuardianInfo> guardianList
        {
            // Returns the live dictionary rather than a copy; any change a caller makes alters
            // this object's guardian state and curGuardianCount.
            get { return _guardianList; }
        }
        public Dictionary<string, Dictionary<string, string>> guardianPlaceInfoList
        {
            // Exposes the live working placement map (town id to queue id to uid); the saved
            // snapshot it is compared against has no accessor.
            get { return _guardianPlaceInfoList; }
        }
        public bool isPlacedInfoChanged
        {
            get
            {
                // Compares the working map with the snapshot in three steps: town counts, then
                // each town's queue count, then each queue's uid. Because both levels check counts
                // first, looking up keys in one direction is enough to prove the maps are equal.
                if (_guardianPlaceInfoList.Count != _tempGuardianPlaceInfoList.Count)
                    return true;

                foreach (KeyValuePair<string, Dictionary<string, string>> idInfo in _guardianPlaceInfoList)
                {
                    if (!_tempGuardianPlaceInfoList.ContainsKey(idInfo.Key)) // 저장되있지 않는 key가 있을 경우
                        return true;

                    Dictionary<string, string> value = _tempGuardianPlaceInfoList[idInfo.Key];
                    // An equal queue count lets the loop below check keys only from the working
                    // side; any key missing from the snapshot still shows up as a difference.
                    if (_guardianPlaceInfoList[idInfo.Key].Count != _tempGuardianPlaceInfoList[idInfo.Key].Count)
                        return true;

                    foreach (KeyValuePair<string, string> queInfo in idInfo.Value)
                    {
                        // 상세정보 체크
                        if (value.ContainsKey(queInfo.Key))
                        {
                            // Example: working {"1":{"1":"h7"}} against snapshot {"1":{"1":"h2"}}
                            // passes both count checks, then differs here and returns true.
                            if (queInfo.Value != value[queInfo.Key])
                                return true;
                        }
                        else
                            return true;
                    }
                }
                // Also false when both maps are empty, as they are before any placement data has
                // loaded.
                return false;
            }
        }

        //! ==== 길드 스타 ====
        /// <summary>
        /// 길드 스타 추가.
        /// </summary>
        /// <param name="addAmount">추가 스타.</param>
        public void AddGuildStar(int addAmount)
        {
            // Negative amounts are ignored without a message, and zero is a no-op; the stored star
            // total is not compared with guildStarCapacity here.
            if (addAmount < 0)
            {
                return;
            }

            guildStar += addAmount;
        }

        /// <summary>
        /// 길드 스타 소모
        /// </summary>
        /// <param name="usedAmount">소모 스타.</param>
        public bool UseGuildStar(int usedAmount)
        {
            // Checks run in order: a negative amount or a non-master player returns false
            // silently, and only a short balance shows a message. Example: guildStar 30 and
            // usedAmount 50 show the star message and leave 30 unchanged.
            if (usedAmount < 0)
            {
                return false;
            }

            if (playerData.basicData.isMaster == false)
            {
                return false;
            }

            if (usedAmount > guildStar)
            {
                RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedStar), 5.0f);
                return false;
            }

            // An amount equal to the balance passes the check above and leaves exactly 0.
            guildStar -= usedAmount;

            return true;
        }

        /// <summary>
        /// 길드 젬 추가.
        /// </summary>
        /// <param name="addAmount">추가 젬.</param>
        public void AddGuildGem(int addAmount)
        {
            // Same rule as AddGuildStar: negative amounts are dropped silently.
            if (addAmount < 0)
            {
                return;
            }

            guildGem += addAmount;
        }
        /// <summary>
        /// 길드 젬 소모.
        /// </summary>
        /// <param name="usedAmount">소모 젬.</param>
        public bool UseGuildGem(int usedAmount)
        {
            // Same check order as UseGuildStar, with the gem message shown only when the master's
            // balance is short.
            if (usedAmount < 0)
            {
                return false;
            }

            if (playerData.basicData.isMaster == false)
            {
                return false;
            }

            if (usedAmount > guildGem)
            {
                RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem), 5.0f);
                return false;
            }

            guildGem -= usedAmount;
            // usedGuildGem totals local spending, while DeserializeGuildInfo replaces it with the
            // server's GEM_USED whenever that key is present.
            usedGuildGem += usedAmount;

            return true;
        }
        /// <summary>
        /// 길드 골드 추가.
        /// </summary>
        /// <param name="addAmount">추가 골드.</param>
        public void AddGold(int addAmount)
        {
            // Negative amounts are ignored without notice.
            if (addAmount < 0)
            {
                return;
            }

            guildGold += addAmount;
        }
        /// <summary>
        /// 길드 골드 소모.
        /// </summary>
        /// <param name="usedAmount">소모 골드.</param>
        public bool UseGold(int usedAmount)
        {
            // Same check order as the other spend methods; the shortage message uses the general
            // resource text key.
            if (usedAmount < 0)
            {
                return false;
            }

            if (playerData.basicData.isMaster == false)
            {
                return false;
            }

            if (usedAmount > guildGold)
            {
                RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedResource), 5.0f);
                return false;
            }

            // Example: guildGold 1000 and usedAmount 1000 leave 0 and return true.
            guildGold -= usedAmount;

            return true;
        }
        /// <summary>
        /// 길드 넥타 추가.
        /// </summary>
        /// <param name="addAmount">추가 넥타.</param>
        public void AddNectar(int addAmount)
        {
            // Negative amounts are ignored without notice.
            if (addAmount < 0)
            {
                return;
            }

            guildNectar += addAmount;
        }
        /// <summary>
        /// 길드 넥타 소모.
        /// </summary>
        /// <param name="usedAmount">소모 넥타.</param>
        public bool UseNectar(int usedAmount)
        {
            // Same check order as the other spend methods; a short balance shows the
            // nectar-specific resource message.
            if (usedAmount < 0)
            {
                return false;
            }

            if (playerData.basicData.isMaster == false)
            {
                return false;
            }

            if (usedAmount > guildNectar)
            {
                RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedResourceNectar), 5.0f);
                return false;
            }

            guildNectar -= usedAmount;

            return true;
        }

        /// <summary>
        /// 길드 버프 테이블을 가지고옵니다.
        /// </summary>
        /// <param name="troopType">부대타입</param>
        public GuildBuffTable GetGuildBuffTableFromTroopType(Player.Troop.TroopType troopType)
        {
            // Returns null when the troop type has no active buff, so callers must handle a
            // missing buff.
            if (_activeBuffList != null)
            {
                if (_activeBuffList.ContainsKey(troopType))
                    return _activeBuffList[troopType];
            }

            return null;
        }

        /// <summary>
        /// 전쟁 호위 등록
        /// </summary>
        public void RequestRegisterGuildWar(List<GuildUserInfo> protectorList, JWWW.DelegateCallbackDictionary callbackFunc)
        {
            // An invalid list returns without sending a request and without calling callbackFunc,
            // so a caller waiting on the callback hears nothing back.
            if (IsGuildWarProtectorListValid(protectorList) == false)
            {
                return;
            }
            RenriVo.Manager.NetworkManager.instance.RequestRegisterGuildWarProtector(protectorList, callbackFunc);
        }
        /// <summary>
        /// Only the upper bound is checked, so an empty list counts as valid and is sent.
        /// </summary>
        private bool IsGuildWarProtectorListValid(List<GuildUserInfo> protectorList)
        {
            // 10명 초과일 수 없다.
            if (protectorList.Count > 10)
            {
                return false;
            }
            return true;
        }


        //! ============================================ 길드 전쟁 ============================================
        /// <summary>
        /// 거점이 방어중인지?
        /// </summary>
        /// <param name="slot">거점 슬롯</param>
        public bool IsFortLocked(GuildTownType slot)
        {
            // Starts as locked, so an empty protector list, a fort with no matching protector
            // slots, or a slot other than FORT_A, FORT_B or FORT_C all return true.
            bool isLocked = true;

            if (protectorInfoList != null && protectorInfoList.Count > 0)
            {
                foreach (GuildProtectorInfo pInfo in protectorInfoList)
                {
                    if (slot == GuildTownType.FORT_A)
                    {
                        if (pInfo.slot == ProtectorSlot.FORT_A_1)
                        {
                            // Each matching slot overwrites the result, and the loop stops at the
                            // first protector below 100. Example: FORT_B with B_1 at 100 and B_2
                            // at 40 first sets false, then true and breaks, so the fort stays
                            // locked.
                            isLocked = (pInfo.destroyedRate < 100);
                            if (isLocked == true)
                                break;
                        }
                        if (pInfo.slot == ProtectorSlot.FORT_A_2)
                        {
                            isLocked = (pInfo.destroyedRate < 100);
                            if (isLocked == true)
                                break;
                        }
                        if (pInfo.slot == ProtectorSlot.FORT_A_3)
                        {
                            isLocked = (pInfo.destroyedRate < 100);
                            if (isLocked == true)
                                break;
                        }
                    }
                    // The fort is unlocked only when every listed protector in its slots has a
                    // destroyedRate of 100 or more.
                    if (slot == GuildTownType.FORT_B)
                    {
                        if (pInfo.slot == ProtectorSlot.FORT_B_1)
                        {
                            isLocked = (pInfo.destroyedRate < 100);
                            if (isLocked == true)
                                break;
                        }
                        if (pInfo.slot == ProtectorSlot.FORT_B_2)
                        {
                            isLocked = (pInfo.destroyedRate < 100);
                            if (isLocked == true)
                                break;
                        }
                        if (pInfo.slot == ProtectorSlot.FORT_B_3)
                        {
                            isLocked = (pInfo.destroyedRate < 100);
                            if (isLocked == true)
                                break;
                        }
                    }
                    // FORT_C is checked across four protector slots, while FORT_A and FORT_B each
                    // have three.
                    if (slot == GuildTownType.FORT_C)
                    {
                        if (pInfo.slot == ProtectorSlot.FORT_C_1)
                        {
                            isLocked = (pInfo.destroyedRate < 100);
                            if (isLocked == true)
                                break;
                        }
                        if (pInfo.slot == ProtectorSlot.FORT_C_2)
                        {
                            isLocked = (pInfo.destroyedRate < 100);
                            if (isLocked == true)
                                break;
                        }
                        if (pInfo.slot == ProtectorSlot.FORT_C_3)
                        {
                            isLocked = (pInfo.destroyedRate < 100);
                            if (isLocked == true)
                                break;
                        }
                        if (pInfo.slot == ProtectorSlot.FORT_C_4)
                        {
                            isLocked = (pInfo.destroyedRate < 100);
                            if (isLocked == true)
                                break;
                        }
                    }
                }
            }

            // The result depends only on protectorInfoList; fortInfoList is not consulted.
            return isLocked;
        }

        /// <summary>
        /// 새로운 수호 HERO를 리스트에 추가
        /// </summary>
        /// <param name="guardianInfo"></param>
        public void AddGuardian(GuardianInfo guardianInfo)
        {
            // Dictionary.Add throws ArgumentException if the uid is already present;
            // maxGuardianCount is not checked here.
            _guardianList.Add(guardianInfo.uid, guardianInfo);
        }

        /// <summary>
        /// 수호 HERO의 배치정보 저장
        /// </summary>
        public void SaveGuardianPlaceInfo()
        {
            // Takes a two-level copy, so later changes to the working queue dictionaries do not
            // leak into the snapshot that isPlacedInfoChanged compares against.
            _tempGuardianPlaceInfoList.Clear();
            foreach (KeyValuePair<string, Dictionary<string, string>> idInfo in _guardianPlaceInfoList)
            {
                Dictionary<string, string> detailInfo = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> queInfo in idInfo.Value)
                {
                    detailInfo.Add(queInfo.Key, queInfo.Value);
                }
                _tempGuardianPlaceInfoList.Add(idInfo.Key, detailInfo);
            }
        }
        /// <summary>
        /// 저장한 배치정보 불러오기
        /// </summary>
        public void RevertGuardianPlaceInfo()
        {
            // The outer working dictionary keeps its identity and is refilled, but every inner
            // queue dictionary is new, so references to old inner dictionaries no longer reflect
            // the map.
            _guardianPlaceInfoList.Clear();
            foreach (KeyValuePair<string, Dictionary<string, string>> idInfo in _tempGuardianPlaceInfoList)
            {
                Dictionary<string, string> detailInfo = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> queInfo in idInfo.Value)
                {
                    detailInfo.Add(queInfo.Key, queInfo.Value);
                }
                _guardianPlaceInfoList.Add(idInfo.Key, detailInfo);
            }
        }
        public bool RemoveGuardianPlaceInfo(string uid)
        {
            // Only the first town found holding the uid is changed; the method returns right after
            // it.
            foreach (KeyValuePair<string, Dictionary<string, string>> idInfo in _guardianPlaceInfoList)
            {
                Dictionary<string, string> queInfo = idInfo.Value;
                if (queInfo.ContainsValue(uid))
                {
                    string queIndex = string.Empty;
                    // The loop has no break, so if a uid sits in several queues of one town, the
                    // last matching queue key is the one removed.
                    foreach (KeyValuePair<string, string> detail in queInfo)
                    {
                        if (detail.Value == uid)
                            queIndex = detail.Key;
                    }
                    // Removes just that one entry and returns whether it was removed; a town left
                    // with no queues keeps its empty dictionary, which isPlacedInfoChanged then
                    // sees as a queue-count difference.
                    return queInfo.Remove(queIndex);
                }
            }
            return false;
        }
        public void SetGuardianPlaceInfo(string tid, string qid, string uid)
        {
            // Clears the hero's current slot first so that a move does not leave it in two places.
            // Example: h1 at town "1", queue "2" set to ("3","1") ends up only under town "3",
            // queue "1".
            RemoveGuardianPlaceInfo(uid);

            if (_guardianPlaceInfoList.ContainsKey(tid))
            {
                Dictionary<string, string> queInfo = _guardianPlaceInfoList.GetObject(tid) as Dictionary<string, string>;
                if (queInfo.ContainsKey(qid))
                {
                    // Overwriting drops whichever uid held this queue before; that hero is simply
                    // left unplaced.
                    queInfo[qid] = uid;
                }
                else
                {
                    queInfo.Add(qid, uid);
                }
            }
            else
            {
                Dictionary<string, string> queInfo = new Dictionary<string, string>();
                queInfo.Add(qid, uid);
                // A town with no placements yet gets a fresh queue dictionary holding just this
                // entry.
                _guardianPlaceInfoList.Add(tid, queInfo);
            }
        }
        /// <summary>
        /// 해당 거점, 방어큐에 배치된 수호 HERO의 UID를 가져온다.
        /// </summary>
        public string GetGuardianPlaceInfo(string tid, string qid)
        {
            // Returns null when either the town or the queue has no entry.
            if (_guardianPlaceInfoList.ContainsKey(tid))
            {
                Dictionary<string, string> queInfo = _guardianPlaceInfoList.GetObject(tid) as Dictionary<string, string>;
                if (queInfo.ContainsKey(qid))
                {
                    return queInfo.GetString(qid);
                }
            }

            return null;
        }
        public bool IsGuardianPlacedByUid(string uid)
        {
            foreach (KeyValuePair<string, Dictionary<string, string>> idInfo in _guardianPlaceInfoList)
            {
                Dictionary<string, string> queInfo = idInfo.Value;
                // Scans every town's values in turn, so the cost grows with the total number of
                // placed guardians.
                if (queInfo.ContainsValue(uid))
                {
                    return true;
                }
            }
            return false;
        }
        public bool IsGuardianInSamePlace(string townIndex, string queueIndex, string uid)
        {
            // Example: if town "2", queue "1" holds "h5", the call with "h5" returns true, and an
            // empty slot returns false for any non-null uid.
            if (GetGuardianPlaceInfo(townIndex, queueIndex) == uid)
                return true;
            return false;
        }

        public Dictionary<string, string> GetQueueInfo(string townIndex)
        {
            if (_guardianPlaceInfoList.ContainsKey(townIndex))
            {
                Dictionary<string, string> dic = _guardianPlaceInfoList.GetObject(townIndex) as Dictionary<string, string>;

                if (dic == null)
                    return null;

                List<KeyValuePair<string, string>> dicList = dic.ToList();
                // Keys are compared as strings, so queue "10" sorts before "2".
                dicList.Sort((cmp1, cmp2) => cmp1.Key.CompareTo(cmp2.Key));                 //sort key order by asc.
                // The result is a new dictionary built in sorted order; changes to it do not touch
                // the stored placement.
                dic = dicList.ToDictionary(x => x.Key, x => x.Value);

                return dic;
            }

            return null;
        }

        //============================================ base data ============================================
        /// <summary>
        /// serialize
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            return data;
        }

        /// <summary>
        /// deserialize
        /// </summary>
        public override void Deserialize(Dictionary<string, object> dic)
        {
        }

        public override void ArrangeData()
        {
            // Clears only the guild currency counters; profile, members, buffs and guardian data
            // stay as they are.
            guildStar = 0;
            guildStarExchangedByGem = 0;

            guildGem = 0;
            usedGuildGem = 0;
            guildGold = 0;
            guildNectar = 0;
        }

        public override void ResetGamePlayData()
        {
            // Only the gem-exchange counter is reset here, and the balances are kept.
            guildStarExchangedByGem = 0;
        }

        public void SetBuffDataFromGuildBuffTable(GuildBuffTable table)
        {
            // A null table is ignored; otherwise the table becomes the single buff for its troop
            // type, replacing any earlier one.
            if (table == null)
                return;

            if (_activeBuffList.ContainsKey(table.troopType))
            {
                _activeBuffList[table.troopType] = table;
            }
            else
            {
                _activeBuffList.Add(table.troopType, table);
            }
        }

        /// <summary>
        /// 길드 버프 정보를 불러옴
        /// </summary>
        /// <param name="buffData"></param>
        public void DeserializeBuffData(Dictionary<string, object> buffData)
        {
            if (buffData != null)
            {
                // The "LIST" entry holds buff id strings, which are looked up in GuildTable.
                List<object> buffList = buffData.GetObject("LIST") as List<object>;

                if (buffList != null && buffList.Count > 0)
                {
                    // The clear happens only when the list has items, so a missing or empty "LIST"
                    // keeps the buffs already held.
                    _activeBuffList.Clear();            // 일단 제거하고 보유중인 버프만 넣는다, 반복문 도는 숫자도 작으니

                    for (int i = 0; i < buffList.Count; i++)
                    {
                        // Ids that are not strings or are unknown to GuildTable give a null table
                        // and are skipped.
                        GuildBuffTable table = GuildTable.instance.GetBuffTableFromId(buffList[i] as string);

                        if (table != null)
                        if (_activeBuffList.ContainsKey(table.troopType) == false)          // 중복입력 방지
                            _activeBuffList.Add(table.troopType, table);
                    }
                }
            }
        }

        public Dictionary<string, object> SerializeBuffData()
        {
            Dictionary<string, object> buffData = new Dictionary<string, object>();

            List<object> buffList = new List<object>();
            foreach (var pair in _activeBuffList)
            {
                // Writes only the buff ids under "LIST", the same shape DeserializeBuffData reads,
                // so the two round-trip.
                buffList.Add(pair.Value.id);
            }

            buffData.Add("LIST", buffList);
            return buffData;
        }

        /// <summary>
        /// 길드 정보를 Deserialize시킨다.
        /// </summary>
        /// <param name="dic">길드 정보.</param>
        public void DeserializeGuildInfo(Dictionary<string, object> dic)
        {
            //! 길드 정보
            if (dic.ContainsKey("desc"))
            {
                // Every field in this method is optional, and a missing key keeps the value from
                // an earlier call.
                guildDesc = dic.GetString("desc");
            }

            if (dic.ContainsKey("rank"))
            {
                guildRank = dic.GetInt("rank");
            }

            if (dic.ContainsKey("name"))
            {
                guildName = dic.GetString("name");
            }

            if (dic.ContainsKey("name_changetime"))
            {
                changeTimeGuildName = dic.GetLong("name_changetime");
            }

            if (dic.ContainsKey("numMembers"))
            {
                memberCount = dic.GetInt("numMembers");
            }

            if (dic.ContainsKey("symbol"))
            {
                guildTextureId = dic.GetString("symbol");
            }

            if (dic.ContainsKey("totalTrophy"))
            {
                totalTrophy = dic.GetInt("totalTrophy");
            }

            if (dic.ContainsKey("type"))
            {
                string type = dic.GetString("type");

                // Matched case-insensitively. Example: "Public" gives PUBLIC, and any other text,
                // such as "invite", gives PRIVATE.
                if (type.ToLower().Equals("public"))
                {
                    guildType = GuildType.PUBLIC;
                }
                else
                {
                    guildType = GuildType.PRIVATE;
                }
            }

            if (dic.ContainsKey("uid"))
            {
                guildUid = dic.GetLong("uid");
            }

            if (dic.ContainsKey("condition"))
            {
                Dictionary<string, object> condition = dic.GetObject("condition") as Dictionary<string, object>;
                if (condition != null)
                {
                    if (condition.ContainsKey("trophy"))
                    {
                        requiredTrophy = condition.GetInt("trophy");
                    }
                }
            }

            // Reset even when "master" is absent, so stale master uids never carry over into the
            // role check below.
            masterList = new List<long>();
            if (dic.ContainsKey("master"))
            {
                List<object> listUid = dic.GetObject("master") as List<object>;
                // OfType<long> keeps only entries boxed as long; entries of any other type are
                // dropped without error.
                masterList = listUid.OfType<long>().ToList();
            }

            //! 길드 인원 정보.
            memberList = new List<GuildUserInfo>();

            // The member list is always rebuilt, and each member's rank is its position in the
            // server list, starting at 1.
            if (dic.ContainsKey("members"))
            {
                List<object> members = dic.GetObject("members") as List<object>;

                for (int i = 0; i < members.Count; i++)
                {
                    Dictionary<string, object> member = members[i] as Dictionary<string, object>;
                    GuildUserInfo info = new GuildUserInfo();

                    // These two values are always overwritten further down by the troopTakeCount
                    // and troopDonationCount keys, or set to 0 when those keys are absent.
                    info.troopDonationCount = member.GetInt("heroAssistPoint");
                    info.troopTakeCount = member.GetInt("heroAssistedPoint");

                    info.level = member.GetInt("level");
                    info.nickName = member.GetString("nickname");
                    info.trophy = member.GetInt("trophy");

                    if (member.ContainsKey("blockTime"))
                    {
                        info.blockTime = member.GetLong("blockTime");
                    }

                    // 서버에서 값이 들어오지 않는 경우가 있어 체크 
                    if (member.ContainsKey("troopTakeCount"))
                    {
                        info.troopTakeCount = member.GetLong("troopTakeCount");
                    }
                    else
                    {
                        info.troopTakeCount = 0;
                    }

                    if (member.ContainsKey("troopDonationCount"))
                    {
                        info.troopDonationCount = member.GetLong("troopDonationCount");
                    }
                    else
                    {
                        info.troopDonationCount = 0;
                    }

                    // joinedTime feeds the newbie check below when the server sends no role.
                    info.joinedTime = member.GetLong("joinedTime");
                    info.uid = member.GetLong("uid");

                    //! 추가 정보.
                    info.rank = (i + 1);
                    // Copies this guild's uid, which depends on "uid" having been parsed earlier
                    // in this same call.
                    info.guildUid = guildUid;

                    if (member.ContainsKey("role"))
                    {
                        // A role sent by the server is used as it stands and skips the derived
                        // roles below.
                        info.guildStatus = member.GetString("role");   // 서버에서 넘어온 정보에 포함되어 있을때 처리
                    }
                    else
                    {
                        info.guildStatus = "member";
                        // Example: a member who joined 3 days ago becomes "newbie", and one who
                        // joined 10 days ago stays "member".
                        if (JWWW.instance.serverTimestamp.GetElapsedDayFromTimestamp(info.joinedTime) < 7)
                            info.guildStatus = "newbie";


                        // masterList is empty if this dictionary had no "master" key, in which case
                        // no member is matched as master here.
                        for (int j = 0; j < masterList.Count; j++)
                        {
                            if (masterList[j] == info.uid)
                            {
                                // A master match overrides "newbie", so a recently joined master
                                // still shows as master.
                                info.guildStatus = "master";
                                break;
                            }
                        }
                    }

                    memberList.Add(info);
                }
            }

            if (dic.ContainsKey("guildtown"))
            {
                Dictionary<string, object> guildTown = dic.GetObject("guildtown") as Dictionary<string, object>;

                // Each status key is optional, and a missing one keeps the previous value.
                if (guildTown.ContainsKey("guildStatus"))
                {
                    Dictionary<string, object> status = guildTown.GetObject("guildStatus") as Dictionary<string, object>;

                    if (status.ContainsKey("TOWNHALL_LV")) guildTownhallLevel = status.GetInt("TOWNHALL_LV");
                    if (status.ContainsKey("STAR")) guildStar = status.GetInt("STAR");
                    if (status.ContainsKey("GEM")) guildGem = status.GetInt("GEM");
                    if (status.ContainsKey("GEM_USED")) usedGuildGem = status.GetInt("GEM_USED");
                    if (status.ContainsKey("GOLD")) guildGold = status.GetInt("GOLD");
                    if (status.ContainsKey("NECTAR")) guildNectar = status.GetInt("NECTAR");
                }

                // 길드 버프 정보
                if (guildTown.ContainsKey("buffData"))
                {
                    Dictionary<string, object> buffData = guildTown.GetObject("buffData") as Dictionary<string, object>;
                    if (buffData.ContainsKey("LIST"))
                    {
                        List<object> buffList = buffData.GetObject("LIST") as List<object>;

                        // Like DeserializeBuffData, this path keeps only the first buff id for
                        // each troop type.
                        if (_activeBuffList.Count > 0)
                            _activeBuffList.Clear();            // 일단 제거하고 보유중인 버프만 넣는다, 반복문 도는 숫자도 작으니

                        // Unlike DeserializeBuffData, the clear above does not depend on the
                        // incoming list, so an empty "LIST" here removes every active buff.
                        for (int i = 0; i < buffList.Count; i++)
                        {
                            string id = buffList[i] as string;
                            GuildBuffTable table = GuildTable.instance.GetBuffTableFromId(id);
                            if (table != null && _activeBuffList.ContainsKey(table.troopType) == false)
                                _activeBuffList.Add(table.troopType, table);
                        }
                    }
                }
                // 수호 HERO 정보
                if (guildTown.ContainsKey("guardianData"))
                {
                    Dictionary<string, object> guardianInfoList = guildTown.GetObject("guardianData") as Dictionary<string, object>;
                    // 배치 데이터
                    if (guardianInfoList.ContainsKey("PLACED"))
                    {
                        // The working map is cleared only when "PLACED" is present; otherwise the
                        // current placement stays.
                        _guardianPlaceInfoList.Clear();
                        Dictionary<string, object> placedData = guardianInfoList.GetObject("PLACED") as Dictionary<string, object>;
                        if (placedData != null)
                        {
                            // 거점 1
                            if (placedData.ContainsKey("1"))
                            {
                                // Only towns "1", "2" and "3" are read, and any other key is
                                // ignored. A queue value that is not a string is stored as null.
                                Dictionary<string, object> queueData = placedData.GetObject("1") as Dictionary<string, object>;
                                Dictionary<string, string> queueInfoList = new Dictionary<string, string>();
                                foreach (KeyValuePair<string, object> queInfo in queueData)
                                {
                                    string queInfoKey = queInfo.Key;
                                    string queInfoValue = queInfo.Value as string;

                                    queueInfoList.Add(queInfoKey, queInfoValue);
                                }
                                _guardianPlaceInfoList.Add("1", queueInfoList);
                            }
                            // 거점 2
                            if (placedData.ContainsKey("2"))
                            {
                                Dictionary<string, object> queueData = placedData.GetObject("2") as Dictionary<string, object>;
                                Dictionary<string, string> queueInfoList = new Dictionary<string, string>();
                                foreach (KeyValuePair<string, object> queInfo in queueData)
                                {
                                    string queInfoKey = queInfo.Key;
                                    string queInfoValue = queInfo.Value as string;

                                    queueInfoList.Add(queInfoKey, queInfoValue);
                                }
                                _guardianPlaceInfoList.Add("2", queueInfoList);
                            }
                            // 거점 3
                            if (placedData.ContainsKey("3"))
                            {
                                Dictionary<string, object> queueData = placedData.GetObject("3") as Dictionary<string, object>;
                                Dictionary<string, string> queueInfoList = new Dictionary<string, string>();
                                foreach (KeyValuePair<string, object> queInfo in queueData)
                                {
                                    string queInfoKey = queInfo.Key;
                                    string queInfoValue = queInfo.Value as string;

                                    queueInfoList.Add(queInfoKey, queInfoValue);
                                }
                                _guardianPlaceInfoList.Add("3", queueInfoList);
                            }
                        }
                        // The snapshot is rebuilt the same way SaveGuardianPlaceInfo does it, so
                        // isPlacedInfoChanged reports false straight after a load.
                        _tempGuardianPlaceInfoList.Clear();
                        foreach (KeyValuePair<string, Dictionary<string, string>> idInfo in _guardianPlaceInfoList)
                        {
                            Dictionary<string, string> detailInfo = new Dictionary<string, string>();
                            foreach (KeyValuePair<string, string> queInfo in idInfo.Value)
                            {
                                detailInfo.Add(queInfo.Key, queInfo.Value);
                            }
                            _tempGuardianPlaceInfoList.Add(idInfo.Key, detailInfo);
                        }
                    }

                    // 최대 수호 hero 수
                    if (guardianInfoList.ContainsKey("LIMIT_COUNT"))
                    {
                        // Writes the backing field and skips the setter's no-lowering rule, so the
                        // server's limit always wins.
                        _maxGuardianCount = guardianInfoList.GetInt("LIMIT_COUNT");
                    }

                    // 수호 hero 정보 리스트
                    if (guardianInfoList.ContainsKey("LIST"))
                    {
                        // The guardian list is cleared only when "LIST" is present; entries whose
                        // value is not a dictionary are skipped.
                        _guardianList.Clear();
                        Dictionary<string, object> heroList = guardianInfoList.GetObject("LIST") as Dictionary<string, object>;
                        if (heroList != null)
                        {
                            foreach (KeyValuePair<string, object> heroItem in heroList)
                            {
                                Dictionary<string, object> heroInfo = heroItem.Value as Dictionary<string, object>;
                                if (heroInfo != null)
                                {
                                    string pid = string.Empty;
                                    string uid = string.Empty;
                                    int exp = 0;
                                    int hp = 0;
                                    if (heroInfo.ContainsKey("PID"))
                                    {
                                        pid = heroInfo.GetString("PID");
                                    }
                                    if (heroInfo.ContainsKey("UID"))
                                    {
                                        uid = heroInfo.GetString("UID");
                                    }
                                    if (heroInfo.ContainsKey("EXP"))
                                    {
                                        exp = heroInfo.GetInt("EXP");
                                    }
                                    if (heroInfo.ContainsKey("HP"))
                                    {
                                        hp = heroInfo.GetInt("HP");
                                    }

                                    GuardianInfo info = new GuardianInfo()
                                    {
                                        pid = pid
                                            ,
                                        uid = uid
                                            ,
                                        exp = exp
                                            ,
                                        hp = hp
                                    };

                                    // Keyed by the inner "UID" value, not the outer key. A hero
                                    // without "UID" is stored under the empty string, and a second
                                    // such hero makes Add throw.
                                    _guardianList.Add(uid, info);
                                }
                            }
                        }
                    }
                }
            }

            if (dic.ContainsKey("war"))
            {
                // Every war key is optional; "score" here fills guildWarScore, while
                // DeserializeBattlefieldInfo fills it from "war_score".
                Dictionary<string, object> war = dic.GetObject("war") as Dictionary<string, object>;

                if (war.ContainsKey("score"))
                {
                    guildWarScore = war.GetInt("score");
                }
                if (war.ContainsKey("wins"))
                {
                    guildWarWinCount = war.GetInt("wins");
                }
                if (war.ContainsKey("rank"))
                {
                    guildWarRank = war.GetInt("rank");
                }
                if (war.ContainsKey("request"))
                {
                    requestCount = war.GetInt("request");
                }
                if (war.ContainsKey("is_request"))
                {
                    isRequest = war.GetBool("is_request");
                }
                if (war.ContainsKey("is_protector"))
                {
                    isGuildWarProtector = war.GetBool("is_protector");
                }
                if (war.ContainsKey("register"))
                {
                    registerTime = war.GetLong("register");
                }

                if (war.ContainsKey("status"))
                {
                    Dictionary<string, object> status = war.GetObject("status") as Dictionary<string, object>;

                    if (status.ContainsKey("guild"))
                    {
                        try
                        {
                            // Enum.Parse is case-sensitive and also accepts numeric strings. Any
                            // text it rejects falls back to STANDARD, and the result goes into the
                            // shared guild data manager rather than this object.
                            RenriVo.Controller.Main.instance.guildDataManager.guildWarGuildStatus = (GuildWarGuildStatus)System.Enum.Parse(typeof(GuildWarGuildStatus), status.GetString("guild"));
                        }
                        catch (System.Exception)
                        {
                            RenriVo.Controller.Main.instance.guildDataManager.guildWarGuildStatus = GuildWarGuildStatus.STANDARD;
                        }
                    }

                    if (status.ContainsKey("war"))
                    {
                        try
                        {
                            // Example: a war status string that names no GuildWarStatus member
                            // makes Enum.Parse throw, and the status becomes NONE.
                            RenriVo.Controller.Main.instance.guildDataManager.guildWarStatus = (GuildWarStatus)System.Enum.Parse(typeof(GuildWarStatus), status.GetString("war"));
                        }
                        catch (System.Exception)
                        {
                            RenriVo.Controller.Main.instance.guildDataManager.guildWarStatus = GuildWarStatus.NONE;
                        }
                    }

                    if (status.ContainsKey("next"))
                    {
                        // Also stored on the shared manager, so the last payload read sets it for
                        // every guild data object.
                        RenriVo.Controller.Main.instance.guildDataManager.guildWarNextTimestamp = status.GetLong("next");
                    }
                }
            }
        }

        /// <summary>
        /// 전투 필드 길드 정보
        /// </summary>
        public void DeserializeBattlefieldInfo(Dictionary<string, object> dic)
        {
            // A flat war-field payload where "score" fills guildScore, unlike the nested "war"
            // block of DeserializeGuildInfo, and any absent key keeps its old value.
            if (dic.ContainsKey("score"))
            {
                guildScore = dic.GetInt("score");
            }
            if (dic.ContainsKey("war_score"))
            {
                guildWarScore = dic.GetInt("war_score");
            }
            if (dic.ContainsKey("numMembers"))
            {
                memberCount = dic.GetInt("numMembers");
            }
            if (dic.ContainsKey("wins"))
            {
                guildWarWinCount = dic.GetInt("wins");
            }
            if (dic.ContainsKey("register"))
            {
                registerTime = dic.GetLong("register");
            }
            if (dic.ContainsKey("request"))
            {
                requestCount = dic.GetInt("request");
            }
            if (dic.ContainsKey("is_request"))
            {
                isRequest = dic.GetBool("is_request");
            }
            if (dic.ContainsKey("rank"))
            {
                guildWarRank = dic.GetInt("rank");
            }
            if (dic.ContainsKey("guild_uid"))
            {
                // The uid is read from "guild_uid" here, while DeserializeGuildInfo reads "uid".
                // Call this before the fort and protector readers, because their isEnemy flags
                // compare against this value.
                guildUid = dic.GetLong("guild_uid");
            }
            if (dic.ContainsKey("name"))
            {
                guildName = dic.GetString("name");
            }
            if (dic.ContainsKey("symbol"))
            {
                guildTextureId = dic.GetString("symbol");
            }
            if (dic.ContainsKey("cycle"))
            {
                guildWarCycle = dic.GetInt("cycle");
            }
            if (dic.ContainsKey("is_protector"))
            {
                isGuildWarProtector = dic.GetBool("is_protector");
            }
            if (dic.ContainsKey("useTicketCnt"))
            {
                // Tickets used this cycle, to be set against totalGuildWarTicketCount, which comes
                // from the config table.
                usedTicketCount = dic.GetInt("useTicketCnt");
            }
            if (dic.ContainsKey("update_cooltime"))
            {
                updateCooltime = dic.GetLong("update_cooltime");
            }
            if (dic.ContainsKey("contributionScore"))
            {
                contributionScore = dic.GetInt("contributionScore");
            }
            if(dic.ContainsKey("status"))
            {
                Dictionary<string, object> status = dic.GetObject("status") as Dictionary<string, object>;

                if (status.ContainsKey("guild"))
                {
                    try
                    {
                        // Same parsing and fallbacks as in DeserializeGuildInfo, writing into the
                        // shared guild data manager.
                        RenriVo.Controller.Main.instance.guildDataManager.guildWarGuildStatus = (GuildWarGuildStatus)System.Enum.Parse(typeof(GuildWarGuildStatus), status.GetString("guild"));
                    }
                    catch (System.Exception)
                    {
                        RenriVo.Controller.Main.instance.guildDataManager.guildWarGuildStatus = GuildWarGuildStatus.STANDARD;
                    }
                }

                if (status.ContainsKey("war"))
                {
                    try
                    {
                        RenriVo.Controller.Main.instance.guildDataManager.guildWarStatus = (GuildWarStatus)System.Enum.Parse(typeof(GuildWarStatus), status.GetString("war"));
                    }
                    catch (System.Exception)
                    {
                        RenriVo.Controller.Main.instance.guildDataManager.guildWarStatus = GuildWarStatus.NONE;
                    }
                }

                if (status.ContainsKey("next"))
                {
                    RenriVo.Controller.Main.instance.guildDataManager.guildWarNextTimestamp = status.GetLong("next");
                }
            }
        }

        /// <summary>
        /// 전투 필드 거점정보
        /// </summary>
        public void DeserializeBattlefieldForts(Dictionary<string, object> dic)
        {
            // The list is cleared before parsing. Any key that Enum.Parse cannot map to
            // GuildTownType throws without a catch and leaves the list partly filled.
            fortInfoList.Clear();

            foreach (KeyValuePair<string, object> fort in dic)
            {
                GuildFortInfo fortInfo = new GuildFortInfo();
                fortInfo.type = (GuildTownType)System.Enum.Parse(typeof(GuildTownType), fort.Key);
                Dictionary<string, object> dataInfo = fort.Value as Dictionary<string, object>;

                if (dataInfo.ContainsKey("destroy_rate"))
                {
                    // A fort without "destroy_rate" keeps whatever default GuildFortInfo starts
                    // with.
                    fortInfo.destroyedRate = dataInfo.GetInt("destroy_rate");
                }

                // The result depends on guildUid already holding the guild this payload belongs
                // to.
                fortInfo.isEnemy = (RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid != guildUid);
                fortInfoList.Add(fortInfo);
            }
        }

        /// <summary>
        /// 전투 호위병정보
        /// </summary>
        public void DeserializeBattlefieldProtectors(Dictionary<string, object> dic)
        {
            // Cleared before parsing; as with forts, a key that is not a ProtectorSlot name throws
            // and stops the loop partway.
            protectorInfoList.Clear();

            foreach (KeyValuePair<string, object> protector in dic)
            {
                GuildProtectorInfo protectorInfo = new GuildProtectorInfo();
                protectorInfo.slot = (ProtectorSlot)System.Enum.Parse(typeof(ProtectorSlot), protector.Key);
                Dictionary<string, object> dataInfo = protector.Value as Dictionary<string, object>;

                if (dataInfo.ContainsKey("nick"))
                {
                    protectorInfo.nickName = dataInfo.GetString("nick");
                }
                if (dataInfo.ContainsKey("lv"))
                {
                    protectorInfo.level = dataInfo.GetInt("lv");
                }
                if (dataInfo.ContainsKey("destroy_rate"))
                {
                    protectorInfo.destroyedRate = dataInfo.GetInt("destroy_rate");
                }
                if (dataInfo.ContainsKey("uid"))
                {
                    // uid is read with GetInt, unlike the long uids used for guild members.
                    protectorInfo.uid = dataInfo.GetInt("uid");
                }

                // The same enemy test as the forts, so guildUid must be set first.
                protectorInfo.isEnemy = (RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid != guildUid);
                protectorInfoList.Add(protectorInfo);
            }
        }

        /// <summary>
        /// A struct, so values read out of guardianList are copies and changing them does not
        /// update the stored entry.
        /// </summary>
        public struct GuardianInfo
        {
            public string pid;       //! 테이블 아이디
            public string uid;       //! 고유 아이디
            public int exp;       //! 경험치
            public int hp;           //! hp
        }
    }
}
