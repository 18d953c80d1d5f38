/*
 * Shows the two heroes going into a combine side by side. Init unpacks an InitArguments value and
 * hands the target hero to the left slot's animated icon and the material hero to the right
 * slot's. Each guard returns quietly, so both icons are left untouched when the argument type, the
 * prefab or either icon is missing.
 */
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.Components.ListComponentUtility;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
    public class HeroCombinePerfomWindow : BaseWindow
    {
        // From Unity.
        public GameObject leftHeroGo;
        public GameObject rightHeroGo;
        public HeroListComponent heroListComponenetPrefab;
        public ParticleSystem sparkParticleSystem;

        // Structs.
        public struct InitArguments
        {
            public Player.Hero.HeroObject targetHeroObject;
            public Player.Hero.HeroObject materialHeroObject;
        }

        // Public methods.
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            // The boxed argument is checked first because the cast below would throw for any other
            // type.
            if ((windowInitArg is HeroCombinePerfomWindow.InitArguments) == false)
            {
                return;
            }

            InitArguments initArgs = (InitArguments)windowInitArg;

            if (heroListComponenetPrefab == null)
            {
                return;
            }

            // Only the first child of each slot is searched for the AnimationIcon, so the icon has
            // to stay the slot's first child in the hierarchy.
            AnimationIcon leftAnimationIcon = leftHeroGo.transform.GetChild(0).GetComponent<AnimationIcon>();

            if (leftAnimationIcon == null)
            {
                return;
            }

            AnimationIcon rightAnimationIcon = rightHeroGo.transform.GetChild(0).GetComponent<AnimationIcon>();

            if (rightAnimationIcon == null)
            {
                return;
            }

            leftAnimationIcon.Init(initArgs.targetHeroObject);
            rightAnimationIcon.Init(initArgs.materialHeroObject);
        }

        public override void Close()
        {
            base.Close();
        }

        // Unity's function.
        protected override void Update()
        {
        }
    }
}
