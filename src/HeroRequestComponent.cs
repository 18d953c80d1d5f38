/*
 * Fills one hero request chat row from a MsgInfo, then lays it out. The info button follows the
 * nickname, the background grows by the message height, and the post time label sits near the
 * background's bottom. The close handler dequeues the current popup.
 */
using UnityEngine;

public class HeroRequestComponent : MonoBehaviour 
{
    public GameObject infoButton;
    public GameObject heroRequestInfoGo;

    public GameObject supportButton;

    public UILabel availableGradeLabel;
    public UILabel afterSupportLabel;

    // 공용부
    public UISprite backgroundImage;
    public UILabel nicknameLabel;
    public UILabel messageLabel;
    public UILabel posttimeLabel;
    public UILabel levelLabel;

    public UILabel guildStatusLabel;

    private Player.Basic.BasicData.MsgInfo _chatInfo;

	public void Init(Player.Basic.BasicData.MsgInfo info)
	{
        _chatInfo = info;

        nicknameLabel.text = _chatInfo.userInfo.nickName;
        levelLabel.text = _chatInfo.userInfo.level.ToString();

        guildStatusLabel.text = _chatInfo.userInfo.guildStatus;
        messageLabel.text = _chatInfo.msg;
        posttimeLabel.text = _chatInfo.createdTime.ToString();

        // Info button x is the name's x plus the button width plus the name's rendered width.
        var infoWidth = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
        var posX = nicknameLabel.transform.localPosition.x + infoWidth + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x;
        infoButton.transform.localPosition = new Vector3(posX, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);

        var messageHeight = messageLabel.transform.localScale.y * messageLabel.relativeSize.y;
        // Background y scale grows by the message's rendered height.
        backgroundImage.transform.localScale = new Vector3(backgroundImage.transform.localScale.x,
            backgroundImage.transform.localScale.y + messageHeight, backgroundImage.transform.localScale.z);

        var backgroundHeight = posttimeLabel.transform.localScale.y;

        // The post time y is the bottom of the background, plus the label's y scale, plus a
        // 20-unit margin.
        var posY = backgroundImage.transform.localPosition.y -
                   backgroundImage.transform.localScale.y * backgroundImage.relativeSize.y + backgroundHeight + 20;
        posttimeLabel.transform.localPosition = new Vector3(posttimeLabel.transform.localPosition.x, posY,
            posttimeLabel.transform.localPosition.z);
    }

    private void OnClickInfoButton()
	{
        
	}

    private void OnClickSupportButton()
    {

    }

    #region Popup

    /// <summary>
    /// Ignores its argument and dequeues the current popup.
    /// </summary>
    private void CloseCurrentPopup(object needRefreshWindow)
    {
        PopupManager.instance.Dequeue();
    }
    #endregion 
}
