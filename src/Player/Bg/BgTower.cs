using UnityEngine;
using RenriVo.Base;
using Player.Common;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;

namespace Player.Bg
{
	/// <summary>
	/// A tower with no gameplay data of its own. ArrangeData only records ownership, and
	/// ResetGamePlayData has nothing to reset.
	/// </summary>
	public sealed class BgTower : BgExternalObject
	{                
        public CompBgTower compBgTower = null;

		public static BgObject CreateBgObject()
		{
			return new BgTower();
		}

        /// <summary>
        /// ResourceManager에게 데이터 테이블에 엮인 프리팹을 로딩해달라고 부탁한 뒤, 반환된 clone object 조작으로 이 오브젝트의 gameobject를 완성한다.
        /// </summary>
        public override void CreateBgObjectGo()
        {
    		//Object Pool에게 물어보고, 새로운 게임 오브젝트를 생성하거나 Pool에 있는 것을 재사용한다. (대신 다른 오브젝트 데이터로 변경하기 위해 component를 재컨펙스한다. 전체 initialize)
		    base.CreateBgObjectGo();
            // Stays null if the attached component is not a CompBgTower.
            this.compBgTower = this.compBgObject as CompBgTower;   
        }

        public override void ArrangeData(bool isMine)
        {
            this.isMine = isMine;            
        }
        /// <summary>
        /// 월드 맵을 방문하여 새로 배치된 오브젝트의 데이터를 초기화 한 뒤 다시 돌려놔야할 때 본 함수를 호출한다.
        /// </summary>
        public override void ResetGamePlayData()
        {

        }        

        protected override CompBgObject AddComponent(GameObject bgGo)
        {
            var comp = bgGo.GetComponent<CompBgTower>();
            if (comp == null)
            {
                return bgGo.AddComponent<CompBgTower>();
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
