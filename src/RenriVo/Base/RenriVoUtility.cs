using System.Text.RegularExpressions;
using UnityEngine;

namespace RenriVo.Base
{
	/// <summary>
	/// Shared helpers: child and object removal, layers, parent lookup, the network type, and the
	/// values of the in-memory value check (SecureInt and the product table copies).
	/// </summary>
	public static class RenriVoUtility
	{
		public enum ConnectionType
		{
			T3G = 1,
			WIFI = 2
		}

		/// <summary>
		/// Key of every check value made by SecureInt, SecureBool and SecureFloat. Title draws it
		/// once at start, before any table is loaded.
		/// </summary>
		public static int sv;

		/// <summary>
		/// Code of the last failed value check, 0 while none failed. Sent as "hp" with the attack
		/// and purchase requests.
		/// </summary>
		public static int hp;

		/// <summary>
		/// Set by a defense building that has targets in range and cleared when it attacks.
		/// </summary>
		public static bool tempValue;

		/// <summary>
		/// Resource version shipped with the build; 0 when the build ships none.
		/// </summary>
		public static int resourceVersion;

		/// <summary>
		/// Matches characters outside the Basic Multilingual Plane (emoji and the like), which the
		/// game's fonts cannot draw.
		/// </summary>
		public static Regex regEx = new Regex(@"[\uD800-\uDBFF][\uDC00-\uDFFF]");

		private const string ATTACK_KEY = "attack";

		/// <summary>
		/// Records a failed value check: hp takes its code, and with quit the application ends.
		/// </summary>
		public static void SaveHp(int code, bool quit = false)
		{
			hp = code;
			if (quit)
			{
				Application.Quit();
			}
		}

		/// <summary>
		/// Stores the code of a failed value check on the device, so it outlasts the session.
		/// </summary>
		public static void SaveAttack(string code)
		{
			PlayerPrefs.SetString(ATTACK_KEY, code);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Destroys every child of parent. With immediate they are gone at once; otherwise they
		/// are taken off parent at once, so a grid repositioned right after no longer counts
		/// them, and destroyed at the end of the frame.
		/// </summary>
		public static void DeleteChildObject(this GameObject parent, bool immediate = false)
		{
			if (parent == null)
			{
				return;
			}

			Transform parentTransform = parent.transform;
			for (int i = parentTransform.childCount - 1; i >= 0; i--)
			{
				GameObject child = parentTransform.GetChild(i).gameObject;
				if (immediate)
				{
					Object.DestroyImmediate(child);
				}
				else
				{
					child.transform.parent = null;
					Object.Destroy(child);
				}
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj != null)
			{
				Object.DestroyImmediate(obj);
			}
		}

		/// <summary>
		/// Puts go and all its descendants on the named layer.
		/// </summary>
		public static void SetLayerRecursively(this GameObject go, string layerName)
		{
			if (go == null)
			{
				return;
			}

			int layer = LayerMask.NameToLayer(layerName);
			go.layer = layer;
			foreach (Transform child in go.transform)
			{
				SetLayerRecursively(child.gameObject, layerName);
			}
		}

		/// <summary>
		/// The first T found on transform or on its parents, walking up; null when none has one.
		/// </summary>
		public static T GetComponentInParents<T>(Transform transform) where T : Component
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T component = t.GetComponent<T>();
				if (component != null)
				{
					return component;
				}
			}
			return null;
		}

		/// <summary>
		/// 0 without a network, otherwise a ConnectionType value.
		/// </summary>
		public static int GetConnectionStatus()
		{
			switch (Application.internetReachability)
			{
				case NetworkReachability.ReachableViaCarrierDataNetwork:
					return (int)ConnectionType.T3G;
				case NetworkReachability.ReachableViaLocalAreaNetwork:
					return (int)ConnectionType.WIFI;
				default:
					return 0;
			}
		}
	}
}
