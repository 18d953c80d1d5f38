using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The callback returns IEnumerator so the caller can run it as a coroutine once the animation
/// ends.
/// </summary>
public delegate IEnumerator NotifyAnimationFinishedDelegate();

public interface ICompTroopAnimator
{
    /// <summary>
    /// Init takes the owning troop object and is meant to be called before any Play method.
    /// </summary>
    void Init(CompTroopObject compTroopObject);
    void PlayIdle();
    void PlayAttack(NotifyAnimationFinishedDelegate animFinishedCallback);
    void CheerUp();

    void SetAnimationSpeed(float speed);
}
