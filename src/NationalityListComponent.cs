/*
 * Shows one country choice as "name [code]", with a check mark when it is the player's current
 * country. Taps are passed to the GlobalLanguageWindow when that window is open.
 */
using UnityEngine;

using Player.Friend;

public class NationalityListComponent : MonoBehaviour 
{
	public UILabel nationalityLabel;
	public UISprite checkSprite;

	private CountryCodeTableRecord _record;
	public CountryCodeTableRecord record { get {return _record;} }

	public void Init(CountryCodeTableRecord record) 
	{
		if(record == null)
			return;

		_record = record;

		string countryCode = Main.instance.myPlayerDataManager.playerData.basicData.countryCode;	// 현재 선택된 국가코드
		string selectedCode = record.code;	// 버튼에 지정될 국가코드

		nationalityLabel.text = _record.name + " [" + _record.code + "]";

		// 선택된 국가코드는 활성화
		checkSprite.gameObject.SetActive(countryCode == selectedCode ? true : false);
	}

	void OnClickNationalityChangeButton()
	{
		GlobalLanguageWindow toolTipWindow = WindowManager.instance.GetWindow<GlobalLanguageWindow>();
		
		if(toolTipWindow != null)
		{
			toolTipWindow.OnClickNationalityButton(this);
		}
	}
}
