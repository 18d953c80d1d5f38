using RenriVo.GUI;
using RenriVo.Controller;

namespace Player.Bg;

/// <summary>
/// Guild hall that shows the guild and guild-war markers and sends donated defender troops the
/// first time targets are registered.
/// </summary>
public sealed class CompBgGuildHall : CompBgTileObject, Player.Common.Interface.ITargetable, Player.Bg.Interface.ICompBgDestructible, Player.Bg.Interface.ICompBgInformable, Player.Bg.Interface.ICompBgRepairable, Player.Bg.Interface.ICompBgUpgradable
{
    #region Variables

    /// <summary>
    /// 길드홀 객체
    /// </summary>
    private Player.Bg.BgGuildHall _bgGuildHall = default(Player.Bg.BgGuildHall);

    /// <summary>
    /// UI 길드 정보
    /// </summary>
    private UIGuildInfo _uiGuildInfo = default(UIGuildInfo);

    /// <summary>
    /// 길드전 이펙트 객체
    /// </summary>
    private UnityEngine.GameObject _guildWarEffectGo = default(UnityEngine.GameObject);

    /// <summary>
    /// 공격 지점에 주둔했는지의 여부
    /// </summary>
    private bool _isDeployed = default(bool);

    /// <summary>
    /// 지상에 주둔했는지의 여부
    /// </summary>
    private bool _isDeployedGround = default(bool);

    /// <summary>
    /// 파괴 가능한 오브젝트 컴포넌트
    /// </summary>
    private Player.Bg.CompBgDestructibleObject _compBgDestructibleObject;

    /// <summary>
    /// 정보 보여주기 가능한 오브젝트 컴포넌트
    /// </summary>
    private Player.Bg.CompBgInformableObject _compBgInformableObject;

    /// <summary>
    /// 업그레이드 가능한 오브젝트 컴포넌트
    /// </summary>
    private Player.Bg.CompBgUpgradableObject _compBgUpgradableObject;

    /// <summary>
    /// 수리 가능한 오브젝트 컴포넌트
    /// </summary>
    private Player.Bg.CompBgRepairableObject _compBgRepairableObject;

    /// <summary>
    /// 타겟 리스트
    /// </summary>
    private System.Collections.Generic.Dictionary<string, Player.Common.Interface.IDestructible> _targetList = new System.Collections.Generic.Dictionary<string, Player.Common.Interface.IDestructible>();

    #endregion

    #region Override Methods

