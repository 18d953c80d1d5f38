/*
 * Fills the UILabel on the same object from the localization table each time the object is
 * enabled, using the trimmed id as the lookup key.
 */
using UnityEngine;
using System.Text;

namespace LocalizationSystem
{
    public class LocalizationLabel : MonoBehaviour
    {
        public string localizationId;

        void OnEnable()
        {
            if (string.IsNullOrEmpty(localizationId) == false)
            {
                string st = LocalizationTable.instance.GetString(localizationId.Trim());

                if (string.IsNullOrEmpty(st) == true)
                {
                    StringBuilder path = new StringBuilder();

                    for (Transform trans = transform; trans != null; trans = trans.parent)
                    {
                        path.Insert(0, "/" + trans.name);
                    }
                }

                // An unknown id yields an empty string here, which clears the label; an empty id
                // skips the lookup and the label keeps its text.
                gameObject.GetComponent<UILabel>().text = st;
            }
        }
    }
}
