/*
 * Shows a face icon for a hero enhancement material: an experience stone loads an image named by
 * its grade (grade 3 gives heroexpstone_lv3), a hero object uses its own face texture, and the
 * texture is then sized to its pixels.
 */
using UnityEngine;
using Player.Common.Interface;
using RenriVo.Manager;

namespace RenriVo.GUI.Components.ListComponentUtility;

public class AnimationIcon : MonoBehaviour
{
	public UITexture heroFaceTexture;
	
	public void Init(Player.Common.Interface.IHeroEnhanceMaterial heroEnhanceMaterial)
	{
		if (heroEnhanceMaterial == null)
			return;
		// Any other material type leaves this null, so the texture is cleared rather than kept
		// from an earlier call.
		Texture2D texture2D = null;
		if (heroEnhanceMaterial is Player.ExpStones.ExpStone)
		{
			Player.ExpStones.ExpStone expStone = heroEnhanceMaterial as Player.ExpStones.ExpStone;
			string imagePath = "GUIImages/HeroExpStone/heroexpstone_lv" + expStone.grade;
			texture2D = ResourceManager.instance.LoadResource<Texture2D>(imagePath);
		}
		else if (heroEnhanceMaterial is Player.Hero.HeroObject)
		{
			Player.Hero.HeroObject heroObject = heroEnhanceMaterial as Player.Hero.HeroObject;
			texture2D = heroObject.heroResourceTable.heroFaceTexture;
		}
		
		heroFaceTexture.mainTexture = texture2D;
		heroFaceTexture.MakePixelPerfect();
	}
}
