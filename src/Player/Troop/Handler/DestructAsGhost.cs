/*
 * Destruction handler for the GHOST type: it keeps all base behaviour and only runs the base Init
 * on the given troop.
 */
using UnityEngine;
using Player.Common.Interface;
using Player.Replay;

using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.GUI;

using Player.Component;
using Player.Troop.FSM;
using RenriVo.Base;

namespace Player.Troop.Handler
{
	public class DestructAsGhost : DestructionHandler
	{
		public DestructAsGhost(TroopObject troopObject)
		{
			Init(troopObject);
		}
	}
}
