/*
 * Shows which crystal was crafted and how many, playing a sound when sound is enabled; closing by
 * OK or back just dequeues it.
 */
using UnityEngine;
using Player.Hero;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.Base;

namespace RenriVo.GUI.Popup {
	public class HeroExpStoneResultPopup : BasePopup {

		/// <summary>
		/// Filled by HeroExpStoneMakePopup.Complete with the crafted grade's table and the craft
		/// count.
		/// </summary>
		public struct InitArgs{
			public HeroExpStoneTable heroExpStoneTable;
			public int makeCnt;
		}
		public UILabel nextExpStoneNameLabel;
		public UITexture nextExpStoneTexture;
		public UILabel nextExpStoneCntLabel;

		InitArgs _initArgs;
		public override void Init (object arg)
		{
			base.Init (arg);
			// Unboxing copies the struct; a null table returns before the sound and the labels.
			_initArgs = (InitArgs)arg;
			if(_initArgs.heroExpStoneTable == null)
			{
				return;
			}
			
			if(Settings.instance.sound)
			{
				AudioController.Play("LevelUp");
			}

			nextExpStoneNameLabel.text = _initArgs.heroExpStoneTable.name;
			nextExpStoneTexture.mainTexture = _initArgs.heroExpStoneTable.thumbnail;
			// Item_Count is formatted with the craft count, for example 2 for two crafts.
			nextExpStoneCntLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_Count),_initArgs.makeCnt.ToString ());
		}

		public override void Close ()
		{
			base.Close ();
		}

		public override void BackButton ()
		{
			OnClickCloseButton ();
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickOkButton(){
			OnClickCloseButton();
		}

		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickCloseButton(){
			PopupManager.instance.Dequeue();
		}
	}
}
