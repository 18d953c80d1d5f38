/*
 * Target search for a hero that adds no behaviour of its own: the constructor and SearchTarget
 * pass straight through to FindTargetHandler.
 */
using Player.Component.Interface;
using Player.Hero;
using Player.Hero.Handler;
using UnityEngine;

public class AirFindTargetHero : FindTargetHandler
{
    public AirFindTargetHero(HeroObject _heroObject) : base(_heroObject)
    {
    }


    public override void SearchTarget(Vector3 position, float searchRange, FindTargetCompleteEvent findTargetCompleteEvent)
    {
        base.SearchTarget(position, searchRange, findTargetCompleteEvent);
    }
}
