/*
 * A sellable tomb tile that shows one of four random sprites. When touched in BUILD mode, it plays
 * a sound if sound is on, deletes all tombs from the map data and logs the reward action over the
 * network. Selling goes to a CompBgSellableObject created in Init.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using Player.Bg.Interface;
using Player.Boosting;

namespace Player.Bg
{
	public sealed class CompBgTomb : CompBgTileObject, ICompBgSellable
	{
		private BgTomb _bgTomb;

		// Sellable
		private CompBgSellableObject _compBgSellableObject = null;

		public override void Init(BgObject bgObject)
		{
			_bgTomb = bgObject as BgTomb;

			base.Init(bgObject);

			_compBgSellableObject = new CompBgSellableObject(bgObject);

			// The touch action is bound to Reward after base.Init.
			OnTouchAction = Reward;

			// Integer Random.Range excludes 4, so type is 0 to 3 and becomes the sprite name "0"
			// to "3", chosen again on every Init.
			int type = Random.Range(0, 4);

			if(resourceGo == null) {

			}
			else {
				JSprite jSprite = resourceGo.GetComponentInChildren<JSprite>();

				if(jSprite != null) {
					jSprite.SetSprite(type.ToString());
				}
			}
		}

		public void Reward()
		{
			// Touches outside BUILD mode do nothing.
			if(Main.instance.gameMode != Main.GameModeType.BUILD) {
				return;
			}
			else {
				if (Settings.instance.sound) {
					AudioController.Play("BgUpgrade");
				}

				_bgTomb.bgData.DeleteAllTombs();

				NetworkManager.instance.RequestBuildingActionLog(_bgTomb, ActionLogType.BUILDING_TOMB_REWARD);
			}

		}

		protected override bool UpdateInformationUi()
		{
			// Makes the info UI a touch-action button, which leads to Reward.
			infoUiType = CompBgObject.InfoUiType.TOUCH_ACITON_BUTTON;

			return true;
		}

		public void Sell(int nectar, int gold)
		{
			_compBgSellableObject.Sell(nectar, gold);
		}

		protected override void OnDestroy()
		{
			_bgTomb = null;
			_compBgSellableObject = null;

			base.OnDestroy();
		}
	}

}
