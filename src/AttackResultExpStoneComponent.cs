/*
 * Shows one experience-stone reward on the attack result screen: an image loaded by grade and a
 * label with the grade's localized name and the count.
 */
using UnityEngine;
using LocalizationSystem;

public class AttackResultExpStoneComponent : MonoBehaviour
{
    public UITexture expStoneTexture;
    public UILabel expStoneLabel;

    public void Init(int expStoneGrade, int expStoneCount)
    {
        // The grade is appended to the resource path, e.g. grade 3 loads
        // "GUIImages/HeroExpStone/heroexpstone_lv3".
        string path = "GUIImages/HeroExpStone/heroexpstone_lv" + expStoneGrade;
        expStoneTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(path);

        string expStoneName = string.Empty;
        // Only grades 1 to 6 have a localized name; other grades leave the name empty in the
        // label.
        switch(expStoneGrade)
        {
            case 1:
                expStoneName = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade1);
                break;

            case 2:
                expStoneName = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade2);
                break;

            case 3:
                expStoneName = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade3);
                break;

            case 4:
                expStoneName = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade4);
                break;

            case 5:
                expStoneName = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade5);
                break;

            case 6:
                expStoneName = LocalizationTable.instance.GetString(LocalizationType.ExpStone_Grade6);
                break;
        }

        expStoneLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.OfferHero_Equip), expStoneName, expStoneCount);

    } // end Init

} // end AttackResultExpStoneComponent
