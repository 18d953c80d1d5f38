using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// This plays a list of dialogue lines that alternate between a left and a right portrait slot.
    /// It has a coroutine path (SetTalkingList) and a tap-driven path (StartMissionTalking with
    /// ShowNextTalking).
    /// </summary>
    public class MissionTalking : MonoBehaviour
    {
        #region member variables (public)

        public         GameObject                       leftObject;
        public         GameObject                       rightObject;

        public delegate void                            OnFinishMissionTalking();
        public         OnFinishMissionTalking           onFinishedMissionTalking    = null;

        #endregion el member variables (public)


        #region member variables

        private        List<Mission.MissionTalkingTable> _missionTalkingList         = null;

        private         int                             currentTalking              = 0;
        private         bool                            isTouchDim                  = false;
        private         bool                            endTalk                     = false;

        private         string                          left_Desc                   = string.Empty;
        private         string                          right_Desc                  = string.Empty;

        #endregion member variables


        #region public method

        [Beebyte.Obfuscator.SkipRenameAttribute]
        public          void                            OnClickBackground()
        {
            // isTouchDim releases the wait loop in the SetTalkingList coroutine. ShowNextTalking
            // drives the tap-driven path.
            isTouchDim = true;
            ShowNextTalking();
        }

        /// <summary>
        /// The portrait prefab is rebuilt only when emotion_Desc changes, so consecutive lines with
        /// the same emotion reuse the instance already in the slot. The cached description is
        /// passed by ref so it can be updated.
        /// </summary>
        private         GameObject                      getChildPrefab(GameObject parent, ref string description, List<Mission.MissionTalkingTable> list)
        {
            GameObject      child = null;

            if (!description.Equals(list[currentTalking].emotion_Desc))
            {
                description = list[currentTalking].emotion_Desc;
                if(parent.transform.childCount != 0)
                {
                    RenriVoUtility.DeleteChildObject(parent, true);
                }
                child   = (GameObject)Instantiate(ResourceManager.instance.LoadResource<GameObject>(list[currentTalking].emotion_Desc));
                child.transform.parent          = parent.transform;
                child.transform.localScale      = Vector3.one;
                child.transform.localPosition   = new Vector3(0, 0, -200);
            }
            // This returns the slot's first child, so each slot is expected to hold at most one
            // portrait.
            return parent.transform.GetChild(0).gameObject;
            
        }

        public void SkipTalk()
        {
            // endTalk also ends the coroutine loop in SetTalkingList on its next frame.
            endTalk = true;
            RenriVoUtility.DeleteChildObject(leftObject, false);
            RenriVoUtility.DeleteChildObject(rightObject, false);
            left_Desc   = string.Empty;
            right_Desc  = string.Empty;
            gameObject.SetActive(false);

            if (onFinishedMissionTalking != null)
            {
                onFinishedMissionTalking();
            }
        }

        public IEnumerator SetTalkingList(List<Mission.MissionTalkingTable> list)
        {
            if (list == null)
            {
                yield break;
            }

            // The back button is bound even when the list is empty, but in that case the panel is
            // never shown.
            Main.instance.backButtonAction = SkipTalk;

            if (list.Count > 0)
            {
                gameObject.SetActive(true);

                endTalk         = false;
                currentTalking  = 0;
                isTouchDim      = false;
                while(!endTalk && currentTalking < list.Count)
                {
                    GameObject tempObject = null;

                    if (list[currentTalking].isLeft)
                    {
                        tempObject  =  getChildPrefab(leftObject, ref left_Desc, list);

                    }
                    else
                    {
                        tempObject  = getChildPrefab(rightObject, ref right_Desc, list);
                    }
                    UILabel label   = tempObject.GetComponentInChildren<UILabel>();
                    if (label != null)
                    {
                        label.text  = LocalizationSystem.LocalizationTable.instance.GetString(list[currentTalking].localizationID);
                    }

                    Animator        anim    = tempObject.GetComponentInChildren<Animator>();
                    if (anim != null)
                    {
                        if (!string.IsNullOrEmpty(list[currentTalking].useAnimation))
                        {
                            anim.Play(list[currentTalking].useAnimation);
                        }
                    }

                    // The coroutine waits one frame at a time until a tap or a skip.
                    while(!isTouchDim == true && endTalk == false)
                    {
                        yield return null;
                    }

                    isTouchDim      = false;
                    // A line marked useOnce clears its slot afterwards, so the next line on that
                    // side instantiates a fresh portrait.
                    if (list[currentTalking].useOnce)
                    {
                        if (list[currentTalking].isLeft)
                        {
                            left_Desc   = string.Empty;
                            RenriVoUtility.DeleteChildObject(leftObject, false);
                        }
                        else
                        {
                            right_Desc  = string.Empty;
                            RenriVoUtility.DeleteChildObject(rightObject, false);
                        }
                    }
                    currentTalking++;
                }
                RenriVoUtility.DeleteChildObject(leftObject, false);
                RenriVoUtility.DeleteChildObject(rightObject, false);

                left_Desc   = string.Empty;
                right_Desc  = string.Empty;

                gameObject.SetActive(false);
            }

        }

        /// <summary>
        /// A null list finishes at once so the caller's callback still runs. An empty list shows
        /// nothing, then closes on the first tap.
        /// </summary>
        public          void                StartMissionTalking(List<Mission.MissionTalkingTable> list)
        {
            if (list == null)
            {
                if (onFinishedMissionTalking != null)
                {
                    onFinishedMissionTalking();
                }
                return;
            }

            Main.instance.backButtonAction = SkipTalk;

            _missionTalkingList         = list;
            gameObject.SetActive(true);

            endTalk         = false;
            currentTalking  = 0;
            isTouchDim      = false;
            // Both slots and their cached descriptions are cleared so that portraits from an
            // earlier scene are never reused.
            RenriVoUtility.DeleteChildObject(leftObject, false);
            RenriVoUtility.DeleteChildObject(rightObject, false);

            left_Desc   = string.Empty;
            right_Desc  = string.Empty;   

            ShowNextTalking();
        }

        #endregion public method

        #region private method

        private         void            ShowNextTalking()
        {
            // This is checked before indexing: reaching the end closes the panel and notifies the
            // caller.
            if (_missionTalkingList.Count == currentTalking)
            {
                RenriVoUtility.DeleteChildObject(leftObject, false);
                RenriVoUtility.DeleteChildObject(rightObject, false);

                left_Desc   = string.Empty;
                right_Desc  = string.Empty;

                gameObject.SetActive(false);
                // Unlike the other call sites, this one does not check the callback for null.
                onFinishedMissionTalking();
                return;
            }
            if (_missionTalkingList.Count > 0)
            {
                // The useOnce cleanup for the previous line happens here, just before the next
                // line is shown.
                if(currentTalking != 0)
                {
                    if(_missionTalkingList[currentTalking-1].useOnce)
                    {
                        if (_missionTalkingList[currentTalking-1].isLeft)
                        {
                            left_Desc   = string.Empty;
                            RenriVoUtility.DeleteChildObject(leftObject, false);
                        }
                        else
                        {
                            right_Desc  = string.Empty;
                            RenriVoUtility.DeleteChildObject(rightObject, false);
                        }
                    }
                }

                GameObject  tempObject  = null;

                if(_missionTalkingList[currentTalking].isLeft)
                {
                    tempObject          = getChildPrefab(leftObject, ref left_Desc, _missionTalkingList);
                }
                else
                {
                    tempObject          = getChildPrefab(rightObject, ref right_Desc, _missionTalkingList);
                }

                UILabel     label                   = tempObject.GetComponentInChildren<UILabel>();
                if (label != null)
                {
                    label.text = LocalizationSystem.LocalizationTable.instance.GetString(_missionTalkingList[currentTalking].localizationID);
                }

                Animator    anim                    = tempObject.GetComponentInChildren<Animator>();
                if (anim != null)
                {
                    if (!string.IsNullOrEmpty(_missionTalkingList[currentTalking].useAnimation))
                    {
                        anim.Play(_missionTalkingList[currentTalking].useAnimation);
                    }
                }
                currentTalking++;
            }
        }
        #endregion private method
    }
}
