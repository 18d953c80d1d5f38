/*
 * Creates a copy of the assigned GameManager prefab only when no GameManager instance exists yet.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Examples {
	public class Loader : MonoBehaviour 
	{
		public GameObject gameManager;

		void Awake()
		{
			if (GameManager.instance == null)
				Instantiate(gameManager);
		}
	}
}
