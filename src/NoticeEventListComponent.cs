/*
 * Renders one notice or event row by its type. A notice shows a start-to-end date range while its
 * end time lies in the future, an event shows a countdown, and an info row shows only a centered
 * title. Update refreshes the event countdown every frame, and a click opens NoticePopup with the
 * item when the item has an image URL.
 */
using System;
using UnityEngine;
using LocalizationSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;

namespace RenriVo.GUI.Components.ListComponent;

public class NoticeEventListComponent : MonoBehaviour
{
	public UISprite noticeTypeSprite;
	public UILabel titleLabel;
	public UILabel centerTitleLabel;
	public UILabel durationLabel;
	
	/// <summary>
	/// Set by Init and read by Update and OnClickNotice, so Init must run first.
	/// </summary>
	EventManager.NoticeEvent _item;
	
	public void Init(EventManager.NoticeEvent item)
	{
		_item = item;
		
		titleLabel.text = item.title;
		centerTitleLabel.text = item.title;
        if(_item.type == EventManager.NoticeEvent.NOTICE_TYPE.NOTICE)
        {
            // An end time of zero or less, or one already reached, falls to the centered-title
            // layout with no date range.
            if (_item.eventEndTime > 0 && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _item.eventEndTime)
            {
				System.DateTime epochTimeStart = new System.DateTime(1970,1,1,0,0,0,0,System.DateTimeKind.Utc);
				// Eight hours in milliseconds are subtracted before formatting; for example,
				// eventStartTime 28800000 becomes 0, which formats as "01, Jan AM00:00" under an
				// English culture, since tt prints the AM/PM marker before the 24-hour HH.
				long lngTime = _item.eventStartTime - 8*3600*1000;
				epochTimeStart = epochTimeStart.AddMilliseconds(lngTime).ToUniversalTime();
				string startTime = string.Format("{0:dd, MMM ttHH:mm}",epochTimeStart);
				
				System.DateTime epochTimeEnd = new System.DateTime(1970,1,1,0,0,0,0,System.DateTimeKind.Utc);
				lngTime = _item.eventEndTime - 8*3600*1000;
				epochTimeEnd = epochTimeEnd.AddMilliseconds(lngTime).ToUniversalTime();
				string endTime = string.Format("{0:dd, MMM ttHH:mm}",epochTimeEnd);
				
				durationLabel.text = startTime + "  ~  " + endTime+"(PST)";
                noticeTypeSprite.spriteName = "Common_event_notice";
                titleLabel.gameObject.SetActive(true);
				durationLabel.gameObject.SetActive(true);
				centerTitleLabel.gameObject.SetActive(false);
            }
            else
            {
                titleLabel.gameObject.SetActive(false);
				durationLabel.gameObject.SetActive(false);
				centerTitleLabel.gameObject.SetActive(true);
            }
        }
        else if(_item.type == EventManager.NoticeEvent.NOTICE_TYPE.EVENT)
        {
            noticeTypeSprite.spriteName = "Common_event_event";
            // 남은 시간 표시
            long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_item.eventEndTime);
            // A positive remaining time shows a countdown; otherwise the fixed text End is shown,
            // and Update, which writes only positive remaining times, does not replace it.
            if(remainTime > 0)
            {
                durationLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DailyRankWindow_Time),
                                                       JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainTime));
            }
            else
            {
                durationLabel.text = "End";
            }
            titleLabel.gameObject.SetActive(true);
			durationLabel.gameObject.SetActive(true);
			centerTitleLabel.gameObject.SetActive(false);
        }
        else if(_item.type == EventManager.NoticeEvent.NOTICE_TYPE.INFO)
        {
            noticeTypeSprite.spriteName = "Common_event_info";
            titleLabel.gameObject.SetActive(false);
			durationLabel.gameObject.SetActive(false);
			centerTitleLabel.gameObject.SetActive(true);
        }
	}

    void Update()
    {
        // Only events with both times set are refreshed; once the remaining time reaches zero the
        // label keeps its last value.
        if(_item.type == EventManager.NoticeEvent.NOTICE_TYPE.EVENT && _item.eventStartTime > 0 && _item.eventEndTime > 0)
        {
            // 남은 시간 표시
            long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_item.eventEndTime);
            if (remainTime > 0)
            {
                durationLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DailyRankWindow_Time),
                                                       JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainTime));
            }
        }
    }
	
	private void OnClickNotice()
	{
		// A notice whose image URL is null or empty does nothing when clicked.
		if (_item.imageUrl != null && _item.imageUrl.Length > 0)
		{
			PopupManager.instance.Enqueue<NoticePopup>(_item, BasePopup.PopupType.NORMAL);
		}
	}
}
