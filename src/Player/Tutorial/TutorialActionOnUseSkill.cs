/*
 * Completes the step when an active skill is used: TutorialStart registers OnUseSkill as the
 * tutorial controller's skill callback and TutorialEnd clears it, so it is live only between the
 * two.
 */
using Beebyte.Obfuscator;

using UnityEngine;


using Player.Skill;

using RenriVo.Manager;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem.Buttons;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;

using RenriVo.Controller.MainController;

//스킬 사용 튜토리얼 수행 동작 클래스

namespace Player.Tutorial
{
	public class TutorialActionOnUseSkill : TutorialAction
	{
		public TutorialActionOnUseSkill(){}

		public override void TutorialStart()
		{
			base.TutorialStart();

			Main.instance.tutorialController.useSkillDelegate = OnUseSkill;
		}

		public override void TutorialEnd()
		{
			base.TutorialEnd();

			Main.instance.tutorialController.useSkillDelegate = null;
		}

		private void OnUseSkill(SkillCommonTable skillTable)
		{
			// Skills of any other category are ignored, so the step waits for an ACTIVE one.
			if(skillTable.skillCategory == SkillCategoryType.ACTIVE)
			{
				Main.instance.tutorialController.TutorialActionComplete();
			}
		}
	}
}
