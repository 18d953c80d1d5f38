/*
 * Shows the player's gold, nectar and gems during a defense mission, adding resources gained in
 * the mission to the stored totals. InitUI seeds the inherited _prev values and bars from player
 * data. Update then recomputes the displayed values each frame.
 */
using UnityEngine;

public class DefenseModeMyInfoUI : PlayerInfoUI
{
	//지속적으로 체크해줘야 하는 값
	private int _currentNectarCapacity;
	private int _currentGoldCapacity;

	protected override void Update()
	{
		// Displayed gold is stored gold plus mission gold, capped at capacity: 900 + 300 with
		// capacity 1000 shows 1000. The bar is redrawn only when that value changes.
		int currentGold = Mathf.Min(Main.instance.myPlayerDataManager.playerData.bgData.totalGold 
			                          + Main.instance.defenseMissionController.acquiredGold, _prevGoldCapacity);
		if(_prevGold != currentGold)
		{
			_prevGold = currentGold;
			
			UpdateGoldBarUI(_prevGold, _prevGoldCapacity);
		}
		
		// Nectar uses the same capped sum and the same change check as gold.
		int currentNectar = Mathf.Min(Main.instance.myPlayerDataManager.playerData.bgData.totalNectar 
			                            + Main.instance.defenseMissionController.acquiredNectar, _prevNectarCapacity);
		if(_prevNectar != currentNectar)
		{
			_prevNectar = currentNectar;
			
			UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
	}

	protected override void InitUI()
	{
		//Gold
		_prevGold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
		_prevGoldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;

		// The text goes on the first UILabel under the tween, inactive ones included. Without a
		// tween, only the max display and bar are set.
		if(goldTween != null)
			goldTween.GetComponentsInChildren<UILabel>(true)[0].text = _prevGold.ToString();
		UpdateGoldMaxUI(_prevGoldCapacity);
		UpdateGoldBarUI(_prevGold, _prevGoldCapacity);

		//Nectar
		_prevNectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
		_prevNectarCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
		
		if(nectarTween != null)		
			nectarTween.GetComponentsInChildren<UILabel>(true)[0].text = _prevNectar.ToString();
		UpdateNectarMaxUI(_prevNectarCapacity);
		UpdateNectarBarUI(_prevNectar, _prevNectarCapacity);

		//Gem
		gem.text = Main.instance.myPlayerDataManager.playerData.basicData.gem.ToString();
	}
}
