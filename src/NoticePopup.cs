/*
 * Shows one server notice with a title, an optional event period and an image, and lets the player
 * opt out of seeing it. The opt-out checkbox state is kept in PlayerPrefs under the notice id. On
 * close, SetNextDayTimeStamp writes a second key, the id plus "_TS", which holds either a time one
 * day ahead or an empty string. Images come from the inbox image cache when present; otherwise a
 * coroutine downloads them and caches them under their URL.
 */
using UnityEngine;
using System.Collections;
using RenriVo.GUI.BaseSystem;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;

namespace RenriVo.GUI.Popup;

public class NoticePopup : BasePopup
{
	/// <summary>
	/// Milliseconds in a day, 86,400,000, matching the millisecond server timestamps.
	/// </summary>
	const long ONE_DAY_TIMESTAMP = 1000 * 60 * 60 * 24;

	public UILabel titleLabel;
	public UILabel timeLabel;
	public UITexture noticeTexture;
	public UICheckbox doNotWantCheckBox;

	private EventManager.NoticeEvent _notice;

	public override void Init(object arg)
	{
		base.Init(arg);
		if(arg is EventManager.NoticeEvent == false)
		{
			return;
		}

		_notice = arg as EventManager.NoticeEvent;

		SetCheckBoxButton();

		if( _notice.title != null )
		{
			titleLabel.text = _notice.type.ToString();
		}

		// The period is shown only when both times are set and the event has not yet ended.
		if(_notice.eventStartTime > 0 && _notice.eventEndTime > 0 && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _notice.eventEndTime)
		{
			SetTimeText();
			timeLabel.gameObject.SetActive(true);
		}
		else
		{
			timeLabel.gameObject.SetActive(false);
		}

		if( _notice.imageUrl != null && _notice.imageUrl.Length > 0 )
		{
			if (Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable.ContainsKey(_notice.imageUrl) == true && Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable[_notice.imageUrl] != null)
			{
				noticeTexture.mainTexture = Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable[_notice.imageUrl];
			}
			else
			{
				StartLoadURL(_notice.imageUrl);
			}
		}
	}

	public override void Close()
	{
		base.Close();
	}

	public override void BackButton()
	{
		OnClickCloseButton();
	}

	private void SetTimeText()
	{
		System.DateTime theTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
		// Times are milliseconds since the Unix epoch; a fixed offset is subtracted before
		// formatting, and tt in the format adds the AM or PM designator.
		long eventStartTimeStamp = _notice.eventStartTime-28800000;
		theTime = theTime.AddMilliseconds(eventStartTimeStamp).ToUniversalTime();
		string eventStartTimeText = string.Format("{0:dd, MMM ttHH:mm}", theTime);

		theTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
		long eventEndTimeStamp = _notice.eventEndTime-28800000;
		theTime = theTime.AddMilliseconds(eventEndTimeStamp).ToUniversalTime();
		string eventEndTimeText = string.Format("{0:dd, MMM ttHH:mm}", theTime);

		timeLabel.text = eventStartTimeText + "  ~  " + eventEndTimeText + "(PST)";
	}

	private void OnClickCloseButton()
	{
		SetNextDayTimeStamp();
		PopupManager.instance.Dequeue();
	}

	private void OnClickNoticeImage()
	{
		if(_notice.link == null || _notice.link.Length == 0)
		{
			return;
		}

		switch(JWWW.instance.myIni.marketType)
		{
		case JWWW.MyIni.MarketType.EDITOR :
			break;
		case JWWW.MyIni.MarketType.APPSTORE_GLOBAL :
		case JWWW.MyIni.MarketType.GOOGLE_GLOBAL :
			// Only the two global store builds open the link in a web view, passing this object's
			// name and a method name; the editor and Facebook canvas builds ignore the tap.
			UnityPluginManager.instance.ShowWebview(_notice.link, _notice.type.ToString() , this.name , "CloseWebView");
			break;
		case JWWW.MyIni.MarketType.FACEBOOK_CANVAS :
			break;
		}
	}

	private void OnClickCheckBoxButton(bool isCheck)
	{
		PlayerPrefs.SetInt(_notice.id , (isCheck == true)? 1 : 0);
		PlayerPrefs.Save();
	}

	private void StartLoadURL(string url)
	{
		// Unity cannot start a coroutine on an inactive object, so the download is skipped and the
		// texture stays unset.
		if (gameObject.activeSelf == false)
		{
			return;
		}
		StartCoroutine(LoadUrlAsync(url));
	}

	private IEnumerator LoadUrlAsync(string url)
	{
		WWW www = new WWW(url);
		yield return www;
		// Caches the texture under its URL so that later opens of the same notice reuse it instead
		// of fetching it again.
		Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable[url] = www.texture;
		noticeTexture.mainTexture = Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable[_notice.imageUrl];
	}

	private void SetCheckBoxButton()
	{
		int mark = 0;
		mark = PlayerPrefs.GetInt(_notice.id);
		if(mark > 0)
		{
			doNotWantCheckBox.isChecked = true;
		}
		else
		{
			doNotWantCheckBox.isChecked = false;
		}
	}

	private void SetNextDayTimeStamp()
	{
		int mark = 0;
		mark = PlayerPrefs.GetInt(_notice.id);
		// With the box checked, the _TS key gets the server time plus one day, e.g. 1,000 becomes
		// 86,401,000; with it unchecked the key is set to an empty string.
		string timeStampMark = _notice.id + "_TS";
		if(mark > 0)
		{
			long timeStamp = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			long nextDayTime = timeStamp + ONE_DAY_TIMESTAMP;
			PlayerPrefs.SetString(timeStampMark, nextDayTime.ToString());
			PlayerPrefs.Save();
		}
		else
		{
			PlayerPrefs.SetString(timeStampMark, string.Empty);
			PlayerPrefs.Save();
		}
	}
}
