/*
 * Shows the friend-boosting resources waiting to be collected and moves as many of them into gold
 * and nectar storage as capacity allows. Init clears the list and, when a social connection is
 * active, asks the server for the latest boosting data, whose callback recalculates totals and
 * rebuilds the list. With no connection it runs that callback directly. Collecting picks the
 * entries that fit, sends them to the server, stores the resources, removes the collected entries
 * from SocialData, and then calls Init again so the window redraws from the updated data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using LocalizationSystem;
using Player.Bg;
using Player.Social;

public class SocialResourceWindow : BaseWindow {
    /// <summary>
    /// UI
    /// </summary>
    public GameObject productionListComponentGo;
    /// <summary>
    /// Recycling grid: it holds only as many item objects as fit in the panel and rebinds them to
    /// data indices through OnItemChangeHandler while scrolling.
    /// </summary>
    public UICircularContents productionListGrid;
    public UIDraggablePanel productionListPanel;
    public GameObject resourcesNotExist;
    public GameObject resourcesExist;

    public UILabel totalGoldLabel;
    public UILabel totalNectarLabel;

    public UIImageButton collectButton;

    /// <summary>
    /// Data Object
    /// </summary>
    private List<SocialBoostingData> _boostingList;

    /// <summary>
    /// Running totals for a single collect pass; they are reset at the start of each
    /// CalculateCollectableBoostingResource call.
    /// </summary>
    private int _totalCollectableGold;
    private int _totalCollectableNectar;

    public override void Init(System.Object windowInitArg) {
        base.Init(windowInitArg);

        // Both panels stay hidden until the list is rebuilt, so a failed server read leaves
        // neither the empty state nor the list visible.
        resourcesExist.SetActive(false);
        resourcesNotExist.SetActive(false);

        RenriVoUtility.DeleteChildObject(productionListGrid.gameObject, true);

        //for Social Boosting
        SocialData socialData = Main.instance.myPlayerDataManager.playerData.socialData;
    
        if (socialData.isSocialConnecting) {
            // The receive time is stamped before the request goes out, so it marks when the read
            // was started rather than when the reply arrived.
            socialData.socialResourceReceivedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            NetworkManager.instance.RequestFriendBoostingResourceRead(ResponseFriendBoostingResourceRead);
        }
        else {
            // Offline path: runs the same callback as a successful reply, so totals and the list
            // are still rebuilt from local data.
            ResponseFriendBoostingResourceRead(ServerErrorType.Succeed, null);
        }

    }

    /// <summary>
    /// 창 닫을시
    /// </summary>
    public override void Close() {
        base.Close();
    }

    private void ResponseFriendBoostingResourceRead(ServerErrorType errorType, System.Object objData) {
        if (errorType != ServerErrorType.Succeed) {
            // On failure the error is shown for 5 seconds and the list is not built.
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            return;
        }

        // Totals must be recalculated before the list is built, because SetBoostingResource at the
        // end of the build reads totalGold and totalNectar.
        Main.instance.myPlayerDataManager.playerData.socialData.CalculateCompleteGoldNectar();


        CreateFriendBoostingList();
    }


    private void CreateFriendBoostingList() {
        if (_boostingList != null) _boostingList.Clear();

        // A copy of the player's boosting list is taken, so clearing the previous copy above does
        // not affect SocialData.
        _boostingList = new List<SocialBoostingData>(Main.instance.myPlayerDataManager.playerData.socialData.boostingDataList);

        GameObject productionItem = null;

        // Only enough objects for the visible panel are created; for example, a panel that fits 6
        // rows with 20 entries creates 6 objects, and the handler rebinds them as the list
        // scrolls.
        int count = Mathf.Min(productionListGrid.GetMaxObjectCountIndPanel(), _boostingList.Count);
        for (int i = 0; i < count; i++) {
            productionItem = Instantiate(productionListComponentGo, Vector3.zero, Quaternion.identity) as GameObject;
            productionItem.transform.parent = productionListGrid.transform;
            productionItem.transform.localPosition = Vector3.zero;
            productionItem.transform.localRotation = Quaternion.identity;
            productionItem.transform.localScale = Vector3.one;

            SocialProductionListComponent comp = productionItem.GetComponent<SocialProductionListComponent>();
            comp.Init(_boostingList[i]);
        }

        productionListGrid.onItemChangeHandler = OnItemChangeHandler;
        productionListGrid.ArrangeChildObjects(0);

        // Resets the scroll position of the grid's parent panel to the top-left after the rebuild.
        productionListGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0, 0, false);

        //버튼 활성화
        if (_boostingList.Count > 0) {
            resourcesExist.SetActive(true);
            resourcesNotExist.SetActive(false);
        }
        else {
            resourcesExist.SetActive(false);
            resourcesNotExist.SetActive(true);
        }

        SetBoostingResource();
    }


    private void OnClickCloseButton() {
        //친구 버프가 하나도 없을때, socialdata 마지막에 friendeffect를 있을경우 삭제해준다
        if (Main.instance.myPlayerDataManager.playerData.socialData.boostingDataList != null && 
            Main.instance.myPlayerDataManager.playerData.socialData.boostingDataList.Count == 0) {
            // Once no boosts remain, closing the window also removes the friend effect from
            // SocialData.
            Main.instance.myPlayerDataManager.playerData.socialData.DeleteSocialFreindEffect();
        }

        WindowManager.instance.PopWindow(null);
    }


    private void OnClickCollectButton() {
        CalculateCollectableBoostingResource();
    }

    public void SetBoostingResource() {
        SocialData data = Main.instance.myPlayerDataManager.playerData.socialData;
        // The collect button appears only when gold plus nectar is positive; the "#,0" format
        // below adds group separators, so 12345 shows as 12,345.
        if(data.totalGold+ data.totalNectar > 0) {
            collectButton.gameObject.SetActive(true);
        }
        else {
            collectButton.gameObject.SetActive(false);
        }
        totalGoldLabel.text = data.totalGold.ToString("#,0");
        totalNectarLabel.text = data.totalNectar.ToString("#,0");
    }

    public void CalculateCollectableBoostingResource() {
        SetBoostingResource();

        BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
        List<object> boostingList = new List<object>();

        List<SocialBoostingData> removeList = new List<SocialBoostingData>();

        //자원 창고가 찼다면 처리 불가.
        if (bgData.isGoldStorageFull && bgData.isNectarStorageFull) return;

        // Returns before building anything when both storages are full; if only one is full, that
        // resource's entries fail the capacity check below.
        List<SocialBoostingData> boostingDataList = Main.instance.myPlayerDataManager.playerData.socialData.getCompleteSocialBoostingDataList(0);

        _totalCollectableGold = 0;
        _totalCollectableNectar = 0;

        if (boostingDataList.Count > 0) {

            // The parameters are named in reverse order, so this sorts descending: by type string
            // first, then by resourceValue, largest first.
            boostingDataList.Sort((cmp2, cmp1) => {
                if (cmp1.type != cmp2.type) {
                    return cmp1.type.CompareTo(cmp2.type);
                }
                else {
                    return cmp1.resourceValue.CompareTo(cmp2.resourceValue);
                }
            }
            );

            for (int i = 0; i < boostingDataList.Count; i++) {

                if (boostingDataList[i].type.ToLower() == "gold") {
                    // Greedy fill: an entry is skipped when it would push stored plus
                    // already-chosen gold past capacity. For example, with capacity 1000, 700
                    // stored and values 250, 200, 100, only 250 is taken, because 200 and 100
                    // would each overflow.
                    int boostedGold = boostingDataList[i].resourceValue;

                    // _totalCollectableGAold(이번순서에 먹을 골드량) 해당 골드 총량(totalGold) 창고 가득(totalGoldCapacity) 이 넘으면 
                    // 이번 골드는 넘어간다: 소용없음
                    if (boostedGold + _totalCollectableGold + bgData.totalGold > bgData.totalGoldCapacity) {
                        continue;
                    }
                    if (bgData.totalGold + boostedGold <= bgData.totalGoldCapacity) {
                        _totalCollectableGold += boostedGold;
                        // Each collected entry is logged to the server as a [boostingTime, fuid]
                        // pair.
                        List<long> tempList = new List<long>();
                        tempList.Add(boostingDataList[i].boostingTime);
                        tempList.Add(boostingDataList[i].fuid);
                        boostingList.Add(tempList);
                        removeList.Add(boostingDataList[i]);
                    }
                }

                if (boostingDataList[i].type.ToLower() == "nectar") {
                    int boostedNectar = boostingDataList[i].resourceValue;
                    // The same greedy capacity rule applied to nectar.
                    if (boostedNectar + _totalCollectableNectar + bgData.totalNectar > bgData.totalNectarCapacity) {
                        continue;
                    }
                    if (bgData.totalNectar + boostedNectar <= bgData.totalNectarCapacity) {
                        _totalCollectableNectar += boostedNectar;
                        List<long> tempList = new List<long>();
                        tempList.Add(boostingDataList[i].boostingTime);
                        tempList.Add(boostingDataList[i].fuid);
                        boostingList.Add(tempList);
                        removeList.Add(boostingDataList[i]);
                    }
                }
            }
        }

        // Nothing fit in storage, so no request is sent and no data is changed.
        if (boostingList.Count == 0) {
            return;
        }

        //요청자 리스트 삭제
        for (int i = 0; i < removeList.Count; i++) {
            boostingDataList.Remove(removeList[i]);
        }

        // The server receives the chosen [boostingTime, fuid] pairs before the resources are
        // stored locally.
        NetworkManager.instance.RequestActionLogFriendResourceCollected(boostingList);
        //friendResourceRead RequestActionLog 통계 로직

        if (_totalCollectableGold > 0) {
            int leftGold = 0;
            // Any amount reported back as left over is not used.
            Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(_totalCollectableGold, out leftGold);
        }
        if (_totalCollectableNectar > 0) {
            int leftNectar = 0;
            Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(_totalCollectableNectar, out leftNectar);
        }

        SocialData socialData = Main.instance.myPlayerDataManager.playerData.socialData;
        socialData.RemoveCollectList(removeList);
        // Re-running Init refreshes the totals and the list, and repeats the server read when a
        // social connection is active.
        Init(null);
    }

    private bool OnItemChangeHandler(GameObject obj, int index) {
        // Returning false tells the grid that no data exists at this index.
        if (index < _boostingList.Count) {
            obj.GetComponent<SocialProductionListComponent>().Init(_boostingList[index]);
            return true;
        }
        return false;
    }
}
