using UnityEngine;

namespace RenriVo.GUI
{
    /// <summary>
    /// Shows a whole number with one sprite per digit. digitSprites run from the ones digit
    /// leftwards; each shown digit uses the sprite named spriteNamePrefix + digit, and the places
    /// above the number's highest digit are hidden (0 still shows one digit).
    /// </summary>
    public class UINumber : MonoBehaviour
    {
        public UISprite[] digitSprites;
        public string spriteNamePrefix = "Number_";

        private int _number;

        public int number
        {
            get { return _number; }
            set
            {
                _number = value;

                int rest = Mathf.Abs(value);
                for (int i = 0; i < digitSprites.Length; i++)
                {
                    bool isShown = i == 0 || rest > 0;
                    digitSprites[i].gameObject.SetActive(isShown);

                    if (isShown)
                    {
                        digitSprites[i].spriteName = spriteNamePrefix + (rest % 10);
                    }

                    rest /= 10;
                }
            }
        }
    }
}
