/*
 * Guide step that is satisfied once the player's createdHeroCount reaches targetCount; a
 * targetCount of zero or less is satisfied at once.
 */
using Player;

public class GuideSummonHero : GuideBase
{
    public int targetCount;

    public override void GuideStart()
    {
        base.GuideStart();
    }

    public override void GuideEnd()
    {
        base.GuideEnd();
    }

    public override bool IsGuideConditionSatisfied()
    {
        if (Main.instance.myPlayerDataManager.playerData.heroData.createdHeroCount >= targetCount)
        {
            return true;
        }
        return false;
    }
}
