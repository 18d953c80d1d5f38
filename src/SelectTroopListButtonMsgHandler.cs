/*
 * Holds a troop type and a callback, both set by Init. A tap passes this GameObject and the troop
 * type to the callback when one is set.
 */
using UnityEngine;
using Player.Troop;

public class SelectTroopListButtonMsgHandler : MonoBehaviour 
{
	public delegate void OnClickTroopDelegate(GameObject obj, TroopType troopType);
	public OnClickTroopDelegate onClickTroopHandler;

	public TroopType troopType;

	public bool IsButtonEnable;

	public void Init(OnClickTroopDelegate handler, TroopType troopType)
	{
		onClickTroopHandler = handler;
		this.troopType = troopType;

		IsButtonEnable = true;
	}

	void OnClickTroopButton()
	{
		if(onClickTroopHandler != null)
			onClickTroopHandler(gameObject, troopType);
	}	
}
