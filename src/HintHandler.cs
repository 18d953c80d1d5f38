/*
 * Fires named triggers on the hint card's Animator and flips the hint visibility flag held by
 * Main.instance.hintSubController.
 */
using UnityEngine;

public class HintHandler : MonoBehaviour
{
    /// <summary>
    /// These strings are passed to Animator.SetTrigger, so they must match trigger parameter names
    /// on the card's Animator controller.
    /// </summary>
    public const string HINT_TRIGGER_INTRO = "intro";
    public const string HINT_TRIGGER_HIDE = "hide";
    public const string HINT_TRIGGER_NOTICE = "notice";

    public void TriggerAnimation(string triggerName)
    {
        Animator hintAnimator = gameObject.GetComponent<Animator>();
        if (hintAnimator != null)
        {
            hintAnimator.SetTrigger(triggerName);
            // Evaluating the Animator with zero elapsed time acts on the trigger in this call
            // instead of on the next animator update.
            hintAnimator.Update(0);
        }
    }

    // 코칭카드 보이기 / 숨기기.
    void OnToggle()
    {
        // The animation is chosen from the flag before it is flipped: visible plays hide, hidden
        // plays intro.
        if (Main.instance.hintSubController.isHintVisible)
            TriggerAnimation(HINT_TRIGGER_HIDE);
        else
            TriggerAnimation(HINT_TRIGGER_INTRO);

        Main.instance.hintSubController.isHintVisible = !Main.instance.hintSubController.isHintVisible;
    }

    // 다음코칭카드 보기.
    void OnClickShowNextHintButton()
    {
        Main.instance.hintSubController.ShowNextHint();
    }
}
