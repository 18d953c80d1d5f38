/*
 * Draws a hero's grade as star sprites under gradeGo. Both Init overloads first grow
 * heroGradeSprite to seven entries by cloning its first sprite. Grades below 7 then show as a
 * left-to-right row of grade small stars. Grade 7 or more shows as one large star at index
 * grade-1, with the others hidden. The table overload reads grade and epic flag from a
 * HeroProductTable and lets the caller choose centering; the int overload takes them directly and
 * always centers. Clones are added to the list, so later calls find seven sprites and create none.
 */
#pragma warning disable 0618

using UnityEngine;
using RenriVo.Manager;
using LocalizationSystem;

namespace RenriVo.GUI.Components
{
    public class HeroGradeComponent : MonoBehaviour
    {
        public System.Collections.Generic.List<UISprite> heroGradeSprite;
        /// <summary>
        /// Serves both as the local scale of each small star and, minus 1, as the spacing between
        /// star positions. With the default 20, stars sit at x = 0, 19, 38 and so on.
        /// </summary>
        public float spriteSize = 20f;
        public GameObject gradeGo;

        private Player.Hero.HeroProductTable _heroProductTable;

        /// <summary>
        /// With isCenterAligment false, the small-star row leaves gradeGo where it was, and the
        /// large star goes to a fixed local position.
        /// </summary>
        public void Init(Player.Hero.HeroProductTable heroProductTable, bool isCenterAligment = true)
        {
            if (heroProductTable == null) return;

            _heroProductTable = heroProductTable;
            int heroGrade = _heroProductTable.grade;

            // heroTypeInfoTable is required because the epic flag is read from it below.
            if (_heroProductTable == null || _heroProductTable.heroTypeInfoTable == null) return;

            // An empty list leaves no template sprite to clone, so nothing is drawn.
            if (heroGradeSprite.Count == 0) return;

            // Tops the list up to seven by cloning sprite 0; for example, three authored sprites
            // get four clones. Each clone is parented under gradeGo at its origin and positioned
            // by the branches below.
            if (heroGradeSprite.Count < 7)
            {
                GameObject t_go = null;
                UISprite t_sprite;
                var maxStarCount = 7 - heroGradeSprite.Count;
                for (var starIndex = 0; starIndex < maxStarCount; ++starIndex)
                {
                    t_go = Instantiate(heroGradeSprite[0].gameObject) as GameObject;
                    t_go.transform.parent = gradeGo.transform;
                    t_go.transform.localPosition = Vector3.zero;

                    t_sprite = t_go.GetComponent<UISprite>();
                    heroGradeSprite.Add(t_sprite);
                }
            }

            bool isEpicHero = _heroProductTable.heroTypeInfoTable.isEpicHero;

            // Every sprite is rescaled and laid out, but only indices below the grade stay active.
            // Grade 3 shows stars 0, 1 and 2, and a grade of 0 or less hides them all.
            if (heroGrade < 7)
            {
                for (var starIndex = 0; starIndex < heroGradeSprite.Count; ++starIndex)
                {
                	// Only x is recomputed from the index; y and z keep the sprite's current
                	// values.
                	Vector3 t_lp = heroGradeSprite[starIndex].transform.localPosition; 
                    heroGradeSprite[starIndex].transform.localScale = new Vector3(spriteSize, spriteSize, 0f);
                    heroGradeSprite[starIndex].transform.localPosition = new Vector3((spriteSize - 1f) * starIndex, t_lp.y, t_lp.z);

                    if (isEpicHero == true)
                    {
                        heroGradeSprite[starIndex].spriteName = "CommonIcon_Epic_HeroLevel_Star1";
                    }
                    else
                    {
                        heroGradeSprite[starIndex].spriteName = "CommonIcon_HeroLevel_Star2";
                    }

                    if (starIndex < heroGrade)
                    {
                        heroGradeSprite[starIndex].gameObject.SetActive(true);
                    }
                    else
                    {
                        heroGradeSprite[starIndex].gameObject.SetActive(false);
                    }
                }

                if (isCenterAligment == true)
                    gradeGo.transform.localPosition = new Vector3(-(spriteSize / 2) * (heroGrade - 1), 0f, 0f);
            }
            else if (heroGradeSprite.Count > heroGrade - 1)
            {
            	Vector3 t_lp = heroGradeSprite[heroGrade - 1].transform.localPosition;
                
                if (isCenterAligment == true)
                {
                    heroGradeSprite[heroGrade - 1].transform.localPosition = new Vector3(0f, t_lp.y, t_lp.z);
                }
                else
                {
                    heroGradeSprite[heroGrade - 1].transform.localPosition = new Vector3(55f, -8f, 0f);
                }

                if (isEpicHero == true)
                {
                    heroGradeSprite[heroGrade - 1].spriteName = "CommonIcon_HeroLevel_Star7_Epic";
                    // MakePixelPerfect resizes the sprite to its own pixel dimensions, replacing
                    // the spriteSize scale an earlier small-star call may have set.
                    heroGradeSprite[heroGrade - 1].MakePixelPerfect();
                }
                else
                {
                    heroGradeSprite[heroGrade - 1].spriteName = "CommonIcon_HeroLevel_Star7";
                    heroGradeSprite[heroGrade - 1].MakePixelPerfect();
                }

                for (var starIndex = 0; starIndex < heroGradeSprite.Count; ++starIndex)
                {
                    if (starIndex == heroGrade - 1)
                    {
                        heroGradeSprite[starIndex].gameObject.SetActive(true);
                    }
                    else
                    {
                        heroGradeSprite[starIndex].gameObject.SetActive(false);
                    }
                }

                // Resets gradeGo so the leftward shift from an earlier small-star call doesn't
                // carry over to the single star.
                gradeGo.transform.localPosition = Vector3.zero;
            }
        }
        
