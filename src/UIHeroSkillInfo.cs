/*
 * Shows a hero's active-skill icon, with a background and an effect, above the hero. Init sets the
 * icon from the hero's current active skill, creates the effect once, and leaves everything
 * hidden. Show and Hide then switch the icon, background and effect together.
 */
using UnityEngine;
using Player.Hero;

namespace RenriVo.GUI;

public class UIHeroSkillInfo : MonoBehaviour {

		public UITexture textureSkill;

		public UITexture textureBg;

		public GameObject effectPrefab;
        
		private GameObject _effectObject;

		private Vector3 _offset = new Vector3(0f, 3.5f, 0f);

		private BaseHeroObject _heroObject;

		private string _skillPath;

		void LateUpdate()
		{
			if( _heroObject != null )
			{
				// The icon follows the hero 3.5 units above its position each frame, after
				// movement has run.
				NguiController.instance.TransformWorldToNGUI( transform, _heroObject.position + _offset );
			}
		}

		public void Init(BaseHeroObject heroObject)
		{
            _heroObject = heroObject;
			textureSkill.mainTexture = heroObject.currentHeroActiveSkillTable.iconTexture;

			if( _effectObject == null )
			{
					// The effect is created only on the first Init, at the hero's position at that
					// moment; nothing here moves it later.
					_effectObject = Instantiate( effectPrefab, heroObject.position, Quaternion.identity ) as GameObject;
			}

			Hide();
		}

		// The effect is not a child of this object, so it goes with it here.
		void OnDestroy()
		{
			if( _effectObject != null )
			{
					Destroy( _effectObject );
			}
		}

		public void Hide()
		{
			textureSkill.gameObject.SetActive( false );
			textureBg.gameObject.SetActive( false );

			if( _effectObject != null )
			{
					_effectObject.gameObject.SetActive( false );
			}
		
		}

		public void Show()
		{
			textureSkill.gameObject.SetActive( true );
			textureBg.gameObject.SetActive( true );

			if( _effectObject != null )
			{
					_effectObject.gameObject.SetActive( true );
			}
		}
}
