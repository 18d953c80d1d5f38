/*
 * Fills a scrollable grid with one entry per owned hero, ordered by grade and then by level with
 * the higher values first. Init rebuilds the list each time the window opens: it removes the old
 * grid children, copies and sorts the player's heroes, then creates a scaled prefab for each one
 * and tells the circular grid to lay them out.
 */
using Player.Skill;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Player.Hero;

public class HeroSupportWindow : BaseWindow
{
    public GameObject heroListComponentPrefab;
    public UIDraggablePanel heroDarggablePanel;
    public UICircularContents heroListGrid;

    private List<PlaceListButtonMsgHandler> _buttonMsgHandlerList = new List<PlaceListButtonMsgHandler>();
    private List<HeroObject> _heroObjects = new List<HeroObject>();
    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);
        SetHeroList();

    }

    public override void Close()
    {
        base.Close();
    }

    private void Update()
    {

    }
    /// <summary>
    /// Rebuilds from scratch on each call, so entries for removed heroes do not remain.
    /// </summary>
    private void SetHeroList()
    {
        _heroObjects.Clear();
        _buttonMsgHandlerList.Clear();

        var tempTransforms = heroListGrid.GetComponentsInChildren<Transform>(true);

        var i = 0;
        // GetComponentsInChildren also returns the grid's own transform, which is the first entry
        // and is skipped, so only the children are detached and destroyed.
        foreach (var tempTransform in tempTransforms)
        {
            ++i;
            if (i == 1)
                continue;

            tempTransform.parent = null;
            Destroy(tempTransform.gameObject);
        }

        // Sorts a copy so the order of the player's hero list is left as it is.
        _heroObjects = new List<HeroObject>(Main.instance.myPlayerDataManager.playerData.heroData.heroObjects);

        // The parameters are swapped (cmp1 is compared to cmp2), which reverses the order: higher
        // grade comes first, and within the same grade the higher level does.
        _heroObjects.Sort((HeroObject cmp2, HeroObject cmp1) =>
        {
            HeroProductTable heroProductTable1 = cmp1.heroProductTable;
            HeroProductTable heroProductTable2 = cmp2.heroProductTable;

            if (heroProductTable1.grade == heroProductTable2.grade)
                return heroProductTable1.level.CompareTo(heroProductTable2.level);

            return heroProductTable1.grade.CompareTo(heroProductTable2.grade);
        });

        for (i = 0; i < _heroObjects.Count; ++i)
        {
            var heroObject = _heroObjects[i];
            GameObject topPlaceListButtonObject = Instantiate(heroListComponentPrefab) as GameObject;
            var topPlaceListHandler = topPlaceListButtonObject.AddComponent<PlaceListButtonMsgHandler>();
            topPlaceListHandler.transform.parent = heroListGrid.transform;
            topPlaceListHandler.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            topPlaceListHandler.transform.localPosition = Vector3.zero;

            topPlaceListHandler.Init(heroObject, heroListGrid);

            // Cell width follows the entry's collider width times the same 1.2 scale set above,
            // e.g. a collider 100 wide gives a 120 cell; it is reassigned for each entry.
            heroListGrid.cellWidth = topPlaceListHandler.heroListComponent.checkboxGo.GetComponent<BoxCollider>().size.x * 1.2f;


            _buttonMsgHandlerList.Add(topPlaceListHandler);
        }

        // Asks the circular grid to lay out the new children.
        heroListGrid.excuteNow = true;
    }

    private void OnClickCloseButton()
    {
        WindowManager.instance.PopWindow();
    }


    /// <summary>
    /// Coroutine that waits one frame before resetting the target's draggable panel to the start,
    /// so the reset happens after the grid has laid out.
    /// </summary>
    public IEnumerator RefreshList(Transform targetTrans)
    {
        yield return null;
        targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0.0f, 0.0f, false);
    }


}
