/*
 * Runs a guild water tile that joins its sprite to neighbouring water and, during battles,
 * periodically damages ground attackers standing on it. Arrange picks the sprite from the right,
 * upper and upper-right neighbours and, in battle modes, registers with the battle's tracking map.
 * UpdateMono attacks only once that map is set and the model allows attacks. Movement over the
 * tile refreshes a timestamp that keeps one splash effect alive through a coroutine. Information
 * and upgrade calls are forwarded to helpers built in Init, and the ITargetable members keep a
 * dictionary of targets keyed by id.
 */
using System.Collections;
using System.Collections.Generic;
using Player.Bg;
using Player.Bg.Interface;
using Player.Common.Interface;
using UnityEngine;
using RenriVo.AssistantSystem.J;
using Player.Component.Utilities;
using RenriVo.Controller;

namespace Player.Bg;

public sealed class CompBgGuildWater : CompBgTileObject,
    Player.Common.Interface.ITargetable,
    ICompBgInformable,
    ICompBgUpgradable
{
    BgGuildWater _bgGuildWater = null;
    GameObject _splashEffect = null;
    float _splashEffectActiveTime = 0.0f;

    JSprite[] _cachedJSprites = null;
    /// <summary>
    /// Seconds gathered since the last attack, compared against _attackInterval, which Init copies
    /// from the product table.
    /// </summary>
    float _accAttackTime = 0.0f;
    float _attackInterval = 0.0f;
    TrackingMap _currentTrackMap = null;

    Dictionary<string, IDestructible> _targetList = new Dictionary<string, IDestructible>();

    CompBgInformableObject _compBgInformableObject = null;
    CompBgUpgradableObject _compBgUpgradableObject = null;

    //------------------------------------------------------------------------------

    public override void Init( BgObject bgObject )
    {
        _bgGuildWater = bgObject as BgGuildWater;

        base.Init( bgObject );

        _compBgInformableObject = new CompBgInformableObject( bgObject );
        _compBgUpgradableObject = new CompBgUpgradableObject( bgObject );

        _cachedJSprites = GetComponentsInChildren<JSprite>( true );

        _accAttackTime = 0;
        _attackInterval = bgTileObject.bgProductTable.attackInterval;
    }

    //------------------------------------------------------------------------------

    public override void Arrange()
    {
        base.Arrange();

        bool hasRightTile = false;
        bool hasUpperTile = false;
        bool hasUpperRightTile = false;

        // Only the right side (x + 1, below 44) and the upper side (y - 1, not below 0) are
        // checked, with no alive test. The upper-right diagonal is looked up only when both sides
        // are water, so it matters only for the fully joined case.
        if( _bgGuildWater.tileCoord.x + 1 < 44 )
        {
            var tile = _bgObject.bgData.GetTile( _bgGuildWater.tileCoord.x + 1, _bgGuildWater.tileCoord.y );
            if( tile != null && tile.bgType == BgType.GUILDWATER )
                hasRightTile = true;
        }

        if( _bgGuildWater.tileCoord.y - 1 >= 0 )
        {
            var tile = _bgObject.bgData.GetTile( _bgGuildWater.tileCoord.x, _bgGuildWater.tileCoord.y - 1 );
            if( tile != null && tile.bgType == BgType.GUILDWATER )
                hasUpperTile = true;
        }

        if( hasUpperTile && hasRightTile )
        {
            var upperRightTile = _bgObject.bgData.GetTile( _bgGuildWater.tileCoord.x + 1, _bgGuildWater.tileCoord.y - 1 );
            if( upperRightTile != null && upperRightTile.bgType == BgType.GUILDWATER )
                hasUpperRightTile = true;
        }

        SetArrangeSprite( hasRightTile, hasUpperTile, hasUpperRightTile );

        //-----

        switch( Main.instance.gameMode )
        {
            case Main.GameModeType.ATTACK:
            case Main.GameModeType.ATTACK_MISSION:
            case Main.GameModeType.TRAINING:
            case Main.GameModeType.DEFENSE:
            case Main.GameModeType.DEFENSE_MISSION:
            case Main.GameModeType.GUILD_ATTACK:
                // Keeping the tracking map only in these battle modes is what switches the attack
                // loop on; in any other mode it stays null and UpdateMono returns early. The tile
                // is also registered with the map as a defense building.
                _currentTrackMap = Main.instance.currentBattleController.trackMap;

                _currentTrackMap.RegisterDefenseBuilding( this );
                break;

            default:
                _currentTrackMap = null;
                break;
        }
    }

    private void SetArrangeSprite( bool hasRightTile, bool hasUpperTile, bool hasUpperRightTile )
    {
        // "ned" needs all three flags, "ne" needs upper and right, "n" needs upper only and "e"
        // needs right only. A diagonal without both sides is ignored.
        if( hasUpperTile && hasRightTile && hasUpperRightTile  )
        {
            SetSprite( "ned" );
        }
        else if( hasUpperTile && hasRightTile )
        {
            SetSprite( "ne" );
        }
        else if( hasUpperTile )
        {
            SetSprite( "n" );
        }
        else if( hasRightTile )
        {
            SetSprite( "e" );
        }
        else
        {
            SetSprite( "none" );
        }
    }

    private void SetSprite( string spriteId )
    {
        // There is no null check here, so Init must have cached the sprites before any arrange
        // call.
        foreach( var sprite in _cachedJSprites )
        {
            sprite.SetSprite( spriteId );
        }
    }

    public void ArrangeByList( List<IntVector2> selectedTilePosList )
    {
        IntVector2 bgGoTilePos;
        bool hasRightTile = false;
        bool hasUpperTile = false;
        bool hasUpperRightTile = false;

        bgGoTilePos = new IntVector2();
        bgGoTilePos.x = ( int )_bgObject.bgGo.transform.position.x;
        // The tile position is taken from the world position as x = (int)x and y = -(int)z.
        // Example: (5.0, 0, -3.0) gives tile (5, 3).
        bgGoTilePos.y = -( int )_bgObject.bgGo.transform.position.z;

        if( bgGoTilePos.x + 1 < 44 )
        {
            var result = selectedTilePosList.Exists( data => ( data.x == bgGoTilePos.x + 1 ) && ( data.y == bgGoTilePos.y ) );
            if( result == true )
                hasRightTile = true;
        }

        if( bgGoTilePos.y - 1 >= 0 )
        {
            var result = selectedTilePosList.Exists( data => ( data.x == bgGoTilePos.x ) && ( data.y == bgGoTilePos.y - 1 ) );
            if( result == true )
                hasUpperTile = true;
        }

        if( hasUpperTile && hasRightTile )
        {
            var result = selectedTilePosList.Exists( data => ( data.x == bgGoTilePos.x + 1 ) && ( data.y == bgGoTilePos.y -1 ) );
            if( result == true )
                hasUpperRightTile = true;
        }

        SetArrangeSprite( hasRightTile, hasUpperTile, hasUpperRightTile );
    }

    public void ArrangeByTileCoordinate( IntVector2 coordinate )
    {
        // Any of the three candidates around coordinate that holds the same bgType is collected.
        // ArrangeByList then tests them against the tile derived from this object's own world
        // position, not against coordinate.
        List<IntVector2> selectedTilePosList = new List<IntVector2>();

        IntVector2 topTilePos = new IntVector2( coordinate.x, coordinate.y - 1 );
        IntVector2 rightTilePos = new IntVector2( coordinate.x + 1, coordinate.y );
        IntVector2 rightTopTilePos = new IntVector2( coordinate.x + 1, coordinate.y - 1 );

        List<IntVector2> starAroundTiles = new List<IntVector2>();
        starAroundTiles.Add( topTilePos );
        starAroundTiles.Add( rightTilePos );
        starAroundTiles.Add( rightTopTilePos );

        foreach( var tilePos in starAroundTiles )
        {
            var bgObject = _bgObject.bgData.GetTile( tilePos.x, tilePos.y );
            if( bgObject != null && bgObject.bgType == _bgObject.bgType )
            {
                var trilePos = new IntVector2( tilePos.x, tilePos.y );
                selectedTilePosList.Add( trilePos );
            }
        }

        ArrangeByList( selectedTilePosList );
    }

    public void ArrangeToInitialTile()
    {
        SetArrangeSprite( false, false, false );
    }

    protected override void UpdateMono()
    {
        base.UpdateMono();

        if( _currentTrackMap == null )
        {
            return;
        }

        if( _bgGuildWater.isAttackAllowed == false )
        {
            return;
        }

        _accAttackTime += Time.deltaTime;

        // Fires only when the sum strictly exceeds the interval, then resets to 0 so any overshoot
        // is dropped. Example: with an interval of 1.0 and 0.3 s frames, the sum reaches 1.2 on
        // the fourth frame, the tile attacks, and counting starts over from 0.
        if( _accAttackTime > _attackInterval )
        {
            _accAttackTime = 0;

            // The center point is shifted back by half a tile before truncating to a tile index.
            // Example: a center of (10.5, 0, -6.5) maps to tile (10, 6).
            var trackingData = _currentTrackMap.GetTrankingDataOnTile( ( int )( centerPoint.x - 0.5f ), ( int )( -centerPoint.z - 0.5f ) );

            for( int i = 0; i < trackingData.compAttackerObjectList.Count; i++ )
            {
                // Only ground-type attackers are hurt. Each one gets the table's attackDamage,
                // with this tile as the source.
                if( trackingData.compAttackerObjectList[ i ].isGroundType == false )
                    continue;

                trackingData.compAttackerObjectList[ i ].Damage( bgTileObject.bgProductTable.attackDamage, Vector3.one, this );
            }
        }
    }

    //------------------------------------------------------------------------------

    public override void OnObjectMovingOnBgObject( object obj )
    {
        base.OnObjectMovingOnBgObject( obj );

        // Every movement refreshes the timestamp, and a new coroutine starts only when no splash
        // is showing. Continuous movement therefore extends one effect instead of stacking
        // several.
        _splashEffectActiveTime = Time.time;

        if( _splashEffect == null )
        {
            StartCoroutine( SplashEffectCoroutine() );
        }
    }

    IEnumerator SplashEffectCoroutine()
    {
        // The effect plays at the position of the first child of resourceGo.
        _splashEffect = JEffect.instance.Play( "Bg_WaterSplash", resourceGo.transform.GetChild( 0 ).position, Quaternion.identity, Vector3.one );

        // Waits until half a second has passed since the latest movement, then hides the effect
        // and clears the field so the next movement can start a fresh one.
        while( Time.time - _splashEffectActiveTime < 0.5f )
        {
            yield return null;
        }

        _splashEffect.SetActive( false );
        _splashEffect = null;
    }

    //------------------------------------------------------------------------------

    public void Inform()
    {
        _compBgInformableObject.Inform();
    }

    //------------------------------------------------------------------------------
    // ICompBgUpgradable
    //------------------------------------------------------------------------------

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

    //------------------------------------------------------------------------------
    // ITargetable
    //------------------------------------------------------------------------------

    public void InitTarget()
    {
        _targetList.Clear();
    }

    public void AddTarget( IDestructible target )
    {
        // Targets are keyed by id. Adding an id already present is ignored, and so is removing an
        // absent one.
        if( _targetList.ContainsKey( target.id ) == false )
        {
            _targetList.Add( target.id, target );
        }
    }

    public void RemoveTarget( IDestructible target )
    {
        if( _targetList.ContainsKey( target.id ) == true )
        {
            _targetList.Remove( target.id );
        }
    }

    //------------------------------------------------------------------------------

    protected override void OnDestroy()
    {
        _bgGuildWater = null;
        _splashEffect = null;
        _cachedJSprites = null;
        _currentTrackMap = null;

        _compBgInformableObject = null;
        _compBgUpgradableObject = null;

        base.OnDestroy();
    }
}
