/*
 * Shows one dragon emblem's charge progress. Init derives the emblem type from a zero-based index
 * and sets the circle and emblem textures. Other code writes percentage, and Update applies it
 * only when it changes, choosing one of three visual states and formatting the progress label.
 * Clicking sacrifice enqueues a popup carrying this emblem type.
 */
using System;
using RenriVo.AssistantSystem.JTransform;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using Player.Hero;
using UnityEngine;

namespace RenriVo.GUI.Components
{
    public class HeroSummonDragonEmblemComponent : MonoBehaviour
    {
        public UITexture circleTexture;
        public JTransform_Rotate circleRotator;

        public Shader circleGrayShader;
        public Texture2D[] circleTextureAssets;
        
        public Animator emblemAnimator;
        public string emblemBounceParamName = "Bounce";
        public UITexture emblemTexture;

        public UILabel progressLabel;
        [NonSerialized]
        public float percentage;
        /// <summary>
        /// Starting at -1 differs from percentage's default of 0, so the first Update always
        /// applies the state.
        /// </summary>
        private float currentPercentage = -1;

        private Shader circleOriginalShader;

        public GameObject zeusEffectGo;
        public GameObject sacrificeButtonGo;

        public GameObject[] jackpotEffects;


        private EmblemTable.EmblemType emblemType;

        public void Init(int index)
        {
            // Emblem types are offset by one from the index, so index 0 gives the type with value
            // 1.
            emblemType = (EmblemTable.EmblemType)index + 1;
            // An index beyond the asset array leaves the circle texture unchanged.
            if (index < circleTextureAssets.Length)
            {
                circleTexture.mainTexture = circleTextureAssets[index];
            }

            EmblemTable table = HeroTable.instance.GetEmblemTable(emblemType);
            if (table != null)
            {
                emblemTexture.mainTexture = table.thumbnailTexture;
            }

            for (int i=0; i<jackpotEffects.Length; ++i)
            {
                jackpotEffects[i].SetActive(false);
            }
        }

        /// <summary>
        /// The jackpot type's numeric value indexes jackpotEffects. All effects are hidden first,
        /// so exactly that one is shown.
        /// </summary>
        public void ShowJackpotEffect(HeroDragonChargeJackpotTable.JackpotType jackpotType)
        {
            for (int i=0; i<jackpotEffects.Length; ++i)
            {
                jackpotEffects[i].SetActive(false);
            }
            jackpotEffects[(int)jackpotType].SetActive(true);
        }

        /// <summary>
        /// The original shader is cached so Update can restore it after the gray one.
        /// </summary>
        private void Awake()
        {
            circleOriginalShader = circleTexture.shader;
        }

        private void Update()
        {
            // This is an exact float comparison, so nothing is redone while the value is
            // unchanged.
            if (currentPercentage == percentage)
                return;

            currentPercentage = percentage;

            // At 0 or below, the circle is gray, still and not bouncing. Below 100 it spins and
            // bounces. At 100 or above, the Zeus effect is also shown and the sacrifice button is
            // hidden.
            if (percentage <= 0f)
            {
                circleTexture.shader = circleGrayShader;
                circleRotator.enabled = false;
                emblemAnimator.SetBool(emblemBounceParamName, false);
                zeusEffectGo.SetActive(false);
                sacrificeButtonGo.SetActive(true);
            }
            else if (percentage < 100f)
            {
                circleTexture.shader = circleOriginalShader;
                circleRotator.enabled = true;
                emblemAnimator.SetBool(emblemBounceParamName, true);
                zeusEffectGo.SetActive(false);
                sacrificeButtonGo.SetActive(true);
            }
            else
            {
                circleTexture.shader = circleOriginalShader;
                circleRotator.enabled = true;
                emblemAnimator.SetBool(emblemBounceParamName, true);
                zeusEffectGo.SetActive(true);
                sacrificeButtonGo.SetActive(false);
            }

            // Whole values drop the decimal: 42.0 shows "42%", while 42.5 shows "42.5%". Any
            // fraction uses one rounded decimal, so 7.04 shows "7.0%".
            if (0f < percentage - (int)percentage)
            {
                progressLabel.text = percentage.ToString("F1") + '%';
            }
            else
            {
                progressLabel.text = ((int)percentage).ToString() + '%';
            }

            #region HotFix for NGUI bug
            circleTexture.gameObject.SetActive(false);
            circleTexture.gameObject.SetActive(true);
            #endregion
        }
        #region NGUI Messages

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickSacrificeButton()
        {
            // The popup receives only the emblem type.
            HeroSummonDragonUseEmblemPopup.InitArguments args;
            args = new HeroSummonDragonUseEmblemPopup.InitArguments();

            args.emblemType = emblemType;

            PopupManager.instance.Enqueue<HeroSummonDragonUseEmblemPopup>(args);
        }
        #endregion
    }
}
