/*
 * Gives a troop the inherited destruction handling by initialising it with that troop.
 */
using UnityEngine;
using Player;
using Player.Effect;
using Player.Component.Interface;
using Player.Troop;
using Player.Troop.Handler;

public class DestructAsGhost : DestructionHandler {
	public DestructAsGhost(TroopObject troopObject){
		Init(troopObject);		
	}
}
