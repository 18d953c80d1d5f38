/*
 * Destruction handler that DestructionHandler.Create builds for the GHOST type; it adds nothing to
 * its base's damage and destruction behaviour.
 */
using UnityEngine;
using Player.Component;
using Player.Component.Interface;
using Player.Component.Utilities;
using Player.Hero;
using Player.Hero.FSM;
using Player.Common.Interface;
using Player.Replay;
using RenriVo.Controller;


namespace Player.Hero.Handler
{
	public class DestructAsGhostHero : DestructionHandler 
	{

		public DestructAsGhostHero(BaseHeroObject baseHeroObject):base(baseHeroObject){}

	}
}
