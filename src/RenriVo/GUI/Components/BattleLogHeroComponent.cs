/*
 * Shows one hero in a battle log entry, looked up by product table id: face texture, grade, "Lv"
 * level and background. An empty or unknown id returns without changing any widget.
 */
using UnityEngine;

using RenriVo.GUI;
using Player.Hero;

namespace RenriVo.GUI.Components
{
	public class BattleLogHeroComponent : MonoBehaviour
	{
		// 부모에서 Init 시킵니다.
		public HeroGradeComponent	heroGradeComponent;
		public UITexture			heroThumnailTexture;
		public UISprite				backgroundSprite;
		public UILabel				levelLabel;
		
		public void Init(string heroProductTableId)
		{
			if (string.IsNullOrEmpty(heroProductTableId))
			{
				return;
			}
			
			if (!HeroTable.instance.heroProductTables.ContainsKey(heroProductTableId))
			{
				return;
			}
			
			HeroProductTable heroProductTable = HeroTable.instance.heroProductTables[heroProductTableId];

			heroThumnailTexture.mainTexture	= heroProductTable.heroResourceTable.heroFaceTexture;
			heroGradeComponent.Init(heroProductTable, true);
			levelLabel.text = string.Format("Lv{0}", heroProductTable.level);
			NguiController.instance.ChangeHeroButton(backgroundSprite, heroProductTable, true);
		}
	}
}
