/*
 * Plays the result screen after a transcend: the target and material hero models are shown first,
 * then swapped for the combined hero when the animation callback fires. Init builds all three UI
 * hero models from the InitArgument, marks the combined hero's collection entry as having a
 * transcend reward available, hides the finished-state widgets and fills the level labels.
 * AnimationIntervalCallback reveals the grade, name and combined model and plays its UI animation.
 * Close and OnClickOkButton tear the models down, and OK pops back to the HeroManageWindow.
 */
using UnityEngine;

using RenriVo.Base;
using Player.Hero;

namespace RenriVo.GUI.Windows {
public class HeroTranscendResultWindow : RenriVo.GUI.BaseSystem.BaseWindow {
	public struct InitArgument {
		public Player.Hero.HeroObject targetHeroObject;
		public Player.Hero.HeroObject materialHeroObject;
		public Player.Hero.HeroObject combinedHeroObject;
	}

	public GameObject animationDoneGo;
	public RenriVo.GUI.Components.HeroGradeComponent heroGradeComponent;
	public UILabel heroNameLabel;
	public Transform combinedHeroModel;
	public Transform targetHeroModel;
	public Transform materialHeroModel;
	public UILabel currentLevelLabel;
	public UILabel nextLevelLabel;

	private Player.Hero.HeroObject _combinedHeroObject;
	private Player.Hero.HeroObject _targetHeroObject;
	private Player.Hero.HeroObject _materialHeroObject;

	public HeroTranscendResultWindow()
	{
	}

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		// Only an InitArgument sets the window up. Close expects the three model fields that are
		// assigned in this block.
		if (windowInitArg is HeroTranscendResultWindow.InitArgument)
		{
			HeroTranscendResultWindow.InitArgument initArg = (HeroTranscendResultWindow.InitArgument)windowInitArg;

			Player.Hero.HeroObject targetHero = initArg.targetHeroObject;
			Player.Hero.HeroObject materialHero = initArg.materialHeroObject;
			Player.Hero.HeroObject tempCombinedHero = initArg.combinedHeroObject;

			Player.PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;
			// CreateUIHero returns new HeroObjects bound to the given model GameObjects. Close
			// destroys the hero GameObjects of these returned objects, not those of the argument
			// heroes.
			_targetHeroObject = playerData.heroData.CreateUIHero(targetHeroModel.gameObject, targetHero.heroProductTable, targetHero.id, true);
			targetHeroModel.gameObject.SetActive(true);

			_materialHeroObject = playerData.heroData.CreateUIHero(materialHeroModel.gameObject, materialHero.heroProductTable, materialHero.id, true);
			materialHeroModel.gameObject.SetActive(true);

			// The combined model is built now but stays hidden until AnimationIntervalCallback
			// activates it.
			_combinedHeroObject = playerData.heroData.CreateUIHero(combinedHeroModel.gameObject, tempCombinedHero.heroProductTable, tempCombinedHero.id, true);

			//초월
			if (playerData.heroData.heroCollectionObjects.ContainsKey(_combinedHeroObject.heroProductTable.heroType))
				playerData.heroData.heroCollectionObjects[_combinedHeroObject.heroProductTable.heroType].SetTranscendRewardState(HeroCollectionObject.CompensateState.Possible, _combinedHeroObject.transcendStep);

			// These start hidden and are switched on together in AnimationIntervalCallback.
			animationDoneGo.SetActive(false);
			combinedHeroModel.gameObject.SetActive(false);
			heroGradeComponent.gameObject.SetActive(false);

			if (RenriVo.Base.Settings.instance.sound)
			{
				AudioController.Play("HeroCombine");
			}
			int curLevel = 0;
			int nextLevel = 0;
			// Level info is read from the target hero as it was before the combine. When
			// GetLevelInfo returns false, both labels are hidden instead of showing zeros.
			if (Player.Hero.HeroTranscend.GetLevelInfo(targetHero, out curLevel, out nextLevel))
			{
				currentLevelLabel.gameObject.SetActive(true);
				nextLevelLabel.gameObject.SetActive(true);

				currentLevelLabel.text = curLevel.ToString();
				nextLevelLabel.text = nextLevel.ToString();
			}
			else
			{
				currentLevelLabel.gameObject.SetActive(false);
				nextLevelLabel.gameObject.SetActive(false);
			}
		}
	}

	public override void Close()
	{
		base.Close();
		// All three models are destroyed here, which relies on Init having received an
		// InitArgument.
		_combinedHeroObject.DestroyHeroGo();
		_targetHeroObject.DestroyHeroGo();
		_materialHeroObject.DestroyHeroGo();

		heroNameLabel.gameObject.SetActive(false);
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void OnClickOkButton()
	{
		_combinedHeroObject.DestroyHeroGo();

		// The HeroManageWindow's type is passed to PopWindow, so the pop is aimed at that window
		// rather than only at this one.
		RenriVo.GUI.Windows.HeroManageWindow window = RenriVo.GUI.BaseSystem.WindowManager.instance.GetWindow<HeroManageWindow>();
		RenriVo.GUI.BaseSystem.WindowManager.instance.PopWindow(window.GetType());
	}

	/// <summary>
	/// Reveal step: shows the finished state, fills the grade and name from the combined hero,
	/// hides the two input models, shows the combined model and starts its UI action animation.
	/// </summary>
	[Beebyte.Obfuscator.SkipRenameAttribute]
	private void AnimationIntervalCallback()
	{
		animationDoneGo.SetActive(true);

		heroGradeComponent.gameObject.SetActive(true);
		heroGradeComponent.Init(_combinedHeroObject.heroProductTable, true);
		heroNameLabel.gameObject.SetActive(true);
		heroNameLabel.text = string.Format("{0}", this._combinedHeroObject.heroName);

		targetHeroModel.gameObject.SetActive(false);
		materialHeroModel.gameObject.SetActive(false);
		combinedHeroModel.gameObject.SetActive(true);

		_combinedHeroObject.compHeroObject.PlayAniUIAction();
	}
}
}
