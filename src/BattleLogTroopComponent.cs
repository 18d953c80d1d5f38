/*
 * Shows one troop type in a battle log: a thumbnail sprite, the count as "x{n}" and the level as a
 * row of asterisks.
 */
using UnityEngine;

using System;

public class BattleLogTroopComponent : MonoBehaviour {
	public UILabel				troopCountLabel		= null;
	public UILabel				troopLevelLabel		= null;
	public UISprite				troopThumb			= null;

	public void Init(Player.Troop.TroopType troopType, int troopCount, int troopLevel) {
		if (troopType == Player.Troop.TroopType.TROJANHORSE) {
			troopThumb.spriteName				= "TroopCircleButton_troySmall";
		} else if(troopType == Player.Troop.TroopType.DONATION) {
			troopThumb.spriteName				= "HudBgMenuIcon_Guild";
			// Only the donation icon gets a fixed scale. The other branches keep whatever scale
			// the sprite already has.
			troopThumb.transform.localScale		= new Vector3(46.0f, 51.7f, 1.0f);
		} else {
			// Other troop types build the sprite name from the lower-case enum name between a
			// fixed prefix and suffix.
			troopThumb.spriteName				= string.Format("TroopCircleButton_{0}Small", troopType.ToString().ToLower());
		}

		troopCountLabel.text					= string.Format("x{0}", troopCount);

		troopLevelLabel.text					= string.Empty;
		// One asterisk is added per level, so level 3 shows "***". Zero or a negative level leaves
		// the label empty.
		for(int index = 0; index < troopLevel; index++) {
			troopLevelLabel.text += "*";
		}
	}
}
