/*
 * Destruction handler that inherits everything from DestructionHandler and declares only a
 * constructor.
 */
using Player.Component.Interface;
using Player.Hero;
using Player.Hero.Handler;
using UnityEngine;

public class DestructAsGhostHero : DestructionHandler
{
    public DestructAsGhostHero(HeroObject _heroObject) : base(_heroObject)
    {
    }
}
