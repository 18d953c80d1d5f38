/*
 * Holds a troop entry's thumbnail sprite and its count and level labels.
 */
using UnityEngine;

namespace RenriVo.GUI.Components.ListComponent;

public class TroopListComponent : MonoBehaviour
{
	public UISprite troopThumnailSprite;
	public UILabel troopCountLabel;
	public UILabel troopLevelLabel;
}
