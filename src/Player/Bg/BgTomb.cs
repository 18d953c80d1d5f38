using UnityEngine;
using System.Collections.Generic;
using RenriVo.Base;
using Player.Common;
using RenriVo.Manager;
using RenriVo.Controller;
using Player.Bg.Interface;

namespace Player.Bg
{
    /// <summary>
    /// A grave that can be sold and cannot be moved. Selling is delegated to a BgSellableObject.
    /// </summary>
    public sealed class BgTomb : BgTileObject, IBgSellable, IBgUnMovable
    {
        public int rewardNectar { get; set; }
        public bool isTombOwnerHero { get; set; } //보상받을 때 영웅보상인지 팔라딘보상인지 알기 위해             
		private BgSellableObject _bgSellableObject; //판매 com 분리사용          

        public CompBgTomb compBgTomb = null;

        public static BgObject CreateBgObject()
        {
            return new BgTomb();
        }

        public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
        {            
            base.Init(id, bgProductTable, bgData);
            // The sellable helper is created here, so ArrangeData, ResetGamePlayData and Sell
            // throw if Init has not run first.
            _bgSellableObject = new BgSellableObject(this);            
        }

        public override void CreateBgObjectGo()
        {
            // A game object is created only in the listed modes. In any other mode compBgObject
            // and compBgTomb stay null, so Sell skips the visual part.
            switch (RenriVo.Controller.Main.instance.gameMode)
            {
                case RenriVo.Controller.Main.GameModeType.BUILD:
                case RenriVo.Controller.Main.GameModeType.EDIT:
                case RenriVo.Controller.Main.GameModeType.EDIT_GUILD:
                case RenriVo.Controller.Main.GameModeType.VISIT:
            		//Object Pool에게 물어보고, 새로운 게임 오브젝트를 생성하거나 Pool에 있는 것을 재사용한다. (대신 다른 오브젝트 데이터로 변경하기 위해 component를 재컨펙스한다. 전체 initialize)
		            base.CreateBgObjectGo();
            		this.compBgTomb = this.compBgObject as CompBgTomb;
                    break;
            }
        }        

        public override void ArrangeData(bool isMine)
        {
            this.isMine = isMine;
            _bgSellableObject.ArrangeData();
        }

        /// <summary>
        /// 월드 맵을 방문하여 새로 배치된 오브젝트의 데이터를 초기화 한 뒤 다시 돌려놔야할 때 본 함수를 호출한다.
        /// </summary>
        public override void ResetGamePlayData()
        {
			_bgSellableObject.ResetGamePlayData();
        }

        /// <summary>
        /// 이 오브젝트가 판매되었을 때, 돌려받는 넥타와 골드량을 반환한다.
        /// </summary>
        public void Sell(out int nectar, out int gold)
        {
            _bgSellableObject.Sell(out nectar, out gold);
			// The data-side sale always happens. The component is told only when a visual exists
			// and implements ICompBgSellable.
			if (compBgObject != null)
            {
                var bgSellable = compBgObject as ICompBgSellable;
                if (bgSellable != null)
                {
                    bgSellable.Sell(nectar, gold);
                }
            }
        }

        /// <summary>
        /// Town Map 데이터 서버에 보내기 위해 어떤 데이터가 존재하는지 확인할 수 있도록 한 오브젝트의 상태를 반환한다.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> bgObjectInfo = base.Serialize();
            bgObjectInfo.Add("IS_HERO", this.isTombOwnerHero);
            return bgObjectInfo;
        }

        /// <summary>
        /// 서버에서 받은 유저 데이터를 로컬에 옮겨저장할 때 bgObject를 생성한다.
        /// </summary>
        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            base.Deserialize(bgObjectInfo);
        	// An older save without IS_HERO leaves isTombOwnerHero at its current value, which is
        	// false on a new instance.
        	if (bgObjectInfo.ContainsKey("IS_HERO"))
            {
                this.isTombOwnerHero = bgObjectInfo.GetBool("IS_HERO");
			}
        }

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            var comp = bgGo.GetComponent<CompBgTomb>();
            if (comp == null)
            {
				return bgGo.AddComponent<CompBgTomb>();
            }
            else
            {
                return comp;
            }
        }

        public override void OnDoubleTouched()
        {

        }
    }
}
