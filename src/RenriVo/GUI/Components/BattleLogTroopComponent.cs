/*
 * Fills a battle log troop cell with a thumbnail, an "x" count and one star per troop level.
 */
#region	Includes

using UnityEngine;

using Player.Troop;

#endregion Includes



namespace RenriVo.GUI.Components
{
	public class BattleLogTroopComponent : MonoBehaviour
	{
		#region	Attribute
		
		public UILabel troopCountLabel;
		public UILabel troopLevelLabel;
		public UISprite troopThumb;
		
		#endregion Attribute



		#region	Public Function

		public void Init(TroopType troopType, int troopCount, int troopLevel)
		{
			// Trojan horse and donation use fixed sprites. Other types build the name from the
			// lowercased enum name.
			if (troopType == TroopType.TROJANHORSE)
			{
				troopThumb.spriteName = "TroopCircleButton_troySmall";
			}
			else if (troopType == TroopType.DONATION)
			{
				troopThumb.spriteName = "HudBgMenuIcon_Guild";
				// Only the donation icon gets a fixed scale; the other branches leave the scale as
				// it was.
				troopThumb.transform.localScale = new Vector3(46, 51.7f, 1);
			}
			else
			{
				troopThumb.spriteName = string.Format("TroopCircleButton_{0}Small", troopType.ToString().ToLower());
			}
			
			troopCountLabel.text = string.Format("x{0}", troopCount);

			troopLevelLabel.text = string.Empty;

			for (int i = 0; i < troopLevel; i++)
			{
				troopLevelLabel.text += "*";
			}
		}

		#endregion Public Function
	}
}
