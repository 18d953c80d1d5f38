/*
 * Lays out a row of star sprites for a hero's grade. Each sprite is scaled to spriteSize, spaced
 * spriteSize - 1 apart, given the epic or the normal star sprite, and shown only when its index is
 * below the grade. Both Init overloads share this layout: one reads the grade and epic flag from a
 * product table and can skip centering, and the other takes them directly and always centers by
 * shifting gradeGo.
 */
using UnityEngine;
using Player.Hero;

public class HeroGradeComponent : MonoBehaviour
{
    private HeroProductTable _heroProductTable;
    public UISprite[] heroGradeSprite;
    public GameObject gradeGo;
    public float spriteSize = 20f;

    public void Init(HeroProductTable heroProductTable, bool isCenterAligment = true)
    {
        // A null table returns before anything changes, so the stars keep their previous state.
        if (heroProductTable == null)
        {
            return;
        }

        _heroProductTable = heroProductTable;
        int grade = _heroProductTable.grade;
        bool isEpicHero = _heroProductTable.heroTypeInfoTable.isEpicHero;

        for (int i = 0; i < heroGradeSprite.Length; ++i)
		{
            Vector3 originPosition = heroGradeSprite[i].transform.localPosition;
            heroGradeSprite[i].transform.localScale     = new Vector3(spriteSize, spriteSize, 0f);
            // Only x is rewritten; for example, spriteSize 20 places stars at 0, 19 and 38.
            heroGradeSprite[i].transform.localPosition  = new Vector3((spriteSize - 1f) * i, originPosition.y, originPosition.z);
            if (isEpicHero == true)
            {
                heroGradeSprite[i].spriteName = "CommonIcon_Epic_HeroLevel_Star1";
            }
            else
            {
                heroGradeSprite[i].spriteName = "CommonIcon_HeroLevel_Star2";
            }

            // Grade 3 with five sprites shows indexes 0 to 2 and hides the rest.
            if (i < grade)
			{
				heroGradeSprite[i].gameObject.SetActive(true);
			}
			else
			{
				heroGradeSprite[i].gameObject.SetActive(false);
			}
		}

        if (isCenterAligment == true)
        {
            // Shifts the parent left by half a sprite for each star after the first; for example,
            // spriteSize 20 and grade 3 give x = -20.
            gradeGo.transform.localPosition = new Vector3(-(spriteSize / 2f) * (grade - 1), 0f, 0f);
        }
    }

    /// <summary>
    /// Same layout without a table, so there is no null check and centering always happens.
    /// </summary>
    public void Init(int grade, bool isEpicHero)
    {
        for (int i = 0; i < heroGradeSprite.Length; ++i)
        {
            Vector3 originPosition = heroGradeSprite[i].transform.localPosition;
            heroGradeSprite[i].transform.localScale     = new Vector3(spriteSize, spriteSize, 0f);
            heroGradeSprite[i].transform.localPosition  = new Vector3((spriteSize - 1f) * i, originPosition.y, originPosition.z);

            if (isEpicHero == true)
            {
                heroGradeSprite[i].spriteName = "CommonIcon_Epic_HeroLevel_Star1";
            }
            else
            {
                heroGradeSprite[i].spriteName = "CommonIcon_HeroLevel_Star2";
            }

            if (i < grade)
            {
                heroGradeSprite[i].gameObject.SetActive(true);
            }
            else
            {
                heroGradeSprite[i].gameObject.SetActive(false);
            }
        }

        gradeGo.transform.localPosition = new Vector3(-(spriteSize / 2f) * (grade - 1), 0f, 0f);
    }
}
