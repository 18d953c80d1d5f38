/*
 * Shows the two heroes taking part in a combine. Init hands the target hero to the animation icon
 * under the left slot and the material hero to the icon under the right slot.
 */
using UnityEngine;

public class HeroCombinePerfomWindow : BaseWindow
{
	public struct InitArguments
	{
		public Player.Hero.HeroObject targetHeroObject;
		public Player.Hero.HeroObject materialHeroObject;
	}

	public GameObject leftHeroGo;
	public GameObject rightHeroGo;

	public HeroListComponent heroListComponenetPrefab;

	public ParticleSystem sparkParticleSystem;

	//------------------------------------------
	// Override Member Method.
	//------------------------------------------
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		if (windowInitArg is InitArguments == false)
			return;
		InitArguments initArg = (InitArguments)windowInitArg;

		// Each check returns early without an error, so any failure here or below leaves both
		// icons untouched.
		if (heroListComponenetPrefab == null)
			return;

		// Only the first child of each slot is searched for the icon.
		AnimationIcon animationIcon1 =
			leftHeroGo.transform.GetChild(0).GetComponent<AnimationIcon>();
		if (animationIcon1 == null)
			return;

		AnimationIcon animationIcon2 =
			rightHeroGo.transform.GetChild(0).GetComponent<AnimationIcon>();
		if (animationIcon2 == null)
			return;

		animationIcon1.Init(initArg.targetHeroObject);
		animationIcon2.Init(initArg.materialHeroObject);
	}

	public override void Close()
	{
		base.Close();
	}

	void Update()
	{
	}
}
