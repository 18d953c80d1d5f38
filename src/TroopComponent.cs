/*
 * Shows a troop stack: the count is kept in a SecureInt and shown as "x5", and the level as stars.
 */
using UnityEngine;
using RenriVo.Base;

public class TroopComponent : MonoBehaviour
{
	public UILabel troopCountLabel;
	public UILabel troopLevelLabel;
	public UISprite troopImage;
	public UISprite troopCountBackgroundImg;

	private SecureInt _count = new SecureInt(false);

	public int count
	{
		get
		{
			return _count.value;
		}
		set
		{
			_count.value = value;
		}
	}

	public void Init(int troopNum, int troopLevel)
	{
		count = troopNum;
		troopCountLabel.text = string.Format("x{0}", troopNum);

		string starStr = string.Empty;
		// One asterisk per level: 3 gives "***"; zero or less leaves the label empty.
		for (int i = 0; i < troopLevel; ++i)
		{
			starStr += "*";
		}
		troopLevelLabel.text = starStr;
	}
}
