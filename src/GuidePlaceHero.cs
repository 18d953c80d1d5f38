/*
 * Guide step that is satisfied when a hero is newly placed in a temple, or moved to another
 * temple, after GuideStart. GuideStart snapshots each temple hero's id with its temple id. Each
 * condition check first drops heroes that have left temples from the snapshot, then compares the
 * current list against it.
 */
using System.Collections.Generic;
using Player;
using Player.Hero;

public class GuidePlaceHero : GuideBase
{
    /// <summary>
    /// Keeps checks made before the first snapshot false, including the one base.GuideStart runs
    /// before the snapshot is taken.
    /// </summary>
    private bool _isHeroPlacedTempleListReady;
    private Dictionary<string, string> _heroPlacedInTempleList = new Dictionary<string, string>();

    public override void GuideStart()
    {
        base.GuideStart();
        _heroPlacedInTempleList.Clear();
        List<HeroObject> heroObjectList = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectListInTemple();
        foreach (HeroObject heroObject in heroObjectList)
        {
            // Dictionary.Add throws on a duplicate key, so each hero id must appear once in the
            // list.
            _heroPlacedInTempleList.Add(heroObject.id, heroObject.currentBgHeroTempleId);
        }

        _isHeroPlacedTempleListReady = true;
    }

    public override void GuideEnd()
    {
        base.GuideEnd();
    }

    public override bool IsUseNextGuideForConditionCheck()
    {
        return true;
    }

    public override bool IsGuideConditionSatisfied()
    {
        if (!_isHeroPlacedTempleListReady) return false;

        List<HeroObject> nowHeroObjectList = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectListInTemple();

        List<string> leaveHeroObjectIdList = new List<string>();
        foreach (KeyValuePair<string, string> entry in _heroPlacedInTempleList)
        {
            string previousHeroObjectId = entry.Key;
            bool isHeroExistInList = false;
            foreach (HeroObject nowHeroObject in nowHeroObjectList)
            {
                if (previousHeroObjectId.Equals(nowHeroObject.id))
                {
                    isHeroExistInList = true;
                    break;
                }
            }

            if (!isHeroExistInList)
            {
                leaveHeroObjectIdList.Add(previousHeroObjectId);
            }
        }

        // Because departed heroes are forgotten, a hero removed and later placed back counts as
        // newly placed. Example: snapshot {A:T1, B:T2}, now A in T3 and B gone: B is dropped, A's
        // temple differs, so the result is true.
        foreach (string id in leaveHeroObjectIdList)
        {
            _heroPlacedInTempleList.Remove(id);
        }

        foreach (HeroObject nowHeroObject in nowHeroObjectList)
        {
            if (!_heroPlacedInTempleList.ContainsKey(nowHeroObject.id))
                return true;

            if (!_heroPlacedInTempleList[nowHeroObject.id].Equals(nowHeroObject.currentBgHeroTempleId))
                return true;
        }

        return false;
    }
}
