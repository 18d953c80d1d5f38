/*
 * Shows ground-level guides for selected map objects: a footprint tile sized 1x1 to 6x6 with
 * attack and minimum range markers, four edge arrows, and a pool of 1x1 tiles for multi-selection.
 * GenerateFloorSelectedTileObject, run from the constructor through Init, instantiates all guide
 * objects. Later calls only toggle and move them, and Destroy frees them. ShowGuideArrow and
 * ShowGuideTile choose a mode and place guides through SetGuideArrowPos; for a single selection
 * SetAnimation swaps shaders, layers and shadow visibility on the selected object, recording the
 * originals. For multi-selection, objects are reparented under one center object so one scale
 * curve bounces them all, and HideGuideArrow undoes both changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Manager;
using RenriVo.Controller;
using RenriVo.AssistantSystem.JTransform;
using System.Linq;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using Player.Bg;
using Player.Bg.Interface;
using Player.Troop;
using Player.Hero;

namespace Player.Bg
{
    #region <Public Class> SelectArrowController

    /// <summary>
    /// 선택 가이드 화살표 제어 오브젝트.
    /// </summary>
    public class SelectArrowController
    {
        #region Properties

        private GameObject _guiBgGuideFloorGo;

        /// <summary>
        /// 공격,회복 범위 표시 오브젝트.
        /// </summary>
        private GameObject _guiTileRangeObjectGo;

        /// <summary>
        /// 공격,회복 최소 범위 표시 오브젝트.
        /// </summary>
        private GameObject _guiTileNearRangeObjectGo;

        #region <Private> 선택 대지 화살표

        /// <summary>
        /// [Enumeration] 선택된 대지의 방향에 따른 화살표.
        /// </summary>
        ///       NW    E
        ///  ㅁ       ㅁ     ㅁ
        ///
        ///  N     NE    ㅁ    SE    S
        ///
        ///  ㅁ       ㅁ     ㅁ
        ///       SW    W
        /// 

        /// <summary>
        /// 선택 대지 북서(up) 화살표.
        /// </summary>
        private GameObject _guiArrowNW;

        /// <summary>
        /// 선택 대지 북동(right) 화살표.
        /// </summary>
        private GameObject _guiArrowNE;

        /// <summary>
        /// 선택 대지 남서(left) 화살표.
        /// </summary>
        private GameObject _guiArrowSW;

        /// <summary>
        /// 선택 대지 남동(down) 화살표.
        /// </summary>
        private GameObject _guiArrowSE;

        /// <summary>
        /// 선택된 대지의 크기.
        /// </summary>
        private Rect _localRect;

        #endregion <Private> 선택 대지 화살표

        #region <Protected> 바닥 타일 이미지

        /// <summary>
        /// 바닥 타일 1 x 1 이미지.
        /// </summary>
        protected GameObject _floorSelectedTile1x1;

        /// <summary>
        /// 바닥 타일 2 x 2 이미지.
        /// </summary>
        protected GameObject _floorSelectedTile2x2;

        /// <summary>
        /// 바닥 타일 3 x 3 이미지.
        /// </summary>
        protected GameObject _floorSelectedTile3x3;

        /// <summary>
        /// 바닥 타일 4 x 4 이미지.
        /// </summary>
        protected GameObject _floorSelectedTile4x4;

        /// <summary>
        /// 바닥 타일 5 x 5 이미지-
        /// </summary>
        protected GameObject _floorSelectedTile5x5;

        /// <summary>
        /// 바닥 타일 6 x 6 이미지.
        /// </summary>
        protected GameObject _floorSelectedTile6x6;

        /// <summary>
        /// 현재 선택된 바닥 타일 이미지.
        /// </summary>
        private GameObject _curSelectedArrowTileObject;

        #endregion <Protected> 바닥 타일 이미지

        #region <Private> 선택 배경물 이미지

        /// <summary>
        /// 선택된 배경물 오브젝트.
        /// </summary>
        private BgObject _selectedTileObject;

        #endregion <Private> 선택 배경물 이미지

        #region <Private> MaterialSinAnimate

        /// <summary>
        /// 색상 SinTween 애니메이션.
        /// </summary>
        private JMaterialColorSinAnimation _colorSinAnimation;

        #endregion <Private> MaterialSinAnimate

        /// <summary>
        /// 선택된 바닥 타일들의 리스트.
        /// </summary>
        public List<GameObject> floorSelectedTileList;

        /// <summary>
        /// 바닥 선택 타일들의 단일 그룹.
        /// </summary>
        private GameObject _floorSelectedTileGroup;

        /// <summary>
        /// 바닥 선택 타일들의 수.
        /// </summary>
        private int FLOOR_TILE_COUNT;

        /// <summary>
        /// 다중 선택을 위한 중앙 오브젝트.
        /// </summary>
        private GameObject _centerObjectForMultiSelect;

        /// <summary>
        /// 선택된 오브젝트들을 중앙오브젝트에 추가하기 전 원본 부모들.
        /// </summary>
        private Dictionary<string, Transform> _oldTransformList;

        /// <summary>
        /// 선택된 오브젝트들을 중앙오브젝트에 추가하기 전 원본 부모들의 로컬 포지션.
        /// </summary>
        private Dictionary<string, Vector3> _oldChildLocalPosList;

        /// <summary>
        /// 선택된 오브젝트들을 중앙오브젝트에 추가하기 전 원본 부모들의 로컬 스케일.
        /// </summary>
        private Dictionary<string, Vector3> _oldChildLocalScaleList;

        /// <summary>
        /// 대치될 머티리얼 목록.
        /// </summary>
        private Dictionary<Renderer, Material> _materialList = new Dictionary<Renderer, Material>();

        /// <summary>
        /// 변경될 레이어 목록.
        /// </summary>
        private Dictionary<Renderer, int> _layerNumList = new Dictionary<Renderer, int>();

        #endregion Properties

        #region LifeCycle

        /// <summary>
        /// Construction runs Init, which loads and instantiates every guide prefab through
        /// ResourceManager and Main.instance.buildController, so both must be ready at this point.
        /// </summary>
        public SelectArrowController()
        {
            Init();
        }

        public void Init()
        {
            // Must be set before GenerateFloorSelectedTileObject because it sizes the multi-select
            // tile pool; with more selected objects than this count, the extra objects get no tile
            // because every pool loop stops at the pool size.
            FLOOR_TILE_COUNT = BgData.MAP_HEIGHT;
            GenerateFloorSelectedTileObject();
            // The generator already ends by hiding everything; with no selection yet, this call's
            // SetAnimation(false) does nothing and the restore finds no recorded parents.
            HideGuideArrow();

            _selectedTileObject = null;
        }

        /// <summary>
        /// Frees every instantiated guide. Map objects reparented under _centerObjectForMultiSelect
        /// go back to their own parents only through HideGuideArrow or SetGuideArrowPos, so one of
        /// those has to run first or destroying the center object takes them along as children.
        /// </summary>
        public void Destroy()
        {
            GameObject.Destroy(_guiArrowNW);
            GameObject.Destroy(_guiArrowNE);
            GameObject.Destroy(_guiArrowSW);
            GameObject.Destroy(_guiArrowSE);

            GameObject.Destroy(_floorSelectedTile1x1);
            GameObject.Destroy(_floorSelectedTile2x2);
            GameObject.Destroy(_floorSelectedTile3x3);
            GameObject.Destroy(_floorSelectedTile4x4);
            GameObject.Destroy(_floorSelectedTile5x5);
            GameObject.Destroy(_floorSelectedTile6x6);

            GameObject.Destroy(_guiTileNearRangeObjectGo);
            GameObject.Destroy(_guiTileRangeObjectGo);

            foreach (GameObject floorSelectedTile in floorSelectedTileList)
            {
                GameObject.Destroy(floorSelectedTile);
            }
            // Clears the list so no destroyed references stay in it for later loops over
            // floorSelectedTileList.
            floorSelectedTileList.Clear();

            GameObject.Destroy(_floorSelectedTileGroup);
            GameObject.Destroy(_centerObjectForMultiSelect);
        }

        #endregion LifeCycle

        #region PublicFunctions

        /// <summary>
        /// 가이드 화살표 보여주기.
        /// </summary>
        /// <param name="selectedObject"></param>
        /// <param name="position"></param>
        /// <param name="rect"></param>
        /// <param name="tileSize"></param>
        public void ShowGuideArrow(BgObject selectedObject, Vector3 position, Rect rect, int tileSize, bool showMultiScale)
        {
            // Cleared first so that SetAnimation at the end only acts when this call assigns a new
            // selection, which happens only on the footprint path with a non-null object.
            _selectedTileObject = null;
            // Width and height of this rect drive the edge-arrow positions and the multi-select
            // center offset.
            _localRect = rect;

            //이동 세부 타일 업데이트.
            switch (tileSize)
            {
                // 1x1 사이즈.
                case 1:
                    // tileSize picks one of the six prebuilt footprints; a building 3 tiles wide,
                    // for example, uses the 3x3 guide.
                    _curSelectedArrowTileObject = _floorSelectedTile1x1;
                    break;

                // 2x2 사이즈.
                case 2:
                    _curSelectedArrowTileObject = _floorSelectedTile2x2;
                    break;

                // 3x3 사이즈.
                case 3:
                    _curSelectedArrowTileObject = _floorSelectedTile3x3;
                    break;

                // 4x4 사이즈.
                case 4:
                    _curSelectedArrowTileObject = _floorSelectedTile4x4;
                    break;

                // 5x5 사이즈.
                case 5:
                    _curSelectedArrowTileObject = _floorSelectedTile5x5;
                    break;

                // 6x6 사이즈.
                case 6:
                    _curSelectedArrowTileObject = _floorSelectedTile6x6;
                    break;

                // 기두 폴백(Fallback)
                default:
                    // Any other size, including 0 or a negative value, is treated as
                    // multi-selection: the four edge arrows appear and no footprint is chosen.
                    _guiArrowNW.SetActive(true);
                    _guiArrowNE.SetActive(true);
                    _guiArrowSW.SetActive(true);
                    _guiArrowSE.SetActive(true);
                    _curSelectedArrowTileObject = null;

                    // With the footprint null, this takes the arrow branch, which first returns
                    // any previously reparented objects to their parents, then lays out the arrows
                    // and one pool tile per selected object.
                    SetGuideArrowPos(position, true);

                    int listCount = Main.instance.currentController.multiSelectableObjectGroup.bgMultiSelectableObjectList.Count;
                    // Activates one pool tile per selected object, capped by the pool size; with 3
                    // objects selected, tiles 0, 1 and 2 turn on.
                    for (int i = 0; i < listCount && i < floorSelectedTileList.Count; i++)
                    {
                        floorSelectedTileList[i].SetActive(true);
                    }

                    // The rect extends toward -z, so its center is position + (width/2, 0,
                    // -height/2); for a 4 by 2 rect that is position + (2, 0, -1). The center has
                    // to be placed before reparenting, since assigning transform.parent keeps
                    // world positions and the bounce then scales around this point.
                    _centerObjectForMultiSelect.transform.position = position + new Vector3(_localRect.width * 0.5f, 0, -_localRect.height * 0.5f);

                    // Reparents the current selection under the center object and records each
                    // object's original parent, local position and scale.
                    SetMultiSelectionList();

                    // The bounce plays only when requested and something is selected, and scales
                    // every reparented object at once.
                    if (showMultiScale && Main.instance.currentController.multiSelectableObjectGroup.bgMultiSelectableObjectList.Count > 0)
                    {
                        JTransform_ScaleCurve ScaleCurveGO = _centerObjectForMultiSelect.GetComponent<JTransform_ScaleCurve>();
                        ScaleCurveGO.Play();
                    }

                    // Returning here skips the footprint, the range markers and SetAnimation, so
                    // this mode never applies the single-object highlight.
                    return;
            }

            // The footprint appears only for a movable object whose table level isn't -1.
            // Otherwise it is deactivated, and since SetGuideArrowPos checks activeSelf, the later
            // positioning call then takes the arrow branch.
            if (selectedObject != null && !(selectedObject is IBgUnMovable) && (selectedObject.bgProductTable.level != -1)) _curSelectedArrowTileObject.SetActive(true);
            else _curSelectedArrowTileObject.SetActive(false);

            // 선택한 바닥 타일의 자식을 선택한 배경물로 설정한다.
            if (_curSelectedArrowTileObject != null && selectedObject != null)
            {
                // 화살표의 범위를 배경과 같은 선상에 있기 위해 조정해준다.
                Vector3 guiTilePosition = Main.instance.quarterMapSubController.GetPositionFromLayer(tileSize * 0.5f, -tileSize * 0.5f, -5f);

                // 타일의 범위가 존재하는지 확인한다.
                if (selectedObject.bgProductTable.attackRange > 0)
                {
                    // Range markers are scaled in tiles (attackRange 3 gives scale 3 x 1 x 3) and
                    // parented to the footprint so they follow it when it moves. They sit at
                    // guiTilePosition, built from half the tile size, e.g. (1, -1) for 2x2. When
                    // attackRange is 0 the marker is left as it was, so it stays hidden only if
                    // HideGuideArrow ran earlier.
                    _guiTileRangeObjectGo.transform.localScale = new Vector3(selectedObject.bgProductTable.attackRange, 1, selectedObject.bgProductTable.attackRange);
                    _guiTileRangeObjectGo.transform.parent = _curSelectedArrowTileObject.transform;
                    _guiTileRangeObjectGo.transform.localPosition = guiTilePosition;

                    // Water objects still get the marker sized and placed, but it stays hidden.
                    if (selectedObject.bgType == BgType.WATER)
                    {
                        _guiTileRangeObjectGo.SetActive(false);
                    }
                    else _guiTileRangeObjectGo.SetActive(true);
                }

                // 타일의 최소 범위가 존재하는지 확인한다.
                if (selectedObject.bgProductTable.nearRange > 0)
                {
                    // Same placement for the minimum range marker, which hero temples and guild
                    // hero temples keep hidden.
                    _guiTileNearRangeObjectGo.transform.localScale = new Vector3(selectedObject.bgProductTable.nearRange, 1, selectedObject.bgProductTable.nearRange);
                    _guiTileNearRangeObjectGo.transform.parent = _curSelectedArrowTileObject.transform;
                    _guiTileNearRangeObjectGo.transform.localPosition = guiTilePosition;

                    if (selectedObject.bgType == BgType.HEROTEMPLE || selectedObject.bgType == BgType.GUILDHEROTEMPLE)
                    {
                        _guiTileNearRangeObjectGo.SetActive(false);
                    }
                    else _guiTileNearRangeObjectGo.SetActive(true);
                }

                // Recorded only when a footprint exists and an object was given; SetAnimation and
                // HideGuideArrow both act on this reference.
                _selectedTileObject = selectedObject;
            }

            // Moves the footprint to the position and tints it as placeable; callers can call
            // SetGuideArrowPos again with false to turn it red.
            SetGuideArrowPos(position, true);

            // Applies the highlight to the object just recorded; nothing happens if none was
            // recorded above.
            SetAnimation(true);
        }

        /// <summary>
        /// Follows the same multi-selection path as the fallback case of ShowGuideArrow, but does
        /// not activate the four arrows (they are positioned but keep their current active state)
        /// and always bounces a non-empty selection.
        /// </summary>
        public void ShowGuideTile(Vector3 position, Rect rect)
        {
            _selectedTileObject = null;
            _localRect = rect;

            _curSelectedArrowTileObject = null;
            SetGuideArrowPos(position, true);

            int listCount = Main.instance.currentController.multiSelectableObjectGroup.bgMultiSelectableObjectList.Count;
            for (int i = 0; i < listCount && i < floorSelectedTileList.Count; i++)
            {
                floorSelectedTileList[i].SetActive(true);
            }

            _centerObjectForMultiSelect.transform.position = position + new Vector3(_localRect.width * 0.5f, 0, -_localRect.height * 0.5f);

            SetMultiSelectionList();

            if (Main.instance.currentController.multiSelectableObjectGroup.bgMultiSelectableObjectList.Count > 0)
            {
                JTransform_ScaleCurve ScaleCurveGO = _centerObjectForMultiSelect.GetComponent<JTransform_ScaleCurve>();
                ScaleCurveGO.Play();
            }
        }

        /// <summary>
        /// Applies or reverts the highlight on _selectedTileObject and does nothing while it is
        /// null. A hide must follow a show on the same object, because the hide branch restores
        /// materials and layers from the dictionaries the show branch fills.
        /// </summary>
        private void SetAnimation(bool isShow)
        {
            if (_selectedTileObject != null)
            {
                // animation play
                if (isShow)
                {
                    //기존 선택된 애니메이션을 취소한다.
                    if (_selectedTileObject.compBgObject != null && _selectedTileObject is BgTileObject)
                    {
                        // Multi-selectable tile objects get SetSprite("none") broadcast to every
                        // component in their hierarchy; the hide branch calls Arrange on the same
                        // kind of object.
                        if (_selectedTileObject is IBgMultiSelectable)
                            _selectedTileObject.compBgObject.BroadcastMessage("SetSprite", "none");
                    }

                    // A new pulse component is added on each show; the hide branch destroys the
                    // component stored here.
                    _colorSinAnimation = _selectedTileObject.bgGo.AddComponent<JMaterialColorSinAnimation>();

                    Renderer[] childRenderers = _selectedTileObject.bgGo.GetComponentsInChildren<Renderer>(true);
                    // Inactive children are included, so hidden parts of the object are also
                    // pulsed and recorded.
                    _colorSinAnimation.SetRenderers(childRenderers);

                    _colorSinAnimation.speed = 2;
                    _colorSinAnimation.applyMask = new Color(1, 1, 1, 0);
                    _colorSinAnimation.from = 0.5f;

                    // Dictionary.Add throws on a key that is already present, so records left from
                    // a show without a matching hide must be cleared before refilling.
                    _materialList.Clear();
                    _layerNumList.Clear();
                    string rendererObjectName;
                    foreach (Renderer childRenderer in childRenderers)
                    {
                        // Names are compared in lower case, and the checks run in order, so a name
                        // containing both "shadow" and "floor" is handled as a shadow.
                        rendererObjectName = childRenderer.gameObject.name.ToLower();

                        // The shared material is recorded before any access to .material, which in
                        // Unity gives the renderer its own instance; the hide branch destroys that
                        // instance and puts this one back.
                        _materialList.Add(childRenderer, childRenderer.sharedMaterial);
                        //Material랜더링할 때, Shadow일 경우 오브젝트 자체를 가림.
                        if (rendererObjectName.Contains("shadow"))
                        {
                            // Shadows are switched off and their layer is not recorded; the hide
                            // branch reactivates them by name.
                            childRenderer.gameObject.SetActive(false);
                        }
                        else if (rendererObjectName.Contains("floor"))
                        {
                            // Floor parts go to Default, upgrade parts to Air and effect parts to
                            // AirEffect, each keeping its original layer in _layerNumList.
                            _layerNumList.Add(childRenderer, childRenderer.gameObject.layer);
                            childRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
                        }
                        else if (rendererObjectName.Contains("upgrade"))
                        {
                            _layerNumList.Add(childRenderer, childRenderer.gameObject.layer);
                            childRenderer.gameObject.layer = LayerMask.NameToLayer("Air");
                        }
                        else if (rendererObjectName.Contains("effect"))
                        {
                            _layerNumList.Add(childRenderer, childRenderer.gameObject.layer);
                            childRenderer.gameObject.layer = LayerMask.NameToLayer("AirEffect");
                        }
                        else
                        {
                            // All remaining parts get the select-move shader on their own material
                            // instance and move to Air unless already on Floor; the original layer
                            // is recorded in both cases.
                            childRenderer.material.shader = Main.instance.currentController.guideGoShaderAtSelectMoveMode;
                            _layerNumList.Add(childRenderer, childRenderer.gameObject.layer);

                            if (childRenderer.gameObject.layer != LayerMask.NameToLayer("Floor"))
                                childRenderer.gameObject.layer = LayerMask.NameToLayer("Air");
                        }
                    }

                    if (_selectedTileObject is BgHeroTemple)
                    {
                        // A hero standing in a temple is moved to Air along with the building; the
                        // hide branch sets it to Hero rather than to a recorded layer.
                        HeroObject heroObject = (_selectedTileObject as BgHeroTemple).currentHero;
                        if (heroObject != null && heroObject.compHeroObject != null)
                        {
                            //운영자모드Hero 같이 레이어 AIR로 변경
                            RenriVoUtility.SetLayerRecursively(heroObject.compHeroObject.gameObject, "Air");
                        }
                    }

                    // The bounce uses the scale curve component on the object's centerGo.
                    JTransform_ScaleCurve ScaleCurveGO = _selectedTileObject.compBgObject.centerGo.GetComponent<JTransform_ScaleCurve>();
                    ScaleCurveGO.Play();
                }
                // animation stop
                else
                {
                    // Counterpart of the SetSprite("none") broadcast in the show branch.
                    if (_selectedTileObject.compBgObject != null && _selectedTileObject is BgTileObject && _selectedTileObject is IBgMultiSelectable)
                    {
                        _selectedTileObject.compBgObject.Arrange();
                    }
                    // Reverting needs both the pulse component and the object's GameObject; if
                    // either is missing, materials and layers are left as they are.
                    if (_colorSinAnimation != null && _selectedTileObject.bgGo != null)
                    {
                        GameObject.Destroy(_colorSinAnimation);

                        Renderer[] childRenderers = _selectedTileObject.bgGo.GetComponentsInChildren<Renderer>(true);
                        string rendererObjectName;
                        foreach (Renderer childRenderer in childRenderers)
                        {
                            rendererObjectName = childRenderer.gameObject.name.ToLower();

                            //반투명 매터리얼 돌려놓기.
                            if (_materialList.ContainsKey(childRenderer))
                            {
                                // Each renderer recorded during show loses its per-renderer
                                // material instance and gets its original shared material back.
                                RenriVoUtility.DestroyImmediate(childRenderer.material);
                                childRenderer.sharedMaterial = _materialList[childRenderer];
                            }

                            // Shadows are matched by name again and reactivated; other recorded
                            // renderers return to their saved layer.
                            if (rendererObjectName.Contains("shadow"))
                            {
                                childRenderer.gameObject.SetActive(true);
                            }
                            else if (_layerNumList.ContainsKey(childRenderer))
                            {
                                childRenderer.gameObject.layer = _layerNumList[childRenderer];
                            }
                        }

                        // Emptied so the next show can Add the same renderers again.
                        _layerNumList.Clear();
                        _materialList.Clear();

                        if (_selectedTileObject is BgHeroTemple)
                        {
                            HeroObject heroObject = (_selectedTileObject as BgHeroTemple).currentHero;
                            if (heroObject != null && heroObject.compHeroObject != null)
                            {
                                //일반모드 Hero 레이어 Hero로 변경.
                                RenriVoUtility.SetLayerRecursively(heroObject.compHeroObject.gameObject, "Hero");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses between two layouts by whether the footprint is active: move the footprint and
        /// tint it, or lay out the four edge arrows and the multi-select pool tiles.
        /// </summary>
        public void SetGuideArrowPos(Vector3 position, bool isPlaceable)
        {
            if (_curSelectedArrowTileObject != null && _curSelectedArrowTileObject.activeSelf)
            {
                _curSelectedArrowTileObject.transform.position = position;

                if (isPlaceable)
                {
                    // Placeable tints green (0.2, 1, 0), otherwise red (1, 0.1, 0); the footprint
                    // prefab needs a JMaterialColorSinAnimation somewhere in its hierarchy.
                    _curSelectedArrowTileObject.GetComponentInChildren<JMaterialColorSinAnimation>().ChangeColor(new Color(0.2f, 1, 0));
                }
                else
                {
                    _curSelectedArrowTileObject.GetComponentInChildren<JMaterialColorSinAnimation>().ChangeColor(new Color(1, 0.1f, 0));
                }
            }
            //튜토리얼용 화살표.
            else
            {
                // Restores any reparented objects first, so the positions read below are taken
                // after the objects are back under their original parents.
                RestoreMultiSelectionList();

                // Arrows sit at the midpoints of the rect edges; for position p and a 4 by 2 rect,
                // NW is p + (2, 0, 0), NE p + (4, 0, -1), SW p + (0, 0, -1) and SE p + (2, 0, -2).
                _guiArrowNW.transform.position = position + new Vector3(_localRect.width * 0.5f, 0, 0);
                _guiArrowNE.transform.position = position + new Vector3(_localRect.width, 0, -_localRect.height * 0.5f);
                _guiArrowSW.transform.position = position + new Vector3(0, 0, -_localRect.height * 0.5f);
                _guiArrowSE.transform.position = position + new Vector3(_localRect.width * 0.5f, 0, -_localRect.height);

                int index = 0;
                // Pool tiles follow the selection in list order; objects past FLOOR_TILE_COUNT are
                // iterated but given no tile.
                List<BgMultiSelectableObject> BgMultiSelectableList = Main.instance.currentController.multiSelectableObjectGroup.bgMultiSelectableObjectList;
                foreach (BgMultiSelectableObject multiObject in BgMultiSelectableList)
                {
                    if (index < FLOOR_TILE_COUNT)
                    {
                        // Uses the object's world x and z passed through GetPositionFromLayer with
                        // the same -5 used for the range markers.
                        Vector3 objectPos = multiObject.bgObject.compBgObject.transform.position;
                        floorSelectedTileList[index].transform.position =
                            Main.instance.quarterMapSubController.GetPositionFromLayer(objectPos.x, objectPos.z, -5f);

                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// SetAnimation(false) needs the current selection, so it has to run before the reference
        /// is cleared.
        /// </summary>
        public void HideGuideArrow()
        {
            SetAnimation(false);

            _selectedTileObject = null;

            // Any exception while deactivating is discarded, so RestoreMultiSelectionList below
            // still returns reparented objects.
            try
            {
                _guiArrowNW.SetActive(false);
                _guiArrowNE.SetActive(false);
                _guiArrowSW.SetActive(false);
                _guiArrowSE.SetActive(false);

                _floorSelectedTile1x1.SetActive(false);
                _floorSelectedTile2x2.SetActive(false);
                _floorSelectedTile3x3.SetActive(false);
                _floorSelectedTile4x4.SetActive(false);
                _floorSelectedTile5x5.SetActive(false);
                _floorSelectedTile6x6.SetActive(false);

                _guiTileRangeObjectGo.SetActive(false);
                _guiTileNearRangeObjectGo.SetActive(false);

                for (int i = 0; i < floorSelectedTileList.Count; i++) floorSelectedTileList[i].SetActive(false);
            }
            catch (Exception) { }

            // Returns multi-selected objects to their original parents and stops the bounce.
            RestoreMultiSelectionList();
        }

        /// <summary>
        /// Arrows load from fixed resource paths. Footprints, range markers and the pool tile
        /// prefab load from Main.instance.buildController paths or fixed ones, and the method ends
        /// by hiding everything.
        /// </summary>
        public void GenerateFloorSelectedTileObject()
        {
            _guiArrowNW = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>("System/Bg/GUITileGuide/GUITileGuideArrow_NW_Prefab")) as GameObject;
            _guiArrowNE = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>("System/Bg/GUITileGuide/GUITileGuideArrow_NE_Prefab")) as GameObject;
            _guiArrowSW = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>("System/Bg/GUITileGuide/GUITileGuideArrow_SW_Prefab")) as GameObject;
            _guiArrowSE = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>("System/Bg/GUITileGuide/GUITileGuideArrow_SE_Prefab")) as GameObject;

            // Rotation is reset regardless of the prefab's own rotation.
            _guiArrowNW.transform.rotation = Quaternion.identity;
            _guiArrowNE.transform.rotation = Quaternion.identity;
            _guiArrowSW.transform.rotation = Quaternion.identity;
            _guiArrowSE.transform.rotation = Quaternion.identity;


            _floorSelectedTile1x1 = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(Main.instance.buildController.guiTileGuide1x1Prefab)) as GameObject;
            _floorSelectedTile2x2 = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(Main.instance.buildController.guiTileGuide2x2Prefab)) as GameObject;
            _floorSelectedTile3x3 = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(Main.instance.buildController.guiTileGuide3x3Prefab)) as GameObject;
            _floorSelectedTile4x4 = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(Main.instance.buildController.guiTileGuide4x4Prefab)) as GameObject;
            _floorSelectedTile5x5 = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(Main.instance.buildController.guiTileGuide5x5Prefab)) as GameObject;
            _floorSelectedTile6x6 = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(Main.instance.buildController.guiTileGuide6x6Prefab)) as GameObject;

            // Footprints and arrows are moved to Default with all their children; the two range
            // markers keep their prefab layers.
            RenriVoUtility.SetLayerRecursively(_floorSelectedTile1x1, "Default");
            RenriVoUtility.SetLayerRecursively(_floorSelectedTile2x2, "Default");
            RenriVoUtility.SetLayerRecursively(_floorSelectedTile3x3, "Default");
            RenriVoUtility.SetLayerRecursively(_floorSelectedTile4x4, "Default");
            RenriVoUtility.SetLayerRecursively(_floorSelectedTile5x5, "Default");
            RenriVoUtility.SetLayerRecursively(_floorSelectedTile6x6, "Default");

            RenriVoUtility.SetLayerRecursively(_guiArrowNW, "Default");
            RenriVoUtility.SetLayerRecursively(_guiArrowNE, "Default");
            RenriVoUtility.SetLayerRecursively(_guiArrowSW, "Default");
            RenriVoUtility.SetLayerRecursively(_guiArrowSE, "Default");

            var prefab_GUI_TILE_RANGE = ResourceManager.instance.LoadResource<GameObject>(Main.instance.buildController.guiTileRangeObjectPrefab);
            _guiTileRangeObjectGo = GameObject.Instantiate(prefab_GUI_TILE_RANGE) as GameObject;

            var prefab_GUI_Tile_Near_Range = ResourceManager.instance.LoadResource<GameObject>(Main.instance.buildController.guiTileNearRangeObjectPrefab);
            _guiTileNearRangeObjectGo = GameObject.Instantiate(prefab_GUI_Tile_Near_Range) as GameObject;

            // Parent for the pool tiles, which keeps them together and lets Destroy free the
            // group.
            _floorSelectedTileGroup = new GameObject("FloorSelectedTileGroup");

            floorSelectedTileList = new List<GameObject>();
            // FLOOR_TILE_COUNT must already be set, as Init does; with 0 the pool is empty and
            // multi-selection shows no tiles.
            for (int i = 0; i < FLOOR_TILE_COUNT; i++)
            {
                GameObject floorSelectedTile = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>("System/Bg/GUITileGuide/GUITileGuideMulti_1x1_Prefab")) as GameObject;
                floorSelectedTile.transform.parent = _floorSelectedTileGroup.transform;
                RenriVoUtility.SetLayerRecursively(floorSelectedTile, "Default");
                floorSelectedTile.SetActive(false);

                floorSelectedTileList.Add(floorSelectedTile);
            }

            // The center object exists from the start; its scale curve stays disabled until Play,
            // and RestoreMultiSelectionList reads enabled to tell whether it is still running.
            _centerObjectForMultiSelect = new GameObject("CenterObjectForMultiSelect");

            JTransform_ScaleCurve ScaleCurveGO = _centerObjectForMultiSelect.AddComponent<JTransform_ScaleCurve>();
            // Bounce curve "BounceScaleA" with tweenTime 0.5, applied on all three axes and played
            // once.
            ScaleCurveGO.scaleCurve = JCurve.GetCurve("BounceScaleA");
            ScaleCurveGO.tweenTime = 0.5f;
            ScaleCurveGO.applyScaleMask = new Vector3(1, 1, 1);
            ScaleCurveGO.loop = false;
            ScaleCurveGO.enabled = false;

            // Created before the final HideGuideArrow, whose restore step reads _oldTransformList.
            _oldTransformList = new Dictionary<string, Transform>();
            _oldChildLocalPosList = new Dictionary<string, Vector3>();
            _oldChildLocalScaleList = new Dictionary<string, Vector3>();

            HideGuideArrow();
        }

        /// <summary>
        /// Tints only the active pool tiles, using the same green and red as the footprint.
        /// </summary>
        public void SetColorFloorSelectedTiles(bool isPlaceable)
        {
            for (int i = 0; i < floorSelectedTileList.Count; i++)
            {
                if (floorSelectedTileList[i].activeSelf == true)
                {
                    if (isPlaceable)
                    {
                        floorSelectedTileList[i].GetComponentInChildren<JMaterialColorSinAnimation>().ChangeColor(new Color(0.2f, 1, 0));
                    }
                    else
                    {
                        floorSelectedTileList[i].GetComponentInChildren<JMaterialColorSinAnimation>().ChangeColor(new Color(1, 0.1f, 0));
                    }
                }
            }
        }

        #endregion PublicFunctions

        #region PrivateFunctions

        /// <summary>
        /// For each selected object, records parent, local position and local scale by bgObject.id,
        /// then reparents it under the center object. Assigning transform.parent keeps world
        /// position, so objects do not move. Dictionary.Add throws on a repeated id, so every
        /// selected object needs a distinct id.
        /// </summary>
        private void SetMultiSelectionList()
        {
            _oldTransformList.Clear();
            _oldChildLocalPosList.Clear();
            _oldChildLocalScaleList.Clear();

            foreach (BgMultiSelectableObject multiObject in Main.instance.currentController.multiSelectableObjectGroup.bgMultiSelectableObjectList)
            {
                _oldTransformList.Add(multiObject.bgObject.id, multiObject.bgObject.bgGo.transform.parent);
                _oldChildLocalPosList.Add(multiObject.bgObject.id, multiObject.bgObject.bgGo.transform.localPosition);
                _oldChildLocalScaleList.Add(multiObject.bgObject.id, multiObject.bgObject.bgGo.transform.localScale);

                multiObject.bgObject.bgGo.transform.parent = _centerObjectForMultiSelect.transform;
            }
        }

        /// <summary>
        /// Does nothing without a center object or recorded parents, so repeated calls are
        /// harmless.
        /// </summary>
        private void RestoreMultiSelectionList()
        {
            if (_centerObjectForMultiSelect != null)
            {
                if (_oldTransformList.Count > 0)
                {

                    JTransform_ScaleCurve ScaleCurveGO = _centerObjectForMultiSelect.GetComponent<JTransform_ScaleCurve>();
                    // The curve's enabled flag is read before Stop; only if it was still running
                    // are the recorded local position and scale written back, otherwise objects
                    // keep their current local values under the old parent.
                    bool isPlaying = ScaleCurveGO.enabled;
                    ScaleCurveGO.Stop();

                    // Only objects still in the current selection list are returned; the recorded
                    // ids link each one to its old parent.
                    foreach (BgMultiSelectableObject multiObject in Main.instance.currentController.multiSelectableObjectGroup.bgMultiSelectableObjectList)
                    {
                        if (_oldTransformList.ContainsKey(multiObject.bgObject.id))
                        {
                            multiObject.bgObject.bgGo.transform.parent = _oldTransformList[multiObject.bgObject.id];
                        }

                        if (isPlaying)
                        {
                            if (_oldChildLocalPosList.ContainsKey(multiObject.bgObject.id))
                            {
                                multiObject.bgObject.bgGo.transform.localPosition = _oldChildLocalPosList[multiObject.bgObject.id];
                            }

                            if (_oldChildLocalScaleList.ContainsKey(multiObject.bgObject.id))
                            {
                                multiObject.bgObject.bgGo.transform.localScale = _oldChildLocalScaleList[multiObject.bgObject.id];
                            }
                        }
                    }

                    // Cleared so later calls do nothing until SetMultiSelectionList records a new
                    // selection.
                    _oldTransformList.Clear();
                    _oldChildLocalPosList.Clear();
                    _oldChildLocalScaleList.Clear();
                }
            }
        }

        #endregion PrivateFunctions
    }

    #endregion <Public Class> SelectArrowController
}
