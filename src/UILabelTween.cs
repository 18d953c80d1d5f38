/*
 * Counts a UILabel's number from its displayed value to a target over tweenDuration, after a
 * delay: startDelay for increases, startDelayWhenMinus for decreases. Status moves from Ended to
 * Delayed to Doing and back to Ended. Animator triggers fire when counting starts and when it
 * finishes. TweenTo starts a tween when idle, or lengthens the running one.
 */
using UnityEngine;

namespace RenriVo.GUI;

public class UILabelTween : MonoBehaviour {
	public UILabel _UILabel;
	public float tweenDuration;
	public float startDelay;
	public float startDelayWhenMinus;

	[SerializeField] public System.Collections.Generic.List<EventAnimator> tweenStartEventAnimators;
	[SerializeField] public System.Collections.Generic.List<EventAnimator> tweenEndEventAnimators;
	
	[System.Serializable()]
	public class EventAnimator {
		public Animator eventAnimator;
		public string eventTriggerName;
	}

	private enum Status: int {
		Delayed,
		Doing,
		Ended
	}
	
	private int oldValue;
	private int targetValue;
	
	private float currentTweenStartTime;
	private float currentTweenDelayTime;
	private float currentTweenDuration;
	
	private Status status = Status.Ended;

	void Start () {
		// The label starts at "0", so the first TweenTo counts up from zero.
		_UILabel.text = "0";
	}
	
	void Update () {
		if (status == Status.Ended) return;
		
		//for start delay
		if(status == Status.Delayed) {
			// The delay counts down by frame time. Once no more than one frame remains, counting
			// starts in that same frame.
			if(currentTweenDelayTime > Time.deltaTime){
				currentTweenDelayTime-=Time.deltaTime;
				return;
			}else{
				currentTweenDelayTime = 0;
				currentTweenStartTime = Time.time;
				status = Status.Doing;
				
				//send event
				for(int i=0;i<tweenStartEventAnimators.Count;i++){
					if(tweenStartEventAnimators[i].eventAnimator != null){
						tweenStartEventAnimators[i].eventAnimator.SetTrigger (tweenStartEventAnimators[i].eventTriggerName);
					}
				}
			}
		}

		// Example: a duration of 2 with 1 second elapsed gives progress 0.5, halfway between the
		// old and target values.
		float progress = (Time.time - currentTweenStartTime) / currentTweenDuration;
		if(progress > 1f){
			status = Status.Ended;
			
			// The exact target is shown at the end, formatted "#,0" with group separators, for
			// example 12345 as "12,345".
			_UILabel.text = targetValue.ToString("#,0");
			
			for(int i=0;i<tweenEndEventAnimators.Count;i++){
				if(tweenEndEventAnimators[i].eventAnimator != null){
					tweenEndEventAnimators[i].eventAnimator.SetTrigger (tweenEndEventAnimators[i].eventTriggerName);
				}
			}
		}else{
			// The int cast truncates, so Lerp(0, 10, 0.55) = 5.5 shows as 5.
			_UILabel.text = ((int)(Mathf.Lerp(oldValue,targetValue,progress))).ToString("#,0");
		}
	}
	
	public void TweenTo(int p_TargetValue){
		// The start value is whatever the label shows, with commas stripped; if that fails to
		// parse, TryParse sets oldValue to 0.
		string originalValueString = _UILabel.text;
		
		if(originalValueString.Contains (",")){
			originalValueString = _UILabel.text.Replace (",",string.Empty);
		}
		
		int.TryParse (originalValueString,out oldValue);

		targetValue = p_TargetValue;
		
		if(status == Status.Ended){
			if(targetValue > oldValue){
				currentTweenDelayTime = startDelay;
			}else{
				currentTweenDelayTime = startDelayWhenMinus;
			}
			currentTweenDuration = tweenDuration;
			
			status = Status.Delayed;
		}else if(status == Status.Delayed){
			// While still delayed, the duration grows by the part of startDelay already used up.
			currentTweenDuration += (startDelay - currentTweenDelayTime);
		}else{
			// Example: duration 2 with 0.5 s elapsed leaves 1.5, so with startDelay 0.5 and
			// tweenDuration 2 the duration becomes 2 + 0.5 + 2 - 1.5 = 3. The start time is
			// unchanged and oldValue is re-read from the label, so counting continues from the
			// shown number at the lower progress.
			currentTweenDuration += startDelay + tweenDuration - (currentTweenDuration - (Time.time - currentTweenStartTime));
		}
	}
}
