/*
 * Shows one language entry and reports clicks on it. Init with a table sets the flag texture and
 * the localized name, highlighting the current language. Init with a delegate makes that delegate
 * the only click handler. A click parses the entry's languageCode into the enum and passes it on.
 */
using System;
using LocalizationSystem;
using UnityEngine;
using Player.Language;

/// <summary>
/// 언어 리스트 컴포넌트.
/// </summary>
public class LanguageListComponent : MonoBehaviour {

	public delegate void OnClickDelegate(LocalizationTable.LanguageCodeType countryCodeType);
	public event OnClickDelegate OnClickHandler;

	public UITexture language2DTexture;
	public UILabel languageName;
	
	GlobalLanguageInfoTable _infoTable;

	public void Init(GlobalLanguageInfoTable languageInfo) {
		string curLanguage = LocalizationTable.instance.languageCode.ToString();

		if (languageInfo != null) {
			_infoTable = languageInfo;
			
			language2DTexture.mainTexture = _infoTable.languageTexture;

			if (_infoTable.languageName != null) {
				languageName.gameObject.SetActive(true);
				
				string textEffect = null;

				// The current language gets NGUI colour markup, so a name "English" becomes
				// "[FFD126]English[-]".
				if (curLanguage == _infoTable.languageCode) {
					textEffect = "[FFD126]" + LocalizationTable.instance.GetString(_infoTable.languageName) + "[-]";
				}
				else {
					textEffect = LocalizationTable.instance.GetString(_infoTable.languageName);
				}

				languageName.text = textEffect;
			}
		}
	}


	public void Init(OnClickDelegate clickDelegate) {
		if (OnClickHandler != null) {
			// Every subscribed delegate is removed first, so repeated calls leave exactly one
			// handler.
			foreach (OnClickDelegate _delegate in OnClickHandler.GetInvocationList()) {
				OnClickHandler -= _delegate;
			}
			OnClickHandler += clickDelegate;
		}
		else {
			OnClickHandler += clickDelegate;
		}
	}

	private void OnClickLanguageButton() {
		if (OnClickHandler != null) {
			// Enum.Parse throws unless languageCode matches a LanguageCodeType name.
			LocalizationTable.LanguageCodeType codeType = (LocalizationTable.LanguageCodeType)Enum.Parse(typeof(LocalizationTable.LanguageCodeType), _infoTable.languageCode);
			OnClickHandler(codeType);
		}
	}
}