    /// <summary>
    /// Init() 오버라이드
    /// </summary>
    /// <param name="bgObject">길드홀 객체</param>
    public override void Init(Player.Bg.BgObject bgObject)
    {
        //길드홀 객체 설정
        this._bgGuildHall = bgObject as Player.Bg.BgGuildHall;

        //부모의 Init() 호출
        base.Init(bgObject);

        //파괴 가능한 오브젝트, 정보 보여주기 가능한 오브젝트, 업그레이드 가능한 오브젝트, 수리 가능한 오브젝트 컴포넌트 생성
        this._compBgDestructibleObject = new Player.Bg.CompBgDestructibleObject(bgObject);
        // All four helpers are built before the marks below are created, so every helper exists by
        // the time any UI is made.
        this._compBgInformableObject = new Player.Bg.CompBgInformableObject(bgObject);
        this._compBgUpgradableObject = new Player.Bg.CompBgUpgradableObject(bgObject);
        this._compBgRepairableObject = new Player.Bg.CompBgRepairableObject(bgObject);

        //길드 정보 생성
        this.CreateGuildHallMark();

        //길드전 표시 생성
        this.CreateGuildWarMark();
    }
    /// <summary>
    /// 길드 정보 생성
    /// </summary>
    public void CreateGuildHallMark()
    {
        //만약 레벨이 1 이상이고 길드 정보가 존재한다면
        if (this._bgGuildHall.bgProductTable.level >= 1 && this._playerData != null && 
            this._playerData.basicData != null && !string.IsNullOrEmpty(this._playerData.basicData.guildName) && !string.IsNullOrEmpty(this._playerData.basicData.guildSymbol))
        {
            //만약 UI 생성된 길드 정보가 있으면,
            if (this._uiGuildInfo != null)
            {
                //파괴
                this.RemoveGuildHallMark();
            }
            // Requires level 1 or above and a non-empty guild name and symbol; otherwise no mark
            // is created and no earlier mark is removed.
            this._uiGuildInfo = NguiController.instance.CreateUIGuildInfo(this._bgGuildHall);
        }
    }
    /// <summary>
    /// 길드 정보 파괴
    /// </summary>
    public void RemoveGuildHallMark()
    {
        // The object is destroyed but the field keeps its reference; only OnDestroy sets it to
        // null, so a later check against null still sees the destroyed object.
        if (this._uiGuildInfo != null)
        {
            UnityEngine.Object.Destroy(this._uiGuildInfo.gameObject);
        }
    }
    /// <summary>
    /// 길드전 표시 생성
    /// </summary>
    public void CreateGuildWarMark()
    {
        //만약 레벨이 1 이상이고 길드 정보가 존재한다면
        if (this._bgGuildHall.bgProductTable.level >= 1 && this._playerData != null &&
            this._playerData.basicData != null && !string.IsNullOrEmpty(this._playerData.basicData.guildName) && !string.IsNullOrEmpty(this._playerData.basicData.guildSymbol))
        {
            //건설, 방어, 방어 미션, 에디트, 트레이닝 모드라면
            if (Main.instance.gameMode == Main.GameModeType.BUILD ||
                Main.instance.gameMode == Main.GameModeType.DEFENSE ||
                Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION ||
                Main.instance.gameMode == Main.GameModeType.EDIT ||
                Main.instance.gameMode == Main.GameModeType.TRAINING)
            {
                //길드 정보 매니저의 길드전 상태가 길드전 1, 2 라면
                if (Main.instance.guildDataManager.guildWarStatus == Player.Guild.GuildWarStatus.WAR1 || Main.instance.guildDataManager.guildWarStatus == Player.Guild.GuildWarStatus.WAR2)
                {
                    //정보 매니저의 길드전에서 자신의 길드 상태가 NONE이라면
                    if (Main.instance.guildDataManager.guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.STANDARD)
                    {
                        //만약 UI 생성된 길드스 마크가 있으면,
                        if (this._guildWarEffectGo != null)
                        {
                            //파괴
                            this.RemoveGuildWarMark();
                        }
                        // Shown only in the listed modes, during WAR1 or WAR2, and only while the
                        // guild's war status is NONE.
                        this._guildWarEffectGo = NguiController.instance.CreateGuildWarEffect(this._bgGuildHall);
                    }
                }
            }
        }
    }
    /// <summary>
    /// 길드전 표시 파괴
    /// </summary>
    public void RemoveGuildWarMark()
    {
        // As with the guild mark, the reference is kept after Destroy.
        if (this._guildWarEffectGo != null)
        {
            UnityEngine.Object.Destroy(this._guildWarEffectGo);
        }
    }
    /// <summary>
    /// Arrange() 오버라이드
    /// </summary>
    public override void Arrange()
    {
        //부모의 Arrange() 호출
        base.Arrange();

        //파괴 가능한 오브젝트의 Arrange() 호출
        this._compBgDestructibleObject.Arrange();

        //모드 별 처리
        switch (Main.instance.gameMode)
        {
            // In attack-type modes with donated troops present, the hall registers itself on the
            // track map and resets its deployment flags so that troops can be sent again.
            case Main.GameModeType.ATTACK:
            case Main.GameModeType.TRAINING:
            case Main.GameModeType.GUILD_ATTACK:
                //공격에서 기부 부대가 있다면
                if (this._playerData.troopData.totalTroopObjectCountInDonation > 0)
                {
                    //지형지물 맵에 '주의' 지형지물 등록
                    Main.instance.currentBattleController.trackMap.RegisterDefenseBuilding(this);

                    this._isDeployed = false;

                    this._isDeployedGround = false;
                }
                // Other game modes leave the deployment flags unchanged.
                break; 
        }
    }
    /// <summary>
    /// OnDestroy() 오버라이드
    /// </summary>
    protected override void OnDestroy()
    {
        //길드정보, 길드정, 길드전표시를 파괴
        this.RemoveGuildHallMark();
        // The UI objects are destroyed before the references are cleared, so they do not outlive
        // the hall.
        this.RemoveGuildWarMark();

        //객체 null 처리
        this._bgGuildHall = null;
        this._uiGuildInfo = null;
        this._guildWarEffectGo = null;
        this._compBgDestructibleObject = null;
        this._compBgInformableObject = null;
        this._compBgUpgradableObject = null;
        this._compBgRepairableObject = null;

        //부모의 OnDestroy() 호출
        base.OnDestroy();
    }

