/*
 * Switches one slot between a locked look and an unlocked look that shows its equipment texture.
 */
using UnityEngine;

using Player.Hero;
using RenriVo.Manager;

namespace RenriVo.GUI
{
	public class HeroTempleInfo : MonoBehaviour 
	{
        public UITexture BackgroundTexture;
        public GameObject lockSpriteGo;
        public GameObject labelGo;
        public UITexture EquipmentTexture;
        private bool _isLocked = false;

        /// <summary>
        /// Unlocking hides the lock visuals and shows the equipment texture at a white tint.
        /// Locking only shows the lock visuals, so the equipment texture keeps its previous state.
        /// </summary>
        public void Init(bool isLocked)
        {
            _isLocked = isLocked;



            if (!_isLocked)
            {
                BackgroundTexture.gameObject.SetActive(false);
                lockSpriteGo.SetActive(false);
                labelGo.SetActive(false);
                EquipmentTexture.color = Color.white;
                EquipmentTexture.gameObject.SetActive(true);
            }
            else
            {
                BackgroundTexture.gameObject.SetActive(true);
                lockSpriteGo.SetActive(true);
                labelGo.SetActive(true);
            }
        }

        #region button event

       

        #endregion
	}

}
