/*
 * Shows one guild guardian shop card with a front face and a back face, and flips between them
 * with a squash animation. Init finds the hero product entry for the record's hero type and fills
 * in the names, description, star price and face texture. The info button forwards this card to
 * the open GuildHeroWindow. The flip coroutine shrinks the card to zero width, swaps which face is
 * active, then grows it back.
 */
using Beebyte.Obfuscator;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using Player.Hero;
using System.Collections;
using UnityEngine;

namespace RenriVo.GUI.Components
{
    public class GuildHeroShopComponent : MonoBehaviour
    {
        public Transform rotateTransform;

        public UILabel heroNameFrontLabel;
        public UILabel starPriceLabel;
        public UILabel heroNameRearLabel;
        public UILabel heroDescRearLabel;
        
        public float rotateSpeed;

        public GameObject componentFrontGo;
        public GameObject componentBackGo;

        public UITexture guardianThumbnailTexture;

        /// <summary>
        /// True while the front face is showing. Init resets it to true.
        /// </summary>
        private bool _front;

        public GuildGuardianShopTableRecord record { get; private set; }

        public void Init(GuildGuardianShopTableRecord record)
        {
            // A null record, or a hero type with no product entry, returns before record is set,
            // so record keeps its earlier value.
            if (record == null) 
                return;

            _front = true;

            HeroProductTable productTable = null;

            // Scans every product entry. If several share the hero type, the last one found is
            // used.
            foreach(var temp in HeroTable.instance.heroProductTables)
            {
                if (temp.Value.heroType == record.heroType)
                    productTable = temp.Value;
            }

            if (productTable == null)
                return;

            this.record = record;
            this.heroNameFrontLabel.text = productTable.name;
            this.heroNameRearLabel.text = productTable.name;
            this.heroDescRearLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(record.productInfo);
            this.starPriceLabel.text = record.priceStar.ToString();
            this.guardianThumbnailTexture.mainTexture = productTable.heroResourceTable.heroFaceTexture;
        }

        [SkipRename]
        void OnClickGuildHeroInfoButton()
        {
            GuildHeroWindow guildHeroWindow = WindowManager.instance.GetWindow<GuildHeroWindow>();

            // Nothing happens when the hero window isn't found.
            if(guildHeroWindow == null)
            {
                return;
            }

            guildHeroWindow.OnClickGuildHeroInfoButton(this);
        }

        [SkipRename]
        void OnClickRotateButton()
        {
            StartCoroutine(Rotate());
        }

        /// <summary>
        /// t grows by deltaTime times rotateSpeed each frame, so with rotateSpeed 2 each half takes
        /// about half a second. Lerp clamps t, so overshooting past 1 still ends exactly at width 0
        /// or 1. The X scale is written to this object, while Y and Z are copied from
        /// rotateTransform.
        /// </summary>
        IEnumerator Rotate()
        {
            float t = 0;

            while (t < 1f)
            {
                t += Time.deltaTime * rotateSpeed;
                Vector3 targetScale = new Vector3(Mathf.Lerp(1f, 0f, t), rotateTransform.localScale.y, rotateTransform.localScale.z);
                this.transform.localScale = targetScale;
                yield return null;
            }

            // The faces swap at the midpoint, when the card has zero width.
            _front = !_front;
            FlipSideToSide(_front);
            t = 0;

            while (t < 1f)
            {
                t += Time.deltaTime * rotateSpeed;
                Vector3 targetScale = new Vector3(Mathf.Lerp(0f, 1f, t), rotateTransform.localScale.y, rotateTransform.localScale.z);
                this.transform.localScale = targetScale;
                yield return null;
            }
        }

        /// <summary>
        /// true activates the front face and hides the back one, and false does the reverse.
        /// </summary>
        void FlipSideToSide(bool front)
        {
            bool result = true;
            
            componentFrontGo.SetActive(front == result);
            componentBackGo.SetActive(!front);
        }
    }
}
