/*
 * Base for the tappable slots on the guild war map, holding the selected state, the placed flag
 * and whether the war is in its battle period. Subclasses call base.Init first so that
 * _isBattlePeriod is set before they decide what to show. Each subclass also supplies an ID string
 * through GetButtonID.
 */
using UnityEngine;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller;
using RenriVo.GUI.Components;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;

using RenriVo.GUI.Hud;
using Player.Hero;
using Player;
using RenriVo.AssistantSystem;
using RenriVo.Base;


namespace RenriVo.GUI.Components
{
    public abstract class GuildWarBaseButton : MonoBehaviour
    {
        public GameObject selectedRingGo;
        /// <summary>
        /// Protected fields so that subclasses can reset them in their own Init.
        /// </summary>
        protected bool _isChecked;

        protected bool _isPlaced;

        public GameObject attackEffectGo;
        public GameObject reconEffectGo;
        protected bool _isBattlePeriod;

        public bool isChecked
        {
            get { return _isChecked; }
        }

        public bool isPlaced
        {
            get { return _isPlaced; }
        }

        /// <summary>
        /// slotInfo is not read here; only the war state is checked. The battle period holds when
        /// the war status is WAR1, WAR2 or END and the guild status is STANDARD, WINNER or LOSER;
        /// for example WAR1 with WINNER counts, while WAR1 with any other guild status does not.
        /// </summary>
        public virtual void Init(object slotInfo)
        {
            Player.Guild.GuildWarStatus guildWarStatus = RenriVo.Controller.Main.instance.guildDataManager.guildWarStatus;
            Player.Guild.GuildWarGuildStatus model = RenriVo.Controller.Main.instance.guildDataManager.guildWarGuildStatus;


            _isChecked = false;
            _isBattlePeriod = (guildWarStatus == Player.Guild.GuildWarStatus.WAR1 || guildWarStatus == Player.Guild.GuildWarStatus.WAR2 || guildWarStatus == Player.Guild.GuildWarStatus.END) && (model == Player.Guild.GuildWarGuildStatus.STANDARD || model == Player.Guild.GuildWarGuildStatus.WINNER || model == Player.Guild.GuildWarGuildStatus.LOSER);
        }

        /// <summary>
        /// The selection ring always mirrors the stored checked state.
        /// </summary>
        public virtual void ChangeButtonState(bool isChecked)
        {
            this._isChecked = isChecked;
            selectedRingGo.SetActive(isChecked);
        }

        public abstract string GetButtonID();
    }
}
