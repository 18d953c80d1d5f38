/*
 * Holds inspector references for one hero entry in a list, such as labels, textures, grade,
 * selection, cooldown, queue index and revive parts. Its only logic runs in Awake and hides the
 * queue index object, so that object starts inactive.
 */
using UnityEngine;
using RenriVo.Controller;
using Player.Hero;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using Player.Boosting;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem;

namespace RenriVo.GUI.Components
{
    public class HeroListComponent : MonoBehaviour
    {
        #region PublicMethodDeclaration
        public UILabel nameLabel;
        public UITexture mainTexture;
        public UISprite newOrPlacedSprite;
        public HeroGradeComponent heroGradeComponent;
        public GameObject imageButtonGo;
        public GameObject checkboxGo;
        public GameObject emptyButtonGo;
        public GameObject sleepingGo;
        public UISprite spriteBg;
        public GameObject selectedEffectGo;
        public GameObject RewardNotificationCountGo;
        public GameObject NextArrow;
        public UISprite cooltimeImage;
        public GameObject queueIndexGo;
        public UISprite queueIndexSprite;
        public GameObject ReviveButtonGo;
        public UILabel reviveLabelCost;
        #endregion

        #region UnityMethod
        void Awake()
        {
            // The null check lets prefabs without a queue index object use this component without
            // error.
            if (queueIndexGo != null) {
                queueIndexGo.SetActive(false);
            }
        }
        #endregion
    }
}