    #endregion

    #region ICompBgDestructible Methods

    /// <summary>
    /// 일정량의 데미지를 줬을 때 호출되는 함수
    /// </summary>
    /// <param name="damage">데미지값</param>
    /// <param name="attackDirection">공격 방향</param>
    public void Damage(int damage, UnityEngine.Vector3 attackDirection)
    {
        // Valid only after Init.
        this._compBgDestructibleObject.Damage(damage, attackDirection);
    }
    /// <summary>
    /// 즉시 파괴될 때 호출되는 함수
    /// </summary>
    public void Destruct()
    {
        this._compBgDestructibleObject.Destruct();

        //길드정보, 길드정, 길드전표시를 파괴
        this.RemoveGuildHallMark();
        // Destruct also removes both markers so they do not stay above the wreck.
        this.RemoveGuildWarMark();
    }
    /// <summary>
    /// 타겟으로 설정됐을 때 호출되는 함수
    /// </summary>
    public void OnSetTarget()
    {
        this._compBgDestructibleObject.OnSetTarget();
    }
    /// <summary>
    /// 약탈 가능한 리소스의 컴포넌트 활성화 시키는 함수
    /// </summary>
    public void ShowResource()
    {
        this._compBgDestructibleObject.ShowResource();
    }
    /// <summary>
    /// 잔해를 제거시켜주는 함수
    /// </summary>
    public void RemoveWreckage()
    {
        this._compBgDestructibleObject.RemoveWreckage();
    }
    /// <summary>
    /// 파괴되는 과정을 보여주는 함수
    /// </summary>
    public void ShowDamagedBgObject()
    {
        this._compBgDestructibleObject.ShowDamagedBgObject();
    }

    #endregion

    #region ICompBgInformable Methods

    /// <summary>
    /// 정보를 클릭했을 때 호출되는 함수
    /// </summary>
    public void Inform()
    {
        this._compBgInformableObject.Inform();
    }

    #endregion

    #region ICompBgUpgradable Methods

    /// <summary>
    /// 업그레이드 버튼 눌렀을 때 호출되는 함수
    /// </summary>
    public void Upgrade()
    {
        // Valid only after Init.
        this._compBgUpgradableObject.Upgrade();
    }
    /// <summary>
    /// 업그레이드 취소하기 버튼 눌렀을 때 호출되는 함수
    /// </summary>
    public void CancelUpgrade()
    {
        this._compBgUpgradableObject.CancelUpgrade();
    }
    /// <summary>
    /// 업그레이드 완료하기 버튼 눌렀을 때 호출되는 함수
    /// </summary>
    public void FinishUpgradeNow()
    {
        this._compBgUpgradableObject.FinishUpgradeNow();
    }
    /// <summary>
    /// 업그레이드 사인 표시 없애는 함수
    /// </summary>
    public void HideBgUpgradableSign()
    {
        this._compBgUpgradableObject.HideBgUpgradableSign();
    }
    /// <summary>
    /// 업그레이드 사인 표시 체크하는 함수
    /// </summary>
    public void CheckBgUpgradableSign()
    {
        this._compBgUpgradableObject.CheckBgUpgradableSign();
    }

