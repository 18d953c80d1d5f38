/*
 * Displays one entry of a language picker and reports the chosen language to one listener. The
 * overload that takes a GlobalLanguageInfoTable shows the language's texture and localized name,
 * and tints the name when its code matches the current language. The overload that takes a
 * delegate replaces every existing subscriber with that one delegate. A click parses the stored
 * code string into LanguageCodeType and passes it to the handler, so the info overload must run
 * before any click.
 */
using UnityEngine;
using System;
using RenriVo.Controller;
using Player.Basic;
using Player.Language;
using RenriVo.Manager;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;

namespace RenriVo.GUI.Components
{
    public class LanguageListComponent : MonoBehaviour
    {
        #region RedefinedDataType
        public delegate void OnClickDelegate(LocalizationTable.LanguageCodeType countryCodeType);
        #endregion

        #region PublicDeclaration
        // 2D Object
        public UITexture language2DTexture;
        public UILabel languageName;

        public event LanguageListComponent.OnClickDelegate OnClickHandler;
        #endregion

        #region PrivateDeclaration
        private GlobalLanguageInfoTable _infoTable;
        #endregion

        #region PublicMethod
        public void Init(GlobalLanguageInfoTable languageInfo)
        {
            string languageCode = LocalizationSystem.LocalizationTable.instance.languageCode.ToString();
            // A null table leaves the entry unchanged and _infoTable unset.
            if(languageInfo != null) {
                _infoTable = languageInfo;
                this.language2DTexture.mainTexture = _infoTable.languageTexture;
                if(_infoTable.languageName != null) {
                    this.languageName.gameObject.SetActive(true);
                    string languageString = null;
                    // Compares the enum's ToString name with the table's code string, so the match
                    // only succeeds when the table stores the exact member name.
                    if(languageCode == _infoTable.languageCode) {
                        // The hex tag and the closing [-] are NGUI color markup that highlight the
                        // current language.
                        languageString = "[FFD126]" + LocalizationSystem.LocalizationTable.instance.GetString(_infoTable.languageName) + "[-]";
                    } else {
                        languageString = LocalizationSystem.LocalizationTable.instance.GetString(_infoTable.languageName);
                    }
                    this.languageName.text = languageString;
                }
            }
        }

        public void Init(OnClickDelegate clickDelegate)
        {
            if(OnClickHandler != null) {
                // GetInvocationList returns a separate array, so removing subscribers inside this
                // loop does not disturb the iteration.
                foreach(OnClickDelegate target in OnClickHandler.GetInvocationList()) {
                    OnClickHandler -= target;
                }
                OnClickHandler += clickDelegate;
            } else {
                OnClickHandler += clickDelegate;
            }
        }
        #endregion

        #region PrivateMethod
        [Beebyte.Obfuscator.SkipRename]
        void OnClickLanguageButton()
        {
            if(OnClickHandler != null) {
                // Enum.Parse is case-sensitive and throws when the code string is not a
                // LanguageCodeType member name.
                LocalizationTable.LanguageCodeType languageCodeType = (LocalizationTable.LanguageCodeType)Enum.Parse(typeof(LocalizationTable.LanguageCodeType), this._infoTable.languageCode);
                OnClickHandler(languageCodeType);
            }
        }
        #endregion
    }    
}
