/*
 * Keeps this object's world scale at 1/360 whatever scale its parent UIRoot has. The object adds
 * itself to the root's list on Awake and removes itself on destroy.
 */
using UnityEngine;

namespace RenriVo.GUI.BaseSystem
{
	public class NGUIScaleFactorAdjustor : MonoBehaviour
	{
		const float BASIC_SCALE = 0.002777778f;	//1.0f / 360.0f;

		private Transform _trans;
		private UIRoot _root;

		void Awake ()
		{
			_root = NGUITools.FindInParents<UIRoot>(gameObject);

			if (_root != null)
			{
				_root.AddScaleFactorAdjustorToList(this);
				_trans = gameObject.transform;
				CheckScaleFactor(_root.gameObject.transform.localScale.x);
			}
		}

		void Start()
		{
		}

		void Update ()
		{
		}

		void OnDestroy()
		{
			if (_root != null)
			{
				_root.RemoveScaleFactorAdjustorFromList(this);
			}
		}

		public void CheckScaleFactor(float size)
		{
			// Divides out the root's scale: a root scale of 1/720 gives a local scale of 2, so the
			// product stays 1/360.
			float _size = BASIC_SCALE / size;
			_trans.localScale = new Vector3(_size, _size, _size);
		}
	}
}
