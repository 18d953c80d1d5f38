/*
 * Asks whether to spend an emblem of the given type, showing its thumbnail, owned count and a
 * description for using one. Confirming closes the popup and has the dragon summon window charge
 * material with the stored emblem type. Cancel and back just close the popup.
 */
using Player.Hero;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.Controller;
using LocalizationSystem;

namespace RenriVo.GUI.Popup
{
	public class HeroSummonDragonUseEmblemPopup : BasePopup
	{
		public struct InitArguments
		{		
			public EmblemTable.EmblemType emblemType;
		}
		
		public UITexture emblemTexture;
		public UILabel emblemCountLabel;
		public UILabel emblemDescLabel;
		
		InitArguments initArgs;

		public override void Init(object arg)
		{
			base.Init(arg);
			
			if(!(arg is InitArguments))
				return;
			
			initArgs = (InitArguments)arg;
			EmblemTable emblemTable = HeroTable.instance.GetEmblemTable(initArgs.emblemType);
			// With no table for the type, the texture and labels keep their previous contents.
			if(emblemTable != null)
			{
				emblemTexture.mainTexture = emblemTable.thumbnailTexture;
				int count = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inventoryData.GetEmblemCount(emblemTable.id);
				emblemCountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DragonWake_EmblemCount), count);
				emblemDescLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DragonWake_UseEmblem), 1);
			}
		}
		
		public override void Close ()
		{
			base.Close ();
		}
		
		public override void BackButton()
		{
			OnClickSecondButton();
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute] 
		void OnClickFirstButton()
		{
			PopupManager.instance.Dequeue();
			// initArgs is a field, so the emblem type is still available after this popup has been
			// dequeued.
			WindowManager.instance.GetWindow<HeroSummonDragonWindow>().ChargeMaterial(initArgs.emblemType);
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute] 
		void OnClickSecondButton()
		{
			PopupManager.instance.Dequeue();
		}
	}
}
