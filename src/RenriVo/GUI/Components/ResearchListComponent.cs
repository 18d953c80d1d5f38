/*
 * Base for research list rows. It holds the shared button states and the UI references assigned in
 * the editor, and declares empty virtual hooks that subclasses override for state, level text,
 * cost text and click handling.
 */
using UnityEngine;
using Player.Bg;
using Player.Hero;
using LocalizationSystem;
using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Components {
	public class ResearchListComponent : MonoBehaviour {
		[Beebyte.Obfuscator.Skip]
		public enum ButtonState {
			NORMAL,
			MAX_LEVEL,
			UPGRADE_BARRACK,
			UPGRADE_LABORATORY,
		}

		public GameObject normalParentGo;
		public GameObject dotParentGo;

		public	UISprite		    thumbnail;
		public	UISprite		    background;
		public	UILabel		        levelLabel;
		public	UILabel		        researchCostLabel;
		public	UISprite		    researchCostTypeIcon;
		public	UILabel		        requiredLevelLabel;

		/// <summary>
		/// Not set here; subclasses assign it in their own Init.
		/// </summary>
		protected BgLaboratory _bgLaboratory;

		public virtual void SetButtonState() {
		}

		protected virtual void SetLevel() {
		}

		protected virtual void SetResearchCost() {
		}

        [Beebyte.Obfuscator.SkipRename]
		public virtual void OnClickResearchButton() {
		}
	}

}
