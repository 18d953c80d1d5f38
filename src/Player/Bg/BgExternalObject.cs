/*
 * Places a background object at one of the quarter map's dock slots instead of at coordinates of
 * its own. The stored dock index selects the dock, bridge and builder transforms, and the position
 * properties read them from the map controller each time they are asked. Init must set that index
 * before CreateBgObjectGo runs. That method drops the GameObject when the index has no dock;
 * otherwise it creates or reuses the GameObject, places it and hands it to its component.
 * Serialization adds the dock index to the base dictionary and restores it through Init.
 */
namespace Player.Bg
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    using RenriVo.Controller;
    using RenriVo.Manager;
    using RenriVo.GUI;
    using RenriVo.Base;

    public abstract class BgExternalObject : BgObject
    {
        protected BgExternalObject() { }

        /// <summary>
        /// Filled in CreateBgObjectGo by casting the component; it stays null when the component is
        /// not a CompBgExternalObject.
        /// </summary>
        public CompBgExternalObject compBgExternalObject;
        public override Vector3 position
        {
            // Read live from the dock list, so the value follows the dock transform rather than a
            // saved copy.
            get { return Main.instance.quarterMapSubController.docks[_dockId].position; }
        }

        public Vector3 dummyGroundPos
        {
            get { return Main.instance.quarterMapSubController.BridgeList[_dockId].transParent.position; }
        }

        public Vector3 dummyBuilderPos
        {
            get { return Main.instance.quarterMapSubController.builderPos[_dockId].position; }
        }

        public List<Vector3> dummyAirPosList
        {
            get
            {
                // A new list is built on every call; it is empty when the bridge entry or its
                // child array is null.
                List<Vector3> dummyAirPosList = new List<Vector3>();
                if (Main.instance.quarterMapSubController.BridgeList[_dockId] != null)
                {
                    Transform[] childs = Main.instance.quarterMapSubController.BridgeList[_dockId].transChilds;
                    if (childs != null)
                    {
                        foreach (var child in childs)
                        {
                            dummyAirPosList.Add(child.position);
                        }
                    }
                }

                return dummyAirPosList;
            }
        }

        private int _dockId;
        public int dockId { get { return _dockId; } }

        public virtual void Init(int dockId)
        {
            _dockId = dockId;
        }

        public override void CreateBgObjectGo()
        {
            // An index equal to or past the dock count has no dock, so the GameObject is destroyed
            // and nothing else runs; for example, dock id 3 with 3 docks.
            if (_dockId >= Main.instance.quarterMapSubController.docks.Count)
            {
                DestroyBgGo();
                return;
            }

            if (bgGo == null)
            {
                bgGo = new GameObject();

                compBgObject = AddComponent(bgGo);
            }
            else
            {
                // An existing GameObject keeps its component, looked up as the base type.
                compBgObject = bgGo.GetComponent<CompBgObject>();
            }

            bgGo.name = string.Format("{0}_Bg_{1}", bgType, id);
            bgGo.transform.parent = ResourceManager.instance.bgObjectsParent;
            bgGo.transform.localPosition = position;
            bgGo.transform.localRotation = Quaternion.identity;

            // Init and Arrange run last, after the name, parent and local position are set.
            compBgExternalObject = compBgObject as CompBgExternalObject;
            compBgObject.Init(this);
            compBgObject.Arrange();
        }

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> serialization = base.Serialize();

            serialization.Add("DOCK_ID", _dockId);

            return serialization;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            // Only the dock index is read here; this override does not pass the dictionary to the
            // base.
            Init(bgObjectInfo.GetInt("DOCK_ID"));
        }
    }
}
