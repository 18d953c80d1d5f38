/*
 * Forwards a click to the target LaboratoryWindow with this button's troop type.
 */
using UnityEngine;
using Player.Troop;

public class LaboratoryOnClickComponent : MonoBehaviour {

	public TroopType troopType;
	
	public LaboratoryWindow target;
	
	void OnClick() {
		target.OnClickTroopButton(troopType);
	}
	
}