    #endregion

    #region ICompBgRepairable Methods

    /// <summary>
    /// 수리하기 버튼 눌렀을 때 호출되는 함수
    /// </summary>
    public void Repair()
    {
        // Valid only after Init.
        this._compBgRepairableObject.Repair();
    }
    /// <summary>
    /// 수리 취소하기 버튼 눌렀을 때 호출되는 함수
    /// </summary>
    public void CancelRepair()
    {
        this._compBgRepairableObject.CancelRepair();
    }
    /// <summary>
    /// 수리 완료하기 버튼 눌렀을 때 호출되는 함수
    /// </summary>
    public void FinishRepairNow()
    {
        this._compBgRepairableObject.FinishRepairNow();
    }

    #endregion

    #region ITargetable Methods

    public void InitTarget()
    {
        this._targetList.Clear();
    }

    /// <summary>
    /// 타겟(파괴 가능한 객체)을 넣는 함수
    /// </summary>
    /// <param name="target">파괴 가능한 객체</param>
    public void AddTarget(Player.Common.Interface.IDestructible target)
    {
        //만약 길드홀이 파괴됐다면, 타겟을 추가하지 않는다. 파괴된 것 위에 또 파괴 발생 방지
        if (this._bgGuildHall.isAlive == false)
        {
            // Once the hall is dead, new targets are ignored, so no troops are deployed from a
            // destroyed hall.
            return;
        }

        //만약 타겟 목록에 id 키가 존재하지 않는다면,
        if (this._targetList.ContainsKey(target.id) == false)
        {
            //객체 추가
            this._targetList.Add(target.id, target);

            //만약 지상에 부대를 주둔시키지 않았다면,
            if (this._isDeployedGround == false)
            {
                //기부부대 주둔시키기
                this.DeployDefenseDonationTroops(target);
            }
        }
    }
    /// <summary>
    /// 타겟(파괴 가능한 객체)을 제거하는 함수
    /// </summary>
    /// <param name="target">파괴 가능한 객체</param>
    public void RemoveTarget(Player.Common.Interface.IDestructible target)
    {
        //만약 타겟 목록에 id 키가 존재한다면,
        if (this._targetList.ContainsKey(target.id) == true)
        {
            //객체 제거
            this._targetList.Remove(target.id);
        }
    }

    #endregion
    /// <summary>
    /// 지형지물의 중심점을 기준으로 기부 부대들을 배치하는 함수
    /// </summary>
    /// <param name="target">타겟</param>
    private void DeployDefenseDonationTroops(Player.Common.Interface.IDestructible target)
    {
        //타겟이 지상 타입이라면, 지상 부대들을 배치
        if (target.isGroundType == true)
        {
            // Without a battle controller nothing is deployed, but the flag below is still set, so
            // no later attempt is made.
            if (Main.instance.currentBattleController != null)
            {
                //첫번재 파라미터에 부대들의 배치를 시킬 위치를 넘겨주고, 2번째 파라미터에 지상 부대인지 길드 부대인지를 넘긴다.
                Main.instance.currentBattleController.DeployDefenseTroopObjectInDonation(this.centerPoint, true);
            }

            // Ground troops are sent at most once per Arrange cycle; after this, AddTarget stops
            // deploying.
            this._isDeployedGround = true;
        }
        //이미 길드홀이 감지된 상태가 아니라면, 길드홀의 감지에 따른 길드 부대들을 배치
        else if (this._isDeployed == false)
        {
            if (Main.instance.currentBattleController != null)
            {
                // Air-triggered deployment happens only while _isDeployed is false.
                Main.instance.currentBattleController.DeployDefenseTroopObjectInDonation(this.centerPoint, false);
            }
        }

        // Set on both paths, so a ground target arriving first also blocks any later air-triggered
        // deployment.
        this._isDeployed = true;
    }
}
