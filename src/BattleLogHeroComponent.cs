/*
 * Shows a deployed hero in a battle log: its face texture, the grade grid for its grade, its level
 * text and a background chosen by grade. Everything is looked up by hero product table id, and
 * nothing happens for a null or empty id.
 */
using UnityEngine;

public class BattleLogHeroComponent : MonoBehaviour {
	public UIGrid[]				heroGradeGrids;
	public UITexture			heroThumnailTexture;
	public UISprite				backgroundSprite;
	public UILabel				levelLabel;

	public void Init(string heroProductTableId) {
		if (string.IsNullOrEmpty(heroProductTableId)) {
			return;
		}

		// The id is used directly as a key into the hero product tables, with no check that it
		// exists.
		Player.Hero.HeroProductTable	heroProductTable	= Player.Hero.HeroTable.instance.heroProductTables[heroProductTableId];

		foreach (var heroGradeGrid in heroGradeGrids) {
			heroGradeGrid.gameObject.SetActive(false);
		}

		heroThumnailTexture.mainTexture	= heroProductTable.heroResourceTable.heroFaceTexture;
		// Grades count from 1, so grade g turns on heroGradeGrids[g - 1] after every grid was
		// hidden. For example, grade 5 shows index 4.
		heroGradeGrids[heroProductTable.grade - 1].gameObject.SetActive(true);
		levelLabel.text					= string.Format("Lv{0}", heroProductTable.level);

		// The same mapping as the battle result screen: grades 6, 5 and 4 get rimmed backgrounds,
		// and every other grade gets the plain one.
		switch (heroProductTable.grade) {
			case 6 : backgroundSprite.spriteName = "CommonButton_BigBase_Hero";			break;
			case 5 : backgroundSprite.spriteName = "CommonButton_BigBase_HeroSilver";	break;
			case 4 : backgroundSprite.spriteName = "CommonButton_BigBase_HeroBronze";	break;
			default: backgroundSprite.spriteName = "CommonButton_BigBase_NoRim_normal";	break;
		}
	}
}
