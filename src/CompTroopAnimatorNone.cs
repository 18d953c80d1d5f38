/*
 * Implements ICompTroopAnimator with empty methods, so every call on it has no effect.
 */
using UnityEngine;

public class CompTroopAnimatorNone : MonoBehaviour, ICompTroopAnimator
{
	public void Init(CompTroopObject compTroopObject)
	{
	}
	
	public void PlayIdle()
	{
	}
	
	public void PlayAttack(NotifyAnimationFinishedDelegate animFinishedCallback)
	{
	}
	
	public void CheerUp()
	{
	}
	
	public void SetAnimationSpeed(float speed)
	{
	}
}
