/*
 * Guild-attack replay result screen, reusing ReplayResultWindow behavior unchanged.
 */
using UnityEngine;

public class ReplayGuildAttackResultWindow : ReplayResultWindow
{
	#region Public Methods

	#endregion
}
