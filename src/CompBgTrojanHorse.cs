using UnityEngine;
using Player;
using Player.Bg;
using Player.Bg.Interface;

// Component of the BgTrojanHorse object.
public sealed class CompBgTrojanHorse : CompBgArmy, ICompBgRebuildable
{
	public const string HORSE_RESOURCE = "horse";
	public const string REBUILDING_HORSE_RESOURCE = "horseBuild";
	
	// Attributes -----------------------------------
	Player.Bg.BgTrojanHorse _bgTrojanHorse;
	
	// Implemented component objects
	Player.Bg.CompBgRebuildableObject _compBgRebuildableObject;

	// Methods --------------------------------------
	public override void Init (BgObject bgObject)
	{
		_bgTrojanHorse = bgObject as Player.Bg.BgTrojanHorse;
		base.Init (bgObject);
		
		_compBgRebuildableObject = new CompBgRebuildableObject(_bgObject);
		
		// The rebuilding horse shows while rebuilding. The normal horse shows only once rebuilt,
		// so both can be hidden in between.
		SetRebuildHorseVisible(_bgTrojanHorse.isRebuilding);
		
		// NOTE : We need to do this because there might be a trojan horse destroyed attack that need to use the normal horse.
		// only after the rebuilding time the normal horse is visible, else the rebuilding horse is visible
		SetHorseVisible(_bgTrojanHorse.isRebuilt);
	}	
	
	// ICompBgRebuildable implementation
	public void Rebuild()
	{
		_compBgRebuildableObject.Rebuild();
		
		SetRebuildHorseVisible(true);
	}
	
	public void CancelRebuild()
	{
		_compBgRebuildableObject.CancelRebuild();
		
		SetRebuildHorseVisible(false);
	}
	
	public void FinishRebuildNow()
	{
		_compBgRebuildableObject.FinishRebuildNow();
		
		// Finishing at once swaps the rebuilding horse for the normal horse.
		SetRebuildHorseVisible(false);
		
		SetHorseVisible(true);
	}
	
	public void SetHorseVisible(bool isVisible)
	{
		Transform horseTge = null;
		
		// find the normal horse and the rebuilding horse
		Component[] childsWithComponentTransform = resourceGo.transform.GetComponentsInChildren<Component>();
		foreach (Component childWithComponentTransform in childsWithComponentTransform) {
			if (childWithComponentTransform.name == HORSE_RESOURCE) {
				horseTge = childWithComponentTransform as Transform;
				break;
			}
		}
		
		if(horseTge)
		{
			// The renderer is written only when its state differs.
			if(horseTge.renderer.enabled != isVisible)
			{
				horseTge.renderer.enabled = isVisible;
			}
		}
	}
	
	public void SetRebuildHorseVisible(bool isVisible)
	{
		Transform rebuildingHorseTge = null;
		
		// find the normal horse and the rebuilding horse
		Component[] childsWithComponentTransform = resourceGo.transform.GetComponentsInChildren<Component>();
		foreach (Component childWithComponentTransform in childsWithComponentTransform) {
			if (childWithComponentTransform.name == REBUILDING_HORSE_RESOURCE) {
				rebuildingHorseTge = childWithComponentTransform as Transform;
				break;
			}
		}
		
		if(rebuildingHorseTge)
		{
			if(rebuildingHorseTge.renderer.enabled != isVisible)
			{
				rebuildingHorseTge.renderer.enabled = isVisible;
			}
		}
	}
	
	protected override void OnDestroy ()
	{
		_bgTrojanHorse = null;
		
		_compBgRebuildableObject = null;
		
		base.OnDestroy ();
	}
}
