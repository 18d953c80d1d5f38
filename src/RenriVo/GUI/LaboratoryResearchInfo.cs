/*
 * Base panel for a laboratory's research slots. It holds widget references for two slots, where
 * the second slot also has a locked state, along with a research list grid and fields for
 * remaining times and finish costs. Init keeps the given building only when it is a BgLaboratory,
 * and the close handler pops the top window.
 */
using UnityEngine;
using Player.Bg;
using RenriVo.GUI.BaseSystem;
using Beebyte.Obfuscator;
using Player;

namespace RenriVo.GUI
{
	public class LaboratoryResearchInfo : MonoBehaviour
	{
		/// <summary>
		/// Seconds per day (86400), per hour and per minute.
		/// </summary>
		protected const int DAY = 24 * 3600;
		protected const int HOUR = 3600;
		protected const int MINUTE = 60;
		
		protected BgLaboratory _bgLaboratory;
		public GameObject slot_1_OffGo;
		public GameObject slot_1_OnGo;
		public UISprite slot_1_Thumbnail;
		public UILabel slot_1_TypeLabel;
		public UILabel slot_1_RemainingTimeLabel;
		public UILabel slot_1_FinishCostLabel;
		
		public GameObject slot_2_LockGo;
		public GameObject slot_2_OnGo;
		public GameObject slot_2_OffGo;
		public UILabel slot_2_UnlockCostLabel;
		public UISprite slot_2_Thumbnail;
		public UILabel slot_2_TypeLabel;
		public UILabel slot_2_RemainingTimeLabel;
		public UILabel slot_2_FinishCostLabel;
		
		public UIGrid researchGrid;
		public GameObject researchListPrefab;


		public UIPanel uiPanel;
		public GameObject researchingLabelsGo;
		protected long _oldMainTime = -1;
		protected long _oldSubTime = -1;
		protected long _remainingMainResearchTime;
		protected int _mainResearchFinishGem;
		protected long _remainingSubResearchTime;
		protected int _subResearchFinishGem;
		
		/// <summary>
		/// The argument is cast twice with as, so a null argument or one that is not a laboratory
		/// leaves _bgLaboratory null and the method returns; the method is virtual so derived
		/// panels can extend it.
		/// </summary>
		public virtual void Init(object Argument)
		{
			BgObject bgObject = Argument as BgObject;
			_bgLaboratory = bgObject as BgLaboratory;
			if (_bgLaboratory == null) return;
		}
		
		[SkipRename]
		protected void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow(null);
		}
	}
}
