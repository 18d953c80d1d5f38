/*
 * Adds rebuilding to an army building: each rebuild call forwards to a rebuildable helper and then
 * toggles the renderers of two named child models under resourceGo. Init shows the model for
 * rebuilding when a rebuild is in progress and the finished model when it is rebuilt.
 */
using Player.Bg.Interface;
using UnityEngine;

namespace Player.Bg
{
	public sealed class CompBgTrojanHorse : CompBgArmy, ICompBgRebuildable
	{
		#region definition
		/// <summary>
		/// Names of the child objects holding the finished model and the model shown while
		/// rebuilding.
		/// </summary>
		public const string HORSE_RESOURCE = "horse";
		public const string REBUILDING_HORSE_RESOURCE = "horseBuild";
		#endregion

		#region variables
		private BgTrojanHorse _bgTrojanHorse;
		private CompBgRebuildableObject _compBgRebuildableObject;
		#endregion

		#region public override methods

		public override void Init(BgObject bgObject)
		{
			this._bgTrojanHorse = bgObject as BgTrojanHorse;

			base.Init(bgObject);

			// Built after base.Init so it receives the _bgObject that the base has set.
			this._compBgRebuildableObject = new CompBgRebuildableObject(this._bgObject);

			SetRebuildHorseVisible(this._bgTrojanHorse.isRebuilding);
			SetHorseVisible(this._bgTrojanHorse.isRebuilt);
		}

		public void Rebuild()
		{
			this._compBgRebuildableObject.Rebuild();

			SetRebuildHorseVisible(true);
		}

		public void CancelRebuild()
		{
			this._compBgRebuildableObject.CancelRebuild();

			SetRebuildHorseVisible(false);
		}

		/// <summary>
		/// Completes at once: the rebuild helper finishes, then the in-progress model is hidden and
		/// the finished one shown.
		/// </summary>
		public void FinishRebuildNow()
		{
			this._compBgRebuildableObject.FinishRebuildNow();

			SetRebuildHorseVisible(false);
			SetHorseVisible(true);
		}

		#endregion

		#region public methods

		public void SetHorseVisible(bool isVisible)
		{
			Transform horseTr = null;
			// Searches active children, resourceGo included, and takes the first component whose
			// object has the given name; the Renderer is only changed when its state differs, and
			// with no match nothing changes.
			UnityEngine.Component[] components = this.resourceGo.transform.GetComponentsInChildren<UnityEngine.Component>();
			foreach (UnityEngine.Component component in components)
			{
				if (component.name == HORSE_RESOURCE)
				{
					horseTr = component as Transform;
					break;
				}
			}

			if (horseTr && horseTr.GetComponent<Renderer>().enabled != isVisible)
			{
				horseTr.GetComponent<Renderer>().enabled = isVisible;
			}
		}

		public void SetRebuildHorseVisible(bool isVisible)
		{
			Transform horseTr = null;
			UnityEngine.Component[] components = this.resourceGo.transform.GetComponentsInChildren<UnityEngine.Component>();
			foreach (UnityEngine.Component component in components)
			{
				if (component.name == REBUILDING_HORSE_RESOURCE)
				{
					horseTr = component as Transform;
					break;
				}
			}

			if (horseTr && horseTr.GetComponent<Renderer>().enabled != isVisible)
			{
				horseTr.GetComponent<Renderer>().enabled = isVisible;
			}
		}

		protected override void OnDestroy()
		{
			this._bgTrojanHorse = null;
			this._compBgRebuildableObject = null;

			base.OnDestroy();
		}
		#endregion
	}
}
