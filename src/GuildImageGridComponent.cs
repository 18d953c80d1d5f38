/*
 * Grid cell showing one guild logo; clicking it reports the logo id to the select callback and
 * then calls the close callback, both supplied by Init.
 */
using Player.Social;
using UnityEngine;

public class GuildImageGridComponent : MonoBehaviour
{
    public UITexture guildIcon;

    private SelectGuildImageWindow.ImageButtonClickedDelegate _SelectImageCallback;
    private SelectGuildImageWindow.CloseButtonDeletgate _CloseButtonCallback;

    private GuildLogoTable _guildLogoTable;

    public void Init(GuildLogoTable table,
        SelectGuildImageWindow.ImageButtonClickedDelegate imageSelectCallback,
        SelectGuildImageWindow.CloseButtonDeletgate closeButtonCallback)
    {
        _CloseButtonCallback = closeButtonCallback;
        _SelectImageCallback = imageSelectCallback;
        _guildLogoTable = table;
        guildIcon.mainTexture = _guildLogoTable.logoTexture;
    }

    private void OnClickGuildImage()
    {
        // The selection is reported before the close callback runs.
        _SelectImageCallback(_guildLogoTable.id);
        _CloseButtonCallback();
    }
}
