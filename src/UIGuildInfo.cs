/*
 * Keeps a guild name and logo 3 units below a background object's hp position on screen. Init
 * chooses the local player's or the enemy's guild data by the object's isMine flag, and looks the
 * logo up by guild symbol.
 */
using UnityEngine;
using Player;
using Player.Social;

public class UIGuildInfo : MonoBehaviour {
    
	public UILabel labelGuildName;
    public UITexture textureGuildMark;

    private Vector3 offset = new Vector3(0f, -3f, 0f);

    public Player.Bg.BgObject _bgObject;

    void LateUpdate()
    {
        // Both checks are needed because hpPos is read through compBgObject.
        if( _bgObject != null && _bgObject.compBgObject != null )
        {
            NguiController.instance.TransformWorldToNGUI( transform, _bgObject.compBgObject.hpPos + offset );
        }
    }

    public void Init(Player.Bg.BgObject bgObject)
    {
        _bgObject = bgObject;

        GuildLogoTable guildLogoTable = null;

        if (bgObject.isMine == true)
        {
            labelGuildName.text = Main.instance.myPlayerDataManager.playerData.basicData.guildName;
            // TryGetValue leaves guildLogoTable null when the symbol is not in the table.
            SocialTable.instance.guildLogoTables.TryGetValue(Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol, out guildLogoTable);
        }
        else
        {
            labelGuildName.text = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.basicData.guildName;
            SocialTable.instance.guildLogoTables.TryGetValue(Main.instance.myPlayerDataManager.playerData.enemyPlayerData.basicData.guildSymbol, out guildLogoTable);
        }

        // With no logo found, the texture keeps whatever it showed before.
        if (guildLogoTable != null)
        {
            textureGuildMark.mainTexture = (Texture)guildLogoTable.logoTexture;
        }
        else
        {
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }
}
