/*
 * Fills the opponent's panel during an attack: nickname, level, trophy amounts for winning and
 * losing, guild name and mark, and how much gold, nectar and aether is still left to plunder.
 * OnEnable writes the fixed text, and InitUI sets the starting amounts and the guild display.
 * Update then polls the player data every frame and redraws a resource only when its remaining
 * amount differs from the cached _prev value.
 */
using UnityEngine;
using Player.Bg;
using Player.Obstacle;
using RenriVo.GUI;
using LocalizationSystem;
using RenriVo.Controller;

namespace RenriVo.GUI.Hud
{
  public class AttackModeEnemyInfoUI : PlayerInfoUI
  {
    public UILabel enemyNameLabel;
    public UILabel enemyLevelLabel;
    public UILabel guildNameLabel;
    public UITexture guildImage;
    /// <summary>
    /// winTrophy and loseTrophy show the trophy amounts read from the attack controller when the
    /// panel is enabled, not from the player data.
    /// </summary>
    public UILabel winTrophy;
    public UILabel loseTrophy;
    
    #region 갱신들
    
    /// <summary>
    /// UI 갱신
    /// </summary>
    protected override void Update()
    {
      Player.PlayerData pData = Main.instance.myPlayerDataManager.playerData;
      
      // Returns without touching the UI until both the local data and the opponent's data are
      // loaded, so the cached values stay as they were.
      if(pData == null || pData.enemyPlayerData == null)
        return;
      Player.PlayerData enemyData = pData.enemyPlayerData;
      
      // 공격모드에서는 리소스가 세는 것을 해주지 않는다.
      int plunderableGold = Mathf.Max(enemyData.bgData.totalPlunderableGold - enemyData.bgData.totalPlunderedGold, 0);
      // Remaining loot is clamped at zero: with 5000 plunderable and 5200 plundered gold the label
      // shows 0, not -200. The cache comparison limits label redraws to frames where the value
      // actually moved.
      if (_prevGold != plunderableGold)
      {
        _prevGold = plunderableGold;
        UpdateGoldUI(_prevGold);
      }
      
      int plunderableNectar = Mathf.Max(enemyData.bgData.totalPlunderableNectar - enemyData.bgData.totalPlunderedNectar, 0);
      if (_prevNectar != plunderableNectar)
      {
        _prevNectar = plunderableNectar;
        UpdateNectarUI(_prevNectar);
      }
      
      int plunderableAether = Mathf.Max(enemyData.bgData.totalPlunderableAether - enemyData.bgData.totalPlunderedAether, 0);
      if (_prevAether != plunderableAether)
      {
        _prevAether = plunderableAether;
        UpdateAetherUI(_prevAether);
      }
    }
    #endregion
    
    protected override void OnEnable()
    {
      base.OnEnable();
      
      if(enemyNameLabel != null)
      {
        // Unlike Update, this reads the opponent's data without a null check, so the opponent is
        // expected to be loaded before the panel is enabled.
        enemyNameLabel.text = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.basicData.nickname;
      }
      
      if(enemyLevelLabel != null)
      {
        enemyLevelLabel.text = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.basicData.level.ToString();
      }

      if(winTrophy != null){
          winTrophy.text = Main.instance.attackController.winTrophy.ToString();
      }

      if(loseTrophy != null){
          loseTrophy.text = Main.instance.attackController.loseTrophy.ToString();
      }
    }
    
    /// <summary>
    /// UI 초기화
    /// </summary>
    protected override void InitUI()
    {
      Player.PlayerData pData = Main.instance.myPlayerDataManager.playerData;
      
      if(pData == null || pData.enemyPlayerData == null)
        return;
        
      Player.PlayerData enemyData = pData.enemyPlayerData; 
      #region 골드 초기화
      int plunderableGold = Mathf.Max(enemyData.bgData.totalPlunderableGold - enemyData.bgData.totalPlunderedGold, 0); //약탈 가능한 획득 골드량 - 약탈해서 획득한 골드량
      
      if (goldTween != null)
      {
        // Writes the amount straight into the first label under the tween object, inactive ones
        // included, so the starting amount appears at once. The cache comparison below then
        // redraws only if the value differs from the cache.
        goldTween.GetComponentsInChildren<UILabel>(true)[0].text = plunderableGold.ToString();  ///< 리소스를 새는 것을 방지, 갱신될 때까지 텍스트를 고정시킨다.
      }
      
      if (_prevGold != plunderableGold)
      {
        _prevGold = plunderableGold;
        UpdateGoldUI(_prevGold);
      }
      #endregion
      
      #region 영양분 초기화
      int plunderableNectar = Mathf.Max(enemyData.bgData.totalPlunderableNectar - enemyData.bgData.totalPlunderedNectar, 0);
      
      if (nectarTween != null)
      {
        nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = plunderableNectar.ToString(); ///< 리소스를 새는 것을 방지, 갱신될 때까지 텍스트를 고정시킨다.
      }
      
      if (_prevNectar != plunderableNectar)
      {
        _prevNectar = plunderableNectar;
        UpdateNectarUI(_prevNectar);
      }
      #endregion
      
      #region 에테르 초기화
      int plunderableAether = Mathf.Max(enemyData.bgData.totalPlunderableAether - enemyData.bgData.totalPlunderedAether, 0);
      
      if (aetherTween != null)
      {
        aetherTween.GetComponentsInChildren<UILabel>(true)[0].text = plunderableAether.ToString(); ///< 리소스를 새는 것을 방지, 갱신될 때까지 텍스트를 고정시킨다.
      }
      
      if (_prevAether != plunderableAether)
      {
        _prevAether = plunderableAether;
        UpdateAetherUI(_prevAether);
      }
      #endregion
      
      #region 길드 마크, 길드 이름 초기화
      // A guild id above zero means the opponent is in a guild. The mark is drawn through the
      // local player's basicData helper using the opponent's symbol. Otherwise the shared no-guild
      // display fills both the image and the name label.
      if (enemyData.basicData.guildUid > 0)
      {
        if(guildNameLabel != null)
        {
          guildNameLabel.text = enemyData.basicData.guildName; //길드이름텍스트
        }
        
        Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildImage, enemyData.basicData.guildSymbol);
      }
      else
      {
        Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildImage, guildNameLabel);
      }
      #endregion
    }
  }
}
