/*
 * Shows the opponent's identity and the resources still left to plunder in the guild-war HUD.
 * InitUI fills either a fort panel or a protector panel. It picks the fort panel when the guild
 * attack controller reports a town type other than NONE. It also seeds the resource labels with
 * the full plunderable amounts. Each frame, Update derives the plundered totals from the enemy's
 * real destroyed rate and writes them back onto the enemy's guild data. It then redraws a resource
 * label only when that resource's remaining amount has changed.
 */
using UnityEngine;
using LocalizationSystem;
using RenriVo.Controller;

namespace RenriVo.GUI.Hud
{
	public class GuildWarHudEnemyInfoUI : PlayerInfoUI
	{

		public UILabel enemyNameLabel;
		public UILabel enemyLevelLabel;

		public UILabel guildNameLabel;
		public UITexture guildImage;

		public GameObject protectorInfoGo;
		public GameObject FortInfoGo;

		/// <summary>
		/// Each frame, nothing is drawn until the local player data and its enemy player data both
		/// exist. Frames where the enemy has no guild data are also skipped.
		/// </summary>
		protected override void Update()
		{
			if (Main.instance.myPlayerDataManager.playerData == null ||
				Main.instance.myPlayerDataManager.playerData.enemyPlayerData == null)
			{
				return;
			}

			var playerData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;
			var guildData = playerData.guildData;
			if (guildData == null)
			{
				return;
			}

			// The plundered totals come from realDestroyedRate, truncated by the int cast: a rate
			// of 0.25 with 1000 plunderable gold gives 250. They are stored on the guild data,
			// where GuildWarHudMyInfoUI.Update adds them to the player's own totals.
			guildData.guildWarTotalPlunderedGold = (int)(playerData.bgData.realDestroyedRate * guildData.guildWarTotalPlunderableGold);
			guildData.guildWarTotalPlunderedNectar = (int)(playerData.bgData.realDestroyedRate * guildData.guildWarTotalPlunderableNectar);
			guildData.guildWarTotalPlunderedAether = (int)(playerData.bgData.realDestroyedRate * guildData.guildWarTotalPlunderableAether);

			// The remainder is plunderable minus plundered, floored at 0, so a rate above 1 never
			// shows a negative amount. For example, 1000 minus 250 shows 750. The label is redrawn
			// only when this value differs from the one last drawn.
			int gold = Mathf.Max(guildData.guildWarTotalPlunderableGold - guildData.guildWarTotalPlunderedGold, 0);
			if (_prevGold != gold)
			{
				_prevGold = gold;
				UpdateGoldUI(_prevGold);
			}
			int nectar = Mathf.Max(guildData.guildWarTotalPlunderableNectar - guildData.guildWarTotalPlunderedNectar, 0);
			if (_prevNectar != nectar)
			{
				_prevNectar = nectar;
				UpdateNectarUI(_prevNectar);
			}
			int aether = Mathf.Max(guildData.guildWarTotalPlunderableAether - guildData.guildWarTotalPlunderedAether, 0);
			if (_prevAether != aether)
			{
				_prevAether = aether;
				UpdateAetherUI(_prevAether);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
		}

		/// <summary>
		/// Returns early while there is no enemy player, leaving every label unchanged. The
		/// resource values here are read through guildDataManager.enemyGuildData, not through the
		/// enemy player's guildData that Update uses.
		/// </summary>
		protected override void InitUI()
		{
			if (Main.instance.myPlayerDataManager.playerData == null ||
				Main.instance.myPlayerDataManager.playerData.enemyPlayerData == null)
			{
				return;
			}

			var guildData = Main.instance.guildDataManager.enemyGuildData;
			var guildTownType = Main.instance.guildAttackController.guildTownType;
			if (guildTownType != Player.Guild.GuildTownType.NONE)
			{
				// Town types other than the four handled below leave the fort name empty in the
				// formatted title.
				string fortName = string.Empty;
				if (guildTownType == Player.Guild.GuildTownType.TOWN)
				{
					fortName = LocalizationTable.instance.GetString(LocalizationType.GuildFortMove_GuildTown);
				}
				else if (guildTownType == Player.Guild.GuildTownType.FORT_A)
				{
					fortName = LocalizationTable.instance.GetString(LocalizationType.GuildFortMove_FortA);
				}
				else if (guildTownType == Player.Guild.GuildTownType.FORT_B)
				{
					fortName = LocalizationTable.instance.GetString(LocalizationType.GuildFortMove_FortB);
				}
				else if (guildTownType == Player.Guild.GuildTownType.FORT_C)
				{
					fortName = LocalizationTable.instance.GetString(LocalizationType.GuildFortMove_FortC);
				}

				var userData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;
				string guildName = userData.basicData.guildName;
				guildImage.mainTexture = userData.basicData.guildSymbolTexture;
				// isMyGuild chooses between the own-guild and the enemy-guild title template. Both
				// templates receive the guild name first and the fort name second.
				if (userData.basicData.isMyGuild)
				{
					guildNameLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildWarHudEnemyInfoUI_MyGuildFortName), guildName, fortName);
				}
				else
				{
					guildNameLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildWarHudEnemyInfoUI_EnemyGuildFortName), guildName, fortName);
				}

				protectorInfoGo.SetActive(false);
				FortInfoGo.SetActive(true);
			}
			else
			{
				var enemyData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData;
				enemyLevelLabel.text = enemyData.basicData.level.ToString();
				// Protector mode picks its own-guild or enemy wording by comparing guild uids with
				// the local player, unlike the fort branch, which uses isMyGuild.
				if (enemyData.basicData.guildUid == Main.instance.myPlayerDataManager.playerData.basicData.guildUid)
				{
					enemyNameLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHudEnemyInfoUI_MyGuildName),
						LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHudEnemyInfoUI_GuildProtectorName),
						enemyData.basicData.nickname);
				}
				else
				{
					enemyNameLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHudEnemyInfoUI_EnemyGuildName),
						LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHudEnemyInfoUI_GuildProtectorName),
						enemyData.basicData.nickname);
				}

				protectorInfoGo.SetActive(true);
				FortInfoGo.SetActive(false);
			}

			// The labels start at the full plunderable amounts, as if nothing had been plundered
			// yet. This method does not reset the cached previous values. So Update replaces these
			// labels only once its computed remainder differs from what was cached before.
			if (guildData != null)
			{
				UpdateGoldUI(guildData.guildWarTotalPlunderableGold);
				UpdateNectarUI(guildData.guildWarTotalPlunderableNectar);
				UpdateAetherUI(guildData.guildWarTotalPlunderableAether);
			}
		}

	}

}
