/*
 * Handles a water tile. It picks a sprite from which of its right, upper and upper-right
 * neighbours are water, plays a splash while objects move across it, and in battle modes
 * periodically damages ground attackers on its tile. Arrange registers the tile with the battle's
 * tracking map in battle modes and leaves _currentTrackMap null otherwise. UpdateMono deals damage
 * only when that map is set and attacks are allowed. Inform and upgrade calls forward to helpers
 * created in Init, and an id-keyed target dictionary can be filled and cleared by callers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Common;
using Player.Common.Interface;
using RenriVo.AssistantSystem.J;
using Player.Component.Utilities;
using RenriVo.Controller;

namespace Player.Bg;

// Component of the BgWater object.
public sealed class CompBgWater : CompBgTileObject, ITargetable, ICompBgInformable, ICompBgUpgradable
{
	// Attributes -----------------------------------
	Player.Bg.BgWater _bgWater;
	
	/// <summary>
	/// Non-null while a splash coroutine runs, which stops a second one from starting.
	/// </summary>
	GameObject _splashEffect;
	/// <summary>
	/// Time.time of the latest movement over the tile; the splash lasts until 0.5 s after it.
	/// </summary>
	float _splashEffectActiveTime = 0f;
	
	JSprite[] _cachedJSprites;
	
	/// <summary>
	/// Seconds since the last damage tick; reset to 0 at each tick.
	/// </summary>
	float _accAttackTime;
	float _attackInterval;
	
	/// <summary>
	/// Keyed by target id, so each id is held once.
	/// </summary>
	Dictionary<string, IDestructible> _targetList = new Dictionary<string, IDestructible>();
	
	TrackingMap _currentTrackMap;
	
	// Implemented component objects
	CompBgInformableObject _compBgInformableObject;
	CompBgUpgradableObject _compBgUpgradableObject;

	// Methods --------------------------------------
	public override void Init (BgObject bgObject)
	{
		_bgWater = bgObject as Player.Bg.BgWater;
		base.Init (bgObject);
		
		_compBgInformableObject = new CompBgInformableObject(bgObject);
		_compBgUpgradableObject = new CompBgUpgradableObject(bgObject);
		
		_cachedJSprites = GetComponentsInChildren<JSprite>(true);
		
		_accAttackTime = 0;
		// The interval is read once here from the product table.
		_attackInterval = bgTileObject.bgProductTable.attackInterval;
	}
	
	public override void Arrange ()
	{
		base.Arrange ();
		
		bool hasRightTile = false;
		bool hasUpperTile = false;
		bool hasUpperRightTile = false;
		
		// Only the right and upper neighbours, plus upper-right when both of those are water, are
		// examined; left and lower tiles never change this sprite.
		if(_bgWater.tileCoord.x + 1 < 44)
		{
			BgTileObject bgTileObject = _bgObject.bgData.GetTile(_bgWater.tileCoord.x+1, _bgWater.tileCoord.y);
			
			if(bgTileObject != null)
			{
				if(bgTileObject.bgType == BgType.WATER)
				{
					hasRightTile = true;
				}
			}
		}
		
		if(_bgWater.tileCoord.y - 1 >= 0)
		{
			BgTileObject bgTileObject = _bgObject.bgData.GetTile(_bgWater.tileCoord.x, _bgWater.tileCoord.y-1);
			
			if(bgTileObject != null)
			{
				if(bgTileObject.bgType == BgType.WATER)
				{
					hasUpperTile = true;
				}
			}
		}
		
		if(hasRightTile == true && hasUpperTile == true)
		{
			BgTileObject bgTileObject = _bgObject.bgData.GetTile(_bgWater.tileCoord.x+1, _bgWater.tileCoord.y-1);
			
			if(bgTileObject != null)
			{
				if(bgTileObject.bgType == BgType.WATER)
				{
					hasUpperRightTile = true;
				}
			}
		}
		
		SetArrangeSprite(hasRightTile, hasUpperTile, hasUpperRightTile);
		
		// Registration repeats on every Arrange in battle modes. Other modes null the map so that
		// UpdateMono does nothing.
		switch(Main.instance.gameMode)
		{
			case Main.GameModeType.ATTACK:
			case Main.GameModeType.ATTACK_MISSION:
			case Main.GameModeType.TRAINING:
			case Main.GameModeType.DEFENSE:
			case Main.GameModeType.DEFENSE_MISSION:
			case Main.GameModeType.GUILD_ATTACK:
				_currentTrackMap = Main.instance.currentBattleController.trackMap;
				_currentTrackMap.RegisterDefenseBuilding(this);
				break;
			default:
				_currentTrackMap = null;
				break;
		}
	}
	
	private void SetArrangeSprite(bool hasRightTile, bool hasUpperTile, bool hasUpperRightTile)
	{
		// The most specific case wins. Upper-right alone cannot occur, because it is only checked
		// when both upper and right are set.
		if(hasUpperTile == true && hasRightTile == true && hasUpperRightTile == true)
		{
			SetSprite("ned");
		}
		else if(hasUpperTile == true && hasRightTile == true)
		{
			SetSprite("ne");
		}
		else if(hasUpperTile == true)
		{
			SetSprite("n");
		}
		else if(hasRightTile == true)
		{
			SetSprite("e");
		}
		else
		{
			SetSprite("none");
		}
	}
	
	private void SetSprite(string spriteId)
	{
		foreach(JSprite jsprite in _cachedJSprites)
		{
			jsprite.SetSprite(spriteId);
		}
	}
	
	public void ArrangeByList(List<IntVector2> selectedTilePosList)
	{
		bool hasRightTile = false;
		bool hasUpperTile = false;
		bool hasUpperRightTile = false;
		
		IntVector2 bgGoTilePos = new IntVector2();
		bgGoTilePos.x = (int)_bgObject.bgGo.transform.position.x;
		// The tile comes from the game object's world x and -z, truncated to int.
		bgGoTilePos.y = (int)-_bgObject.bgGo.transform.position.z;
		
		if(bgGoTilePos.x + 1 < 44)
		{
			bool isSelected = selectedTilePosList.Exists(data => data.x == bgGoTilePos.x+1 && data.y == bgGoTilePos.y);	
			if(isSelected == true)
			{
				hasRightTile = true;
			}
		}
		
		if(bgGoTilePos.y - 1 >= 0)
		{
			bool isSelected = selectedTilePosList.Exists(data => data.x == bgGoTilePos.x && data.y == bgGoTilePos.y-1);	
			if(isSelected == true)
			{
				hasUpperTile = true;
			}
		}
		
		if(hasRightTile == true && hasUpperTile == true)
		{
			bool isSelected = selectedTilePosList.Exists(data => data.x == bgGoTilePos.x+1 && data.y == bgGoTilePos.y-1);	
			if(isSelected == true)
			{
				hasUpperRightTile = true;
			}
		}
		
		SetArrangeSprite(hasRightTile, hasUpperTile, hasUpperRightTile);
	}
	
	public void ArrangeByTileCoordinate(IntVector2 coordinate)
	{
		// Gathers which of the upper, right and upper-right positions of coordinate hold an object
		// of this type, then arranges from the object's own world position.
		List<IntVector2> selectedTilePosList = new List<IntVector2>();
		
		IntVector2 leftTopCoordinate = new IntVector2(coordinate.x, coordinate.y - 1);
		IntVector2 rightBottomCoordinate = new IntVector2(coordinate.x + 1, coordinate.y);
		IntVector2 rightTopCoordinate = new IntVector2(coordinate.x + 1, coordinate.y - 1);
		
		List<IntVector2> coordinates = new List<IntVector2>();
		coordinates.Add(leftTopCoordinate);
		coordinates.Add(rightBottomCoordinate);
		coordinates.Add(rightTopCoordinate);
		
		foreach(IntVector2 c in coordinates)
		{
			BgObject bgObject = _bgObject.bgData.GetTile(c.x, c.y);
			if(bgObject != null)
			{
				if(bgObject.bgType == _bgObject.bgType)
				{
					IntVector2 selectedCoordinate = new IntVector2(c.x, c.y);
					selectedTilePosList.Add(selectedCoordinate);
				}
			}
		}
		
		ArrangeByList(selectedTilePosList);
	}
	
	public void ArrangeToInitialTile()
	{
		SetArrangeSprite(false,false,false);
	}
	
	protected override void UpdateMono()
	{
		base.UpdateMono();
		
		if(_currentTrackMap == null)
		{
			return;
		}
		
		if(_bgWater.isAttackAllowed == false)
		{
			return;
		}
		// With _attackInterval 1.0 and 0.02 s frames, the tick fires on the frame the total first
		// exceeds 1.0. The reset discards the overshoot, and a total exactly equal to the interval
		// does not fire.
		_accAttackTime += Time.deltaTime;
		
		if(_accAttackTime > _attackInterval)
		{
			_accAttackTime = 0;
			
			// Tile under the center: centerPoint (5.5, 0, -3.5) maps to tile (5, 3).
			TrackingData trackingData = _currentTrackMap.GetTrankingDataOnTile((int)(centerPoint.x - 0.5f),(int)(-centerPoint.z - 0.5f));
			
			for(int i = 0; i < trackingData.compAttackerObjectList.Count; ++i)
			{
				// Only ground-type attackers are hit; each takes the full attackDamage with
				// Vector3.one as the direction and this component as the source.
				if (trackingData.compAttackerObjectList[i].isGroundType)
				{
					trackingData.compAttackerObjectList[i].Damage(bgTileObject.bgProductTable.attackDamage, Vector3.one, this);
				}
			}	
		}
	}
	
	// IMovingOnBgObjectListener
	public override void OnObjectMovingOnBgObject(object obj)
	{
		base.OnObjectMovingOnBgObject(obj);
		
		// Each movement refreshes the timestamp, so a running splash is extended rather than a new
		// one started.
		_splashEffectActiveTime = Time.time;
		
		if(_splashEffect == null)
		{
			// StartCoroutine runs the coroutine up to its first yield at once, so _splashEffect is
			// assigned before this returns.
			StartCoroutine(SplashEffectCoroutine());
		}
	}
	
	IEnumerator SplashEffectCoroutine()
	{
		// Played at the first child of resourceGo, which must exist.
		_splashEffect = JEffect.instance.Play("Bg_WaterSplash", resourceGo.transform.GetChild(0).position, 
			Quaternion.identity, 
			Vector3.one);
		
		while(Time.time - _splashEffectActiveTime < 0.5f)
		{
			yield return null;
		}
		
		// The effect is deactivated, not destroyed, then cleared so that the next movement starts
		// a new splash.
		_splashEffect.SetActive(false);
		
		_splashEffect = null;
	}
	
	// ICompBgInformable implementation
	public void Inform()
	{
		_compBgInformableObject.Inform();
	}
	
	// ICompBgUpgradable implementation
	public void Upgrade()
	{
		_compBgUpgradableObject.Upgrade();
	}
	
	public void CancelUpgrade()
	{
		_compBgUpgradableObject.CancelUpgrade();
	}
	
	public void FinishUpgradeNow()
	{
		_compBgUpgradableObject.FinishUpgradeNow();
	}
	
	public void HideBgUpgradableSign()
	{
		_compBgUpgradableObject.HideBgUpgradableSign();
	}
	
	public void CheckBgUpgradableSign()
	{
		_compBgUpgradableObject.CheckBgUpgradableSign();
	}
	
	public void InitTarget()
	{
		_targetList.Clear();
	}
	
	public void AddTarget(IDestructible target)
	{
		// Adding a duplicate id is ignored, and removing an absent id does nothing.
		if(!_targetList.ContainsKey(target.id))
		{
			_targetList.Add(target.id, target);
		}
	}
	
	public void RemoveTarget(IDestructible target)
	{
		if(_targetList.ContainsKey(target.id))
		{
			_targetList.Remove(target.id);
		}
	}
	
	protected override void OnDestroy ()
	{
		_bgWater = null;
		
		_splashEffect = null;
		
		_cachedJSprites = null;
		
		_currentTrackMap = null;
		
		_compBgInformableObject = null;
		_compBgUpgradableObject = null;
		
		base.OnDestroy ();
	}
}
