/*
 * Shows an equipment upgrade level as +N, e.g. +3, and hides the whole object at level 0 or below.
 */
using UnityEngine;


using Beebyte.Obfuscator;

namespace RenriVo.GUI
{
	public class HeroEquipmentLevelInfo : MonoBehaviour {
	
		public UILabel levelLabel;
		
		public void Init(int level)
		{
			if(level > 0)
			{
				levelLabel.text = "+" + level.ToString();
				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(false);	
			}
		}
	}
}
