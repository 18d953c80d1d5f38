/*
 * Shows a hero's level label and grade above its head. Init fills both from heroProductTable.
 * Update rewrites the label only when the level changes. LateUpdate projects the head height plus
 * offset to NGUI every frame. In the attack, mission, training and replay modes, the player's own
 * heroes hide this display.
 */
using UnityEngine;
using RenriVo.Controller;
using Player.Hero;
using RenriVo.GUI.Components;

namespace RenriVo.GUI
{
    public class UIHeroInfo : MonoBehaviour
    {
        public UILabel labelLevel;
        public HeroGradeComponent heroGradeComponent;

        private HeroObject _heroObject;

        /// <summary>
        /// Last level written to the label, so the string is rebuilt only when the level changes.
        /// </summary>
        private int _prevLevel;

        private Vector3 offset = new Vector3 (0.0f, 1f, 0.0f);

        private void Update() {

            if(_heroObject != null && _prevLevel != _heroObject.heroProductTable.level) {
                _prevLevel = _heroObject.heroProductTable.level;
				labelLevel.text = "Lv " + _heroObject.heroProductTable.level;
			}
		}


        private void LateUpdate() {

			if(_heroObject != null) {

				Vector3 position = _heroObject.position;

				// Keeps the body's x and z but takes y from the head when the component exists;
				// for example, (2,0,3) with head y 1.8 becomes (2,2.8,3) after the offset.
				if(_heroObject.compHeroObject != null) {
					position = new Vector3(position.x,_heroObject.compHeroObject.transformHead.position.y,position.z);
				}

				NguiController.instance.TransformWorldToNGUI(transform, position + offset);
			}
		}

        public void Init(HeroObject heroObject) {

			_heroObject = heroObject;
			// Seeding the cached level here stops the next Update from rewriting the same text.
			_prevLevel = _heroObject.heroProductTable.level;
			labelLevel.text = "Lv " + _heroObject.heroProductTable.level;
			heroGradeComponent.Init(heroObject.heroProductTable, true);

            if(Main.instance.gameMode == Main.GameModeType.ATTACK ||
               Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
               Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION ||
               Main.instance.gameMode == Main.GameModeType.TRAINING ||
               Main.instance.gameMode == Main.GameModeType.REPLAY
              ) {
                // Only the player's own heroes are hidden; while inactive, their Update and
                // LateUpdate stop running.
                if(heroObject.isMine) {
                    Hide();
                }
            }

		}

        public void Hide() {

            gameObject.SetActive(false);

        }

        public void Show() {

            gameObject.SetActive(true);

        }
    }

}
