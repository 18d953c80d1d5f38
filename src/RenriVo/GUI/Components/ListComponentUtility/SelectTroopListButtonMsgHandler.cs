/*
 * Passes a troop button's click to the delegate set in Init, along with this GameObject and its
 * troop type; Init also sets IsButtonEnable to true.
 */
using UnityEngine;

using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using Player.Hero;
using Player;
using Player.Troop;

using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components.ListComponent;

namespace RenriVo.GUI.Components.ListComponentUtility
{
	public class SelectTroopListButtonMsgHandler : MonoBehaviour
	{
		public delegate void OnClickTroopDelegate(GameObject obj, TroopType troopType);
		public OnClickTroopDelegate onClickTroopHandler;
		public TroopType troopType;
		public bool IsButtonEnable = false;
		
		public void Init(OnClickTroopDelegate handler, TroopType troopType)
		{
			this.onClickTroopHandler = handler;
			this.troopType = troopType;
			this.IsButtonEnable = true;
		}

		/// <summary>
		/// Does nothing until a handler has been set; IsButtonEnable is not checked here.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickTroopButton()
		{
			if(onClickTroopHandler != null)
			{
				onClickTroopHandler(gameObject, troopType);
			}
		}
	}
}
