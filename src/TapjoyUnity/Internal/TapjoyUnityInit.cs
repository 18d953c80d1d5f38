/*
 * Calls ApiBindingAndroid.Install when Unity wakes this component.
 */
using UnityEngine;

namespace TapjoyUnity.Internal
{
	public sealed class TapjoyUnityInit : MonoBehaviour
	{
		void Awake()
		{
			ApiBindingAndroid.Install();
		}
	}
}
