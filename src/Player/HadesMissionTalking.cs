/*
 * Plays a short scripted talk of balloon steps over an animator. StartMissionTalking resets to
 * step 0 and shows it, then each later step comes from Update once that step's delay has passed,
 * or from OnClickBackground. Only NextTalking advances currentStep, and once currentStep passes
 * the balloon count it hides the object and invokes onFinishedMissionTalking. StartMissionTalking
 * also points the main back-button action at SkipTalk, which ends the talk the same way at once.
 */
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using Player.Mission;
using UnityEngine;

namespace Player
{
    public class HadesMissionTalking : MonoBehaviour
    {
        #region member variables (public)

        public delegate void                OnFinishMissionTalking();
        /// <summary>
        /// Invoked when the talk ends by skip, by an empty balloon list or by running past the last
        /// step; it may be null.
        /// </summary>
        public OnFinishMissionTalking       onFinishedMissionTalking            = null;

        #endregion el member variables (public)


        #region member variables

        public          GameObject          animatorGo;
        /// <summary>
        /// Delay in seconds for each automatic advance; entry k is used while currentStep is k + 1.
        /// </summary>
        public          float[]             nextTimeList;
        /// <summary>
        /// The step switch reads entries 0 to 2, so at least three balloons are needed.
        /// </summary>
        public          GameObject[]        ballonList;

        private         int                 currentStep         = 1;
        private         float               _elapsedTime        = 0;

        #endregion member variables


        #region public method

        public          void            OnClickBackground()
        {
            // Restarting the timer makes the next automatic advance wait a full delay after this
            // click.
            _elapsedTime = 0f;
            NextTalking();
        }

        public          void            SkipTalk()
        {
            gameObject.SetActive(false);
            if (onFinishedMissionTalking != null)
            {
                onFinishedMissionTalking();
            }
        }

        public          void            StartMissionTalking()
        {
            currentStep     = 0;            
            Main.instance.backButtonAction  = SkipTalk;

            gameObject.SetActive(true);

            NextTalking();
        }

        #endregion public method


        #region private method

        private         void            NextTalking()
        {
            if (ballonList == null || (ballonList != null && ballonList.Length == 0))
            {
                SkipTalk();
                return;
            }
            // With three balloons, steps 0 to 3 play; step 3 leaves currentStep at 4, so the next
            // call finishes here.
            if (currentStep > ballonList.Length)
            {
                gameObject.SetActive(false);
                if (onFinishedMissionTalking != null)
                {
                    onFinishedMissionTalking();
                }
                return;
            }

            Animator    ani = animatorGo.GetComponentInChildren<Animator>();

            switch (currentStep)
            {
                case 0:
                    ballonList[2].SetActive(false);
                    if (ani != null)
                    {
                        ani.Play("Left");
                        // Evaluating the animator at once applies the new state in this frame.
                        ani.Update(Time.deltaTime);
                    }
                    break;
                case 1:
                    if (Settings.instance.sound == true)
                        AudioController.Play("DeployHades2");
                    ballonList[0].SetActive(true);
                    if (ani != null)
                    {
                        ani.Play("Balloon1");
                        ani.Update(Time.deltaTime);
                    }
                    break;
                case 2:
                    if (Settings.instance.sound == true)
                        AudioController.Play("Achievement_GetReward");
                    AudioController.StopMusic();
                    ballonList[0].SetActive(false);
                    ballonList[1].SetActive(true);
                    if (ani != null)
                    {
                        ani.Play("Balloon2");
                        ani.Update(Time.deltaTime);
                    }
                    break;
                case 3:
                    ballonList[1].SetActive(false);
                    ballonList[2].SetActive(true);
                    if (ani != null)
                    {
                        ani.Play("Balloon3");
                        ani.Update(Time.deltaTime);
                    }
                    break;
                default:
                    break;
            }
            currentStep++;
        }

        #endregion private method

        private         void            Update()
        {
            // Update idles at step 0 and once currentStep is past the end of nextTimeList; with
            // three delays, currentStep is 4 after step 3, so only a click can finish the talk.
            if (currentStep == 0 || (nextTimeList != null && nextTimeList.Length < currentStep))
            {
                return;
            }
            _elapsedTime += Time.deltaTime;
            if (_elapsedTime >= nextTimeList[currentStep - 1])
            {
                _elapsedTime = 0f;
                NextTalking();
            }
        }
    }
}
