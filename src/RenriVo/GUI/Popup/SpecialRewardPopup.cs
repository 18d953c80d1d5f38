/*
 * Shows a reward earned from an attack. It plays a sound when sound is on, builds a fresh
 * RewardComponent from a prefab under rewardGo, fills it from the AttackController.AttackReward
 * passed to Init, and fires the configured animation trigger.
 */
using UnityEngine;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;


namespace RenriVo.GUI.Popup
{
    public class SpecialRewardPopup : BasePopup
    {
        public GameObject rewardComponentPrefab;

        public GameObject rewardGo;


        private RewardComponent _rewardComponent;

        public Animator animator;
        public string triggerName;

        public override void Init(object arg)
        {
            base.Init(arg);

            // The sound plays before the argument is checked, so it plays even when no reward is
            // built.
            if (Settings.instance.sound)
            {
                AudioController.Play("LevelUp");
            }

            AttackController.AttackReward attackReward = arg as AttackController.AttackReward;
            if(attackReward == null)
            {
                return;
            }

            // Old children are removed so that a repeated Init shows only one reward.
            RenriVoUtility.DeleteChildObject(rewardGo);

            GameObject go = Instantiate(rewardComponentPrefab) as GameObject;
			_rewardComponent = go.GetComponent<RewardComponent>();
			// Placed slightly above the parent, turned 90 degrees on x and scaled to 0.6 on x and
			// y.
			_rewardComponent.transform.parent = rewardGo.transform;
            _rewardComponent.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            _rewardComponent.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
            _rewardComponent.transform.localScale = new Vector3(0.6f, 0.6f, 1f);

            _rewardComponent.Init(attackReward);

            animator.SetTrigger(triggerName);
        }

        public override void BackButton()
        {
            OnClickCloseButton();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickOkButton()
        {
            OnClickCloseButton();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickCloseButton()
        {
            PopupManager.instance.Dequeue();
        }
    }
}
