/*
 * Shows a hero held for a limited term and lets the player buy it with gems. Init takes the hero
 * id as a string and finds the hero in the player's hero data. It fills the equipment list and
 * info summary, then shows the gem price of the level-1 product for the hero's type. Update
 * redraws the remaining term against server time every frame. The purchase handler checks hero
 * slots, then the gem balance, before queuing a confirmation popup with the same id. Close
 * destroys the hero model held by the info component.
 */
namespace RenriVo.GUI.Windows {
  using AssistantSystem.J;
  using BaseSystem;
  using Base;
  using Controller;
  using LocalizationSystem;
  using Player;
  using Player.Hero;
  using Player.Skill;
  using Popup;
  using System;
  using UnityEngine;

  public class TermHeroPurchaseWindow : BaseWindow {
    string _selectedHeroObjectId;

    public HeroObject cachedSelectedHero;
    public RenriVo.GUI.Components.HeroManageInfoComponent infoWithList;
    public UILabel expiredTimeLabel;
    public UILabel purchaseGem;
    public HeroEquipmentListInfo heroEquipmentListInfo;

    public override void Init(object windowInitArg) {
      base.Init(windowInitArg);

      // A null argument leaves cachedSelectedHero unset, so Update shows zero and the purchase
      // button does nothing.
      if (windowInitArg == null) return;
      _selectedHeroObjectId = windowInitArg as string;

      var heroData = Main.instance.myPlayerDataManager.playerData.heroData;
      cachedSelectedHero = heroData.GetHeroObjectByHeroID(_selectedHeroObjectId);
      heroEquipmentListInfo.SetEquipments(cachedSelectedHero);
      infoWithList.Init();
      infoWithList.SetInfoSummaryUI(cachedSelectedHero.id, true);

      var type = cachedSelectedHero.heroProductTable.heroType;
      // The price always comes from level 1 of the hero's type, not from the hero's own product
      // row. The purchase handler repeats this lookup, so the label and the gem check agree.
      var targetHeroProductTable = HeroTable.instance.GetHeroProductTable(type, 1);
      purchaseGem.text = targetHeroProductTable.priceGem.ToString();
    }

    public override void Close() {
      base.Close();
      DestroyUIHero();
    }

    protected override void Update() {
      // This runs every frame. Once term_end_ts is at or before the server's current time, the
      // same text shows 0. Math.Max keeps a negative remaining value from reaching the formatter.
      if (cachedSelectedHero != null && cachedSelectedHero.term_end_ts > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()) {
        var value = JWWW.instance.serverTimestamp.GetRemainingTime(cachedSelectedHero.term_end_ts);
        expiredTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_CheckTime),
                                              JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(Math.Max(0, value)));
      } else {
        expiredTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_CheckTime), 0);
      }
    }


    [Beebyte.Obfuscator.SkipRename]
    public void OnClickCloseButton() {
      WindowManager.instance.PopWindow();
    }

    [Beebyte.Obfuscator.SkipRename]
    void OnClickPurchaseHeroButton() {
      if (cachedSelectedHero != null && cachedSelectedHero.isPurchase()) {
        var playerData = Controller.Main.instance.myPlayerDataManager.playerData;
        // Slots are checked before gems, so a player with no free slot never sees the gem
        // shortfall message.
        if (playerData.heroData.availableSpace > 0) {
          var type = cachedSelectedHero.heroProductTable.heroType;
          var targetHeroProductTable = HeroTable.instance.GetHeroProductTable(type, 1);

          // The balance may equal the price: for example, 300 gems against a 300 price passes.
          if (playerData.basicData.gem >= targetHeroProductTable.priceGem) {
            PopupManager.instance.Enqueue<TermHeroPurchasePopup>(_selectedHeroObjectId);
          }
          else {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem));
            RenriVo.GUI.Popup.PopupHelper.instance.NeedGemPopup();
          }
        } else {
          // At the slot cap only a warning shows. Below it, a one-slot purchase popup is offered
          // and given this handler as its callback.
          if (playerData.heroData.heroSlotCount >= ConfigDataTable.instance.heroLimitMaxCount) {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning));
          }
          else {
            NguiController.instance.ShowNotEnoughHeroSlotPopup(1, OnClickPurchaseHeroButton);
          }
        }
      }
    }


    /// <summary>
    /// This clears the hero object cached by the info component, which is not necessarily this
    /// window's own cachedSelectedHero.
    /// </summary>
    public void DestroyUIHero() {
      if (infoWithList.cachedSelectedHero != null) {
        infoWithList.cachedSelectedHero.DestroyHeroGo();
      }
    }

    void ShowTooltip(string tooltipText) {
      Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.TOP_LEFT);
    }

    [Beebyte.Obfuscator.SkipRename]
    void ShowPassiveSkill() {
      if (cachedSelectedHero.currentHeroPassiveSkillTable != null) {
        var skill = cachedSelectedHero.currentHeroPassiveSkillTable;
        ShowTooltip(string.Format("{0} (Lv{1})\n{2}", skill.name, skill.level, skill.desc));
      }
    }

    [Beebyte.Obfuscator.SkipRename]
    void ShowFirstActiveSkill() {
      if (cachedSelectedHero.currentHeroActiveSkillTable != null) {
        var skill = cachedSelectedHero.currentHeroActiveSkillTable;
        var nextLevel = 0;
        var requiredLevel = 0;
        string nextLevelText = null;
        // Below level 4, the tooltip shows the next level and the hero level it needs. The list is
        // indexed by the current skill level, so skill level 2 reads entry 2 as the requirement
        // for level 3. Level 4 and above show the last-level text.
        if (skill.level < 4) {
          nextLevel = skill.level + 1;
          requiredLevel = ConfigDataTable.instance.changeActiveSkillByHeroLevelList[skill.level];
          nextLevelText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Skill_NextLevel), nextLevel, requiredLevel);
        } else {
          nextLevelText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Skill_LastLevel), skill.level);
        }

        ShowTooltip(string.Format("{0} (Lv{1})\n{2}\n{3}", skill.name, skill.level, skill.desc, nextLevelText));
      }
    }

    [Beebyte.Obfuscator.SkipRename]
    void ShowDefenseSkill() {
      if (cachedSelectedHero.currentHeroDefenseSkillTable != null) {
        var skill = cachedSelectedHero.currentHeroDefenseSkillTable;
        ShowTooltip(string.Format("{0} (Lv{1})\n{2}", skill.name, skill.level, skill.desc));
      }
    }
  }
}
