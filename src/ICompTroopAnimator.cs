/*
 * Parameterless callback type returning an IEnumerator, so it can run as a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace RenriVo.AssistantSystem.J;

public delegate IEnumerator NotifyAnimationFinishedDelegate();
