/*
 * Plays hint panel animations through the Animator on this GameObject and flips the shared hint
 * visibility flag kept on Main.instance.hintSubController.
 */
using UnityEngine;
using RenriVo.Controller;
using Beebyte.Obfuscator;

namespace Player.Hint
{
    public class HintHandler : MonoBehaviour
    {
		#region Variables
		public const string HINT_TRIGGER_INTRO = "intro";
		public const string HINT_TRIGGER_HIDE = "hide";
		public const string HINT_TRIGGER_NOTICE = "notice";
		#endregion Variables


		#region Methods
		public void TriggerAnimation(string triggerName)
        {
            // The Animator is looked up on every call; without one the call does nothing.
            Animator animator = this.gameObject.GetComponent<Animator>();
            if(animator != null)
            {
                animator.SetTrigger(triggerName);
                // Evaluating the Animator right after setting the trigger lets the transition
                // start within this call.
                animator.Update(Time.deltaTime);
            }
        }

		#region Handlers
		[SkipRename]
		void OnToggle()
		{
			// The animation is chosen from the flag's old value before the flag is inverted:
			// visible plays "hide", hidden plays "intro".
			if(Main.instance.hintSubController.isHintVisible)
            {
                TriggerAnimation(HINT_TRIGGER_HIDE);
            }
            else
            {
                TriggerAnimation(HINT_TRIGGER_INTRO);
            }
			Main.instance.hintSubController.isHintVisible = !Main.instance.hintSubController.isHintVisible;
		}

		[SkipRename]
		void OnClickShowNextHintButton()
		{
			Main.instance.hintSubController.ShowNextHint();
		}
		#endregion Handlers
		#endregion Methods
	}
}
