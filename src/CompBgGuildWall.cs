/*
 * Draws a guild wall tile so that its sprite joins up with neighbouring walls, and tells the path
 * finder how costly the wall is to cross. Every arrange path ends in SetArrangeSprite, which turns
 * four neighbour flags into a sprite ID and pushes it to every JSprite cached in Init. Arrange
 * reads live neighbours from bgData, ArrangeByList reads a list of tile positions, and
 * ArrangeByTileCoordinate builds such a list from bgData. Damage recomputes penalties after each
 * hit, and GetPenalty scales the crossing cost with the wall's remaining hp.
 */
using System.Collections.Generic;
using Player.Bg;
using Player.Bg.Interface;
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;

namespace Player.Bg;

public sealed class CompBgGuildWall : CompBgWall
{
    BgGuildWall _bgGuildWall = null;
    /// <summary>
    /// Multiplier on the hp-scaled path penalty. It defaults to 1 and can be changed from outside
    /// through penaltyModifier.
    /// </summary>
    int _penaltyModifier = 1;

    JSprite[] _cachedJSprites = null;

    //------------------------------------------------------------------------------

    public int pathPenalty
    {
        get { return _bgObject.bgProductTable.pathPenalty; }
    }

    public int penaltyModifier
    {
        get { return _penaltyModifier; }
        set { _penaltyModifier = value; }
    }

    //------------------------------------------------------------------------------    

    public override void Init( BgObject bgObject )
    {
        _bgGuildWall = bgObject as BgGuildWall;

        base.Init( bgObject );

        // Passing true includes inactive children, so sprites that are currently hidden are also
        // switched by SetSprite.
        _cachedJSprites = GetComponentsInChildren<JSprite>( true );
    }

    //------------------------------------------------------------------------------

    public override void Arrange()
    {
        base.Arrange();

        bool hasLeftTile = false;
        bool hasRightTile = false;
        bool hasBottomTile = false;
        bool hasTopTile = false;

        // Neighbours are checked only inside a 44 by 44 grid (indices 0 to 43). A neighbour counts
        // only when it is a guild wall that is still alive, so a destroyed wall breaks the joined
        // look. A smaller y is treated as the top side.
        if( _bgGuildWall.tileCoord.x - 1 >= 0 )
        {
            var tile = _bgObject.bgData.GetTile( _bgGuildWall.tileCoord.x - 1, _bgGuildWall.tileCoord.y );
            if( ( tile != null ) && ( tile.bgType == BgType.GUILDWALL ) && ( ( tile as BgGuildWall ).isAlive == true ) )
                hasLeftTile = true;
        }

        if( _bgGuildWall.tileCoord.x + 1 < 44 )
        {
            var tile = _bgObject.bgData.GetTile( _bgGuildWall.tileCoord.x + 1, _bgGuildWall.tileCoord.y );
            if( ( tile != null ) && ( tile.bgType == BgType.GUILDWALL ) && ( ( tile as BgGuildWall ).isAlive == true ) )
                hasRightTile = true;
        }

        if( _bgGuildWall.tileCoord.y - 1 >= 0 )
        {
            var tile = _bgObject.bgData.GetTile( _bgGuildWall.tileCoord.x, _bgGuildWall.tileCoord.y - 1 );
            if( ( tile != null ) && ( tile.bgType == BgType.GUILDWALL ) && ( ( tile as BgGuildWall ).isAlive == true ) )
                hasTopTile = true;
        }

        if( _bgGuildWall.tileCoord.y + 1 < 44 )
        {
            var tile = _bgObject.bgData.GetTile( _bgGuildWall.tileCoord.x, _bgGuildWall.tileCoord.y + 1 );
            if( ( tile != null ) && ( tile.bgType == BgType.GUILDWALL ) && ( ( tile as BgGuildWall ).isAlive == true ) )
                hasBottomTile = true;
        }

        SetArrangeSprite( hasLeftTile, hasRightTile, hasTopTile, hasBottomTile );
    }