        /// <summary>
        /// Same layout as the table overload, but the row is always centered. For grade 7 or more,
        /// the star's x is set to 0 and gradeGo moves to z = -5 rather than to the origin.
        /// </summary>
        public void Init(int grade, bool isEpicHero)
		{
            int heroGrade = grade;

            if (heroGradeSprite.Count == 0) return;

            if (heroGradeSprite.Count < 7)
            {
                GameObject t_go = null;
                UISprite t_sprite;
                var maxStarCount = 7 - heroGradeSprite.Count;
                for (var starIndex = 0; starIndex < maxStarCount; ++starIndex)
                {
                    t_go = Instantiate(heroGradeSprite[0].gameObject) as GameObject;
                    t_go.transform.parent = gradeGo.transform;
                    t_go.transform.localPosition = Vector3.zero;

                    t_sprite = t_go.GetComponent<UISprite>();
                    heroGradeSprite.Add(t_sprite);
                }
            }
            
            if (heroGrade < 7)
            {
                for (var starIndex = 0; starIndex < heroGradeSprite.Count; ++starIndex)
                {
                	Vector3 t_lp = heroGradeSprite[starIndex].transform.localPosition; 
                	
                    heroGradeSprite[starIndex].transform.localScale = new Vector3(spriteSize, spriteSize, 0f);
                    heroGradeSprite[starIndex].transform.localPosition = new Vector3((spriteSize - 1f) * starIndex, t_lp.y,
                                                                          t_lp.z);

                    if (isEpicHero == true)
                    {
                        heroGradeSprite[starIndex].spriteName = "CommonIcon_Epic_HeroLevel_Star1";
                    }
                    else
                    {
                        heroGradeSprite[starIndex].spriteName = "CommonIcon_HeroLevel_Star2";
                    }

                    if (starIndex < heroGrade)
                    {
                        heroGradeSprite[starIndex].gameObject.SetActive(true);
                    }
                    else
                    {
                        heroGradeSprite[starIndex].gameObject.SetActive(false);
                    }
                }

                gradeGo.transform.localPosition = new Vector3(-(spriteSize / 2) * (heroGrade - 1), 0f, 0f);
            }
            else if (heroGradeSprite.Count > heroGrade - 1)
            {
                Vector3 t_lp = heroGradeSprite[heroGrade - 1].transform.localPosition;
                
                heroGradeSprite[heroGrade - 1].transform.localPosition = new Vector3(0f, t_lp.y, t_lp.z);
               
                if (isEpicHero == true)
                {
                    heroGradeSprite[heroGrade - 1].spriteName = "CommonIcon_HeroLevel_Star7_Epic";
                    heroGradeSprite[heroGrade - 1].MakePixelPerfect();
                }
                else
                {
                    heroGradeSprite[heroGrade - 1].spriteName = "CommonIcon_HeroLevel_Star7";
                    heroGradeSprite[heroGrade - 1].MakePixelPerfect();
                }

                for (var starIndex = 0; starIndex < heroGradeSprite.Count; ++starIndex)
                {
                    if (starIndex == heroGrade - 1)
                    {
                        heroGradeSprite[starIndex].gameObject.SetActive(true);
                    }
                    else
                    {
                        heroGradeSprite[starIndex].gameObject.SetActive(false);
                    }
                }

                gradeGo.transform.localPosition = new Vector3(0f, 0f, -5f);
            }
		}
    }
}
