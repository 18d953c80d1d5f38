/*
 * Shows one country in the nationality list as its name and code, with a check mark when the code
 * matches the player's stored country code. When clicked, it hands itself to the open global
 * language window.
 */
using UnityEngine;
using Player.Language;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI.Components {
    public class NationalityListComponent : MonoBehaviour {
        public UILabel       nationalityLabel;
        public UISprite      checkSprite;

        private CountryCodeTableRecord _record = null;
        public CountryCodeTableRecord record {
            get {
                return _record;
            }
        }

        public void Init(CountryCodeTableRecord record) {
            // A null record returns early, leaving the row's stored record and labels unchanged.
            if (record == null) {
                return;
            }

            _record = record;

            string userCountryCode = Controller.Main.instance.myPlayerDataManager.playerData.basicData.countryCode;
            string recordCountryCode = record.code;

            // This is plain string equality, so the codes must also match in case.
            checkSprite.gameObject.SetActive(userCountryCode == recordCountryCode);
            nationalityLabel.text = _record.name + " [" + _record.code + "]";
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickNationalityChangeButton() {
            GlobalLanguageWindow _window = WindowManager.instance.GetWindow<GlobalLanguageWindow>();
            if (_window != null) {
                // Passes this row itself, whose record property exposes the chosen country.
                _window.OnClickNationalityButton(this);
            }
        }
    }
}
