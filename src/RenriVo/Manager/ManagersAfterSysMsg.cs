using UnityEngine;

namespace RenriVo.Manager
{
	/// <summary>
	/// Prefab references for the managers that Main creates only after the server message step;
	/// like Managers, it holds inspector-assigned prefabs and has no logic of its own.
	/// </summary>
	public class ManagersAfterSysMsg : MonoBehaviour
	{
		public GameObject everyplayManager;
	}
}
