/*
 * Result screen shown after a combine succeeds. Init builds UI models for the target, material and
 * combined heroes, keeps the two input models visible and hides the combined model, grade and
 * name. AnimationIntervalCallback then swaps the view: it hides the inputs and reveals the
 * combined hero with its grade, name and UI action. Close destroys all three models built here,
 * and the OK button removes the hero manage window.
 */
using UnityEngine;

public class HeroCombineResultWindow : BaseWindow
{
	public struct InitArgument
	{
		public Player.Hero.HeroObject targetHeroObject;
		public Player.Hero.HeroObject materialHeroObject;
		public Player.Hero.HeroObject combinedHeroObject;
	}

	private Player.Hero.HeroObject _combinedHeroObject;
	private Player.Hero.HeroObject _targetHeroObject;
	private Player.Hero.HeroObject _materialHeroObject;

	public GameObject animationDoneGo;
	public HeroGradeComponent heroGradeComponent;
	public UILabel heroNameLabel;
	public Transform combinedHeroModel;
	public Transform targetHeroModel;
	public Transform materialHeroModel;

	//------------------------------------------
	// Override Member Method.
	//------------------------------------------
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		if (windowInitArg is InitArgument == false)
			return;
		InitArgument initArg = (InitArgument)windowInitArg;

		Player.Hero.HeroObject targetHero = initArg.targetHeroObject;
		Player.Hero.HeroObject materialHero = initArg.materialHeroObject;
		Player.Hero.HeroObject combinedHero = initArg.combinedHeroObject;

		// Only the table and id from each argument are used to build fresh models under this
		// window's transforms; the returned objects are kept so Close can destroy their models.
		_targetHeroObject = Main.instance.myPlayerDataManager.playerData.heroData
			.CreateUIHero(targetHeroModel.gameObject, targetHero.heroProductTable,
				targetHero.id, true);
		targetHeroModel.gameObject.SetActive(true);

		_materialHeroObject = Main.instance.myPlayerDataManager.playerData.heroData
			.CreateUIHero(materialHeroModel.gameObject, materialHero.heroProductTable,
				materialHero.id, true);
		materialHeroModel.gameObject.SetActive(true);

		// The combined model is built now but hidden below, so it can appear only when
		// AnimationIntervalCallback runs.
		_combinedHeroObject = Main.instance.myPlayerDataManager.playerData.heroData
			.CreateUIHero(combinedHeroModel.gameObject, combinedHero.heroProductTable, 
				combinedHero.id, true);
		// 보상여부 설정
		if (Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionObjects
			.ContainsKey(_combinedHeroObject.heroProductTable.heroType) == true)
		{
			// The reward flag is set only when the combined hero's type already has a collection
			// entry; a type with no entry is skipped.
			Main.instance.myPlayerDataManager.playerData.heroData.
				heroCollectionObjects[_combinedHeroObject.heroProductTable.heroType].SetGetRewardState
				(HeroCollectionObject.CompensateState.Possible);
		}

		// The "done" elements start hidden and are shown in AnimationIntervalCallback, which
		// reverses every visibility change made here.
		animationDoneGo.SetActive(false);
		combinedHeroModel.gameObject.SetActive(false);

		heroGradeComponent.gameObject.SetActive(false);

		// sound
		if (Settings.instance.sound
			&& (AudioController.IsValidAudioID("HeroCombine") == true))
		{
			AudioController.Play("HeroCombine");
		}
	}

	public override void Close()
	{
		base.Close();

		_combinedHeroObject.DestroyHeroGo();
		_targetHeroObject.DestroyHeroGo();
		_materialHeroObject.DestroyHeroGo();

		heroNameLabel.gameObject.SetActive(false);
	}

	public void OnClickOkButton()
	{
		// The combined model is released before the hero manage window is popped.
		_combinedHeroObject.DestroyHeroGo();
		HeroManageWindow heroManageWindow = WindowManager.instance.GetWindow<HeroManageWindow>() as HeroManageWindow;
		WindowManager.instance.PopWindow(heroManageWindow.GetType());
	}

	/// <summary>
	/// Grade and name come from the combined hero's table, and the two input models are hidden
	/// before the combined one plays its UI action.
	/// </summary>
	void AnimationIntervalCallback()
	{
		animationDoneGo.SetActive(true);

		heroGradeComponent.gameObject.SetActive(true);
		heroGradeComponent.Init(_combinedHeroObject.heroProductTable, true);
		heroNameLabel.gameObject.SetActive(true);
		heroNameLabel.text = string.Format("{0}",
			_combinedHeroObject.heroProductTable.name);

		targetHeroModel.gameObject.SetActive(false);
		materialHeroModel.gameObject.SetActive(false);

		combinedHeroModel.gameObject.SetActive(true);
		_combinedHeroObject.compHeroObject.PlayAniUIAction();
	}
}
