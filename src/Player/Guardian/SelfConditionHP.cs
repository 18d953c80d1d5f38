using UnityEngine;
using Player.Hero;

namespace Player.Guardian
{
	/// <summary>
	/// Ges self hp condition
	/// </summary>

	[Beebyte.Obfuscator.SkipRename]
	public class SelfConditionHP : ScriptableObject, ISkillCondition
	{
		private float value = 0;

		private Player.Hero.BaseHeroObject _baseHeroObject;

		// 1. skill checker create.
		public void Init(Player.Hero.BaseHeroObject baseHeroObject, string value, SkillChecker parent)
		{
			// The table value is divided by 100. Example: "30" gives 0.3, which is compared
			// against progressHP.
			this.value = (int)(System.Convert.ToInt32(value)) / 100.0f; // 0.01% 단위로 입력받는다.
			_baseHeroObject = baseHeroObject;
		}

		// 2. heroObject::update -> update condition data
		public void UpdateCondition()
		{
		}

		// 3, heroObject::update -> check condition
		public bool CheckCondition()
		{
			// Passes only while HP progress is strictly below the threshold.
			if(_baseHeroObject.compHeroObject.progressHP < value)
			{
				return true;
			}
			return false;
		}
	}
}
