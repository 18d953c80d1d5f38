/*
 * On each enable, replaces the attached UILabel's text with the localized string for the trimmed
 * localizationId. An empty ID leaves the label unchanged. An ID with no translation sets the label
 * to the lookup's null or empty result.
 */
using UnityEngine;
using System.Text;
using LocalizationSystem;

public class LocalizationLabel : MonoBehaviour
{
	public string localizationId;
		
	void OnEnable()
	{
		if (string.IsNullOrEmpty(localizationId) == true)
		{
            return;
        }

        string localizationContent = LocalizationTable.instance.GetString(localizationId.Trim());
        if (string.IsNullOrEmpty(localizationContent) == true)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (Transform trans = this.transform; trans != null; trans = trans.parent)
            {
                stringBuilder.Insert(0, "/" + trans.name);
            }                        
        }

        this.GetComponent<UILabel>().text = localizationContent;
    }
}
