/*
 * Shows the player's applied boosting coupons as rows in a scrollable grid, earliest expiry first,
 * padded with placeholder rows until at least MAX_COUNT rows exist. SetCouponList builds
 * BoostingCouponData from the boosting data, sorts it, creates a CouponListComponent for each
 * entry, then adds placeholders. DeleteCouponComponent removes one row and pads the list again.
 * Close destroys every row, so the next Init starts from an empty grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.Manager;
using RenriVo.Base;
using RenriVo.Controller;
using Player.Boosting;

namespace RenriVo.GUI.Windows
{
    /// <summary>
    /// 보스팅 쿠폰 데이터
    /// </summary>
    public class BoostingCouponData
    {
        public BoostingCouponType type;
        /// <summary>
        /// Filled from BoostingData.GetBoostInfo for the coupon's type. Its expiredTime drives the
        /// sort order.
        /// </summary>
        public BoostingData.BoostingCoupon boostingStruct;
    }

    /// <summary>
    /// 보유중인 쿠폰 리스트 창
    /// </summary>
    public class CouponWindow : BaseWindow
    {
        // 기본 쿠폰 리스트 갯수
        private int MAX_COUNT = 4;

        // 출력될 쿠폰 리스트
        public UIDraggablePanel couponItemDraggablePanel;
        public UIGrid couponItemListGrid;
        public GameObject couponListComponentPrefab;

        // 출력된 쿠폰 컴포넌트들
        List<CouponListComponent> _couponComponentList = new List<CouponListComponent>();

        class BoostingStructComparer : IComparer<BoostingCouponData>
        {
            /// <summary>
            /// Orders by expiredTime ascending, so a coupon expiring at 100 comes before one at
            /// 200. Equal times compare as 0, and because List.Sort is unstable, such coupons may
            /// end up in either order.
            /// </summary>
            public int Compare(BoostingCouponData lhs, BoostingCouponData rhs)
            {
                if (lhs.boostingStruct.expiredTime > rhs.boostingStruct.expiredTime)
                {
                    return 1;
                }
                if (lhs.boostingStruct.expiredTime < rhs.boostingStruct.expiredTime)
                {
                    return -1;
                }
                return 0;
            }
        }

        #region VIRTUAL FUNCTION

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);
            SetCouponList();
        }

        public override void Close()
        {
            base.Close();
            DestroyAllCouponComponent();
        }

        #endregion

        #region PUBLIC FUNCTION

        /// <summary>
        /// 쿠폰 삭제
        /// </summary>
        /// <param name="boostingCouponType"></param>
        public void DeleteCouponComponent(BoostingCouponType boostingCouponType)
        {
            // Only the first row whose type matches is removed. It is detached from the grid
            // before Destroy, because Destroy takes effect at the end of the frame and Reposition
            // would otherwise still lay it out. Placeholders are added and the grid is
            // repositioned even when no row matched.
            CouponListComponent component = null;
            for (int i = 0; i < _couponComponentList.Count; ++i)
            {
                if (_couponComponentList[i].boostingCouponType == boostingCouponType)
                {
                    component = _couponComponentList[i];
                    break;
                }
            }

            if (component != null)
            {
                component.gameObject.transform.parent = null;
                GameObject.Destroy(component.gameObject);
                _couponComponentList.Remove(component);
            }

            CreateDummyList();
            couponItemListGrid.Reposition();
            couponItemDraggablePanel.ResetPosition();
        }

        #endregion

        #region PRIVATE FUNCTION

        /// <summary>
        /// 쿠폰 리스트 셋팅
        /// </summary>
        private void SetCouponList()
        {
            List<BoostingCouponData> boostingList = new List<BoostingCouponData>();
            // appliedBoostingData is enumerated only for its keys; each coupon's details come from
            // GetBoostInfo.
            var enumerator = Main.instance.myPlayerDataManager.playerData.boostingData.appliedBoostingData.GetEnumerator();
            while (enumerator.MoveNext())
            {
                BoostingCouponData newData = new BoostingCouponData();
                newData.type = enumerator.Current.Key;
                newData.boostingStruct = Main.instance.myPlayerDataManager.playerData.boostingData.GetBoostInfo(newData.type);
                boostingList.Add(newData);
            }

            boostingList.Sort(new BoostingStructComparer());

            for (int i = 0; i < boostingList.Count; ++i)
            {
                CreateCouponComponent(boostingList[i]);
            }

            CreateDummyList();

            boostingList.Clear();
            couponItemListGrid.Reposition();
            couponItemDraggablePanel.ResetPosition();
        }

        /// <summary>
        /// 쿠폰이 없는 리스트를 더미 리스트로 만든다.
        /// </summary>
        private void CreateDummyList()
        {
            // Example: with 1 tracked row, 3 placeholder rows are created; with 4 or more rows,
            // none are created. A placeholder is counted in _couponComponentList only if its Init
            // returns true.
            if (_couponComponentList.Count < MAX_COUNT)
            {
                for (int i = _couponComponentList.Count; i < MAX_COUNT; ++i)
                {
                    CreateCouponComponent(null);
                }
            }
        }

        /// <summary>
        /// 쿠폰 컴포넌트 생성
        /// </summary>
        /// <param name="boostingCouponData"></param>
        private void CreateCouponComponent(BoostingCouponData boostingCouponData)
        {
            // 인스턴스화
            GameObject couponItemGameObject = GameObject.Instantiate(couponListComponentPrefab) as GameObject;
            // Called with real data from SetCouponList and with null from CreateDummyList. Only
            // rows whose Init returns true are tracked for deletion and padding.
            couponItemGameObject.transform.parent = couponItemListGrid.transform;
            couponItemGameObject.transform.localScale = Vector3.one;
            couponItemGameObject.transform.localPosition = new Vector3(0, 0, -1);

            // 초기화
            CouponListComponent component = couponItemGameObject.GetComponent<CouponListComponent>();
            if (component == null)
            {
                return;
            }
            // 초기화가 실패하면 인스턴스화 한걸 지운다.
            if(component.Init(boostingCouponData))
            {
                _couponComponentList.Add(component);
            }
            else
            {
                GameObject.Destroy(couponItemGameObject);
                couponItemGameObject = null;
            }
        }

        /// <summary>
        /// 모든 컴포넌트 삭제
        /// </summary>
        private void DestroyAllCouponComponent()
        {
            // Clears the grid's children and the tracking list together, so padding counts start
            // from zero on the next Init.
            RenriVoUtility.DeleteChildObject(couponItemListGrid.gameObject);
            _couponComponentList.Clear();
        }

        #endregion

        #region ON CLICK EVENT

        /// <summary>
        /// 창 닫기 버튼
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow();
        }

        #endregion
    }
}
