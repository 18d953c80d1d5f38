/*
 * Guild reward list row with rank label, rank icon and gem label.
 */
using UnityEngine;

public class GuildRewardListComponent : MonoBehaviour
{
    public UILabel rankLabel;

    public UISprite rankIcon;
    public UILabel gemLabel;
}