    private void SetArrangeSprite( bool isLeft, bool isRight, bool isTop, bool isBottom )
    {
        // Since == binds tighter than &&, this reads isTop && isRight. The order of tests decides
        // the ID: top and right give "ne"; top alone gives "sn" only with bottom and without left,
        // otherwise "n"; right alone gives "se" only with left and without bottom, otherwise "e";
        // anything else, such as left only or bottom only, gives "none". Example: left and right
        // set with top and bottom clear gives "se".
        if( isTop && isRight == true )
        {
            SetSprite( "ne" );
        }
        else if( isTop == true )
        {
            if( ( isLeft == false ) && ( isBottom == true ) )
            {
                SetSprite( "sn" );
            }
            else
            {
                SetSprite( "n" );
            }
        }
        else if( isRight == true )
        {
            if( ( isBottom == false ) && ( isLeft == true ) )
            {
                SetSprite( "se" );
            }
            else
            {
                SetSprite( "e" );
            }
        }
        else
        {
            SetSprite( "none" );
        }
    }

    private void SetSprite( string spriteId )
    {
        // Does nothing when called before Init has cached sprites, and skips destroyed sprite
        // entries.
        if( _cachedJSprites != null )
        {
            foreach( var sprite in _cachedJSprites )
            {
                if( sprite != null )
                {
                    sprite.SetSprite( spriteId );
                }
            }
        }
    }

    public void ArrangeByList( List<IntVector2> selectedTilePosList )
    {
        IntVector2 bgGoTilePos = new IntVector2();

        // The tile position comes from the world position: x from position.x and y from negated z,
        // with each int cast truncating toward zero. Example: a position of (12.0, 0, -7.6) gives
        // x 12 and y -(int)(-7.6) = 7.
        bgGoTilePos.x = ( int )_bgObject.bgGo.transform.position.x;
        bgGoTilePos.y = -( int )_bgObject.bgGo.transform.position.z;

        bool hasLeftTile = false;
        bool hasRightTile = false;
        bool hasBottomTile = false;
        bool hasTopTile = false;

        if( bgGoTilePos.x - 1 >= 0 )
        {
            var result = selectedTilePosList.Exists( data => ( data.x == bgGoTilePos.x - 1 ) && ( data.y == bgGoTilePos.y ) );
            if( result == true )
                hasLeftTile = true;
        }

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
                hasTopTile = true;
        }

        if( bgGoTilePos.y + 1 < 44 )
        {
            var result = selectedTilePosList.Exists( data => ( data.x == bgGoTilePos.x ) && ( data.y == bgGoTilePos.y + 1 ) );
            if( result == true )
                hasBottomTile = true;
        }

        SetArrangeSprite( hasLeftTile, hasRightTile, hasTopTile, hasBottomTile );
    }

    public void ArrangeByTileCoordinate( IntVector2 coordinate )
    {
        // The top, right and top-right neighbours of coordinate are looked up with no alive check.
        // ArrangeByList then tests its neighbour positions against the wall's own world-derived
        // tile, not against coordinate, and it never looks at the diagonal.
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

    /// <summary>
    /// All flags false always resolves to the "none" sprite.
    /// </summary>
    public void ArrangeToInitialTile()
    {
        SetArrangeSprite( false, false, false, false );
    }

    //------------------------------------------------------------------------------

    public override void Damage( int damage, Vector3 attackDirection )
    {
        base.Damage( damage, attackDirection );
        // Penalties are refreshed after every hit because GetPenalty depends on current hp.
        UpdateAllPenalties();
    }

    public override int GetPenalty()
    {
        // Cost is 1 plus the wall's hp fraction times pathPenalty times the modifier, rounded up,
        // so even a wall at zero hp costs 1. Example: hp 300 of 600, pathPenalty 10 and modifier 1
        // give 0.5 × 10 × 1 = 5, so 6; at full hp the cost would be 11.
        return 1 + Mathf.CeilToInt( ( float )_bgGuildWall.hp / ( float )_bgGuildWall.bgProductTable.hp * pathPenalty * _penaltyModifier );
    }

    public override void InitAllStates( bool walkable )
    {
        // The walkable flag is passed through and the last argument is always 1, independent of
        // hp.
        Main.instance.quarterMapSubController.pathFinder.SetPathNodes( _pathNodes, walkable, 1 );
    }

    protected override void OnDestroy()
    {
        _bgGuildWall = null;
        _cachedJSprites = null;

        base.OnDestroy();
    }
}
