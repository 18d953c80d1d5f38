/*
 * Keeps this component across scene loads, then disables itself because it has no per-frame work.
 */
using UnityEngine;

namespace RenriVo.Base;

public class DontDestroyOnLoad : MonoBehaviour {
	
	void Awake()
	{
		DontDestroyOnLoad(this);
		this.enabled = false;
	}
}
