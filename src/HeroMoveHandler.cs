/*
 * Moves a hero along a list of waypoints each frame and keeps map bookkeeping in step with it. A
 * path is given by SetPath or ForcePath and Move starts it. Update then advances the transform
 * with CalculatePosition until the last point is passed, when the path is dropped and movement
 * stops. While moving, the hero's tile is reported to the tracking map chosen in Init by game
 * mode. Each waypoint change turns the hero, and UpdateHeight raises or lowers the model with
 * easing coroutines where the path crosses wall cells. Init must run before Move, since Move and
 * Update use the hero references it stores.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Base;
using Player.Bg;
using Player.Hero;
using Player.Replay;
using RenriVo.AssistantSystem.J;
using Player.Component;
using Player.Component.Utilities;
using RenriVo.Controller;
using RenriVo.Manager;

namespace Player.Hero.Handler;

public class HeroMoveHandler : MonoBehaviour, Player.Component.Interface.ICompMovable
{
    public const float GROUND_HEIGHT = 0f;
    public const float WALL_JUMP_HEIGHT = 1f;

    public Vector3 velocity { get; private set; }
    /// <summary>
    /// Update moves the hero only while this is set; Move sets it, and Stop, ResetMover and CleanUp
    /// clear it.
    /// </summary>
    private bool _canMove;

    private Vector3 _targetDirection;
    /// <summary>
    /// Waypoint index handled on the last moving frame; -1 forces a turn and height check on the
    /// next one.
    /// </summary>
    private int _lastWaypointIndex = -1;
    private CompHeroObject _compHeroObject;

    protected BaseHeroObject _heroObject;
    protected BgObject _bgTarget;

    private int _currentWaypointIndex;
    private SecureFloat _movementSpeed = new SecureFloat(false);

    public float speed
    {
        get { return _movementSpeed.value; }
        private set { _movementSpeed.value = value; }
    }


    private Player.PlayerData _playerData;
    private Transform _target;

    private Transform _cachedTransform;

    private bool _targetReached;
    private List<Vector3> _path;
    /// <summary>
    /// Set once UpdateHeight has started raising the model onto a wall; it decides whether the next
    /// check looks for ground or for wall.
    /// </summary>
    private bool isCharacterOnWall = false;

    private BgData _currentBgData;
    /// <summary>
    /// Tile the tracking map currently holds for this hero, passed as the old tile to MoveUnit.
    /// </summary>
    private IntVector2 _currentTilePos;
    private TrackingMap _currentTrackMap;
    private float totalMoveTime = 0;

    public void Init(BaseHeroObject heroObject)
    {
        _heroObject = heroObject;
        _compHeroObject = heroObject.compHeroObject;
        _canMove = false;
        // Speed is base movementSpeed plus the fever share truncated to int: movementSpeed 3 with
        // feverSpeed 0.5 gives 3 + (int)1.5 = 4.
        speed = heroObject.heroProductTable.movementSpeed + (int) (heroObject.heroProductTable.movementSpeed*heroObject.feverSpeed);
        // Helper child named after this object; OnDestroy removes it.
        _target = new GameObject(gameObject.name + "_TARGET").transform;
        _target.parent = this.gameObject.transform;
        _playerData = heroObject.playerData;


        // Chooses whose tile data and which tracking map to use. GUILD, GUILD_FORT, TEST and any
        // mode not listed leave both unset, and BUILD and VISIT set no tracking map, so Update
        // skips tile tracking in those modes.
        switch (Main.instance.gameMode)
        {
            case Main.GameModeType.BUILD:
            case Main.GameModeType.VISIT:
                _currentBgData = Main.instance.myPlayerDataManager.playerData.bgData;
                _currentTrackMap = null;
                break;
            case Main.GameModeType.GUILD:
            case Main.GameModeType.GUILD_FORT:
                break;
            case Main.GameModeType.REPLAY:
                _currentBgData = Main.instance.currentReplayController.defenderPlayerData.bgData;
                _currentTrackMap = Main.instance.currentReplayController.trackMap;
                break;
            case Main.GameModeType.DEFENSE:
            case Main.GameModeType.DEFENSE_MISSION:
                _currentBgData = Main.instance.myPlayerDataManager.playerData.bgData;
                _currentTrackMap = Main.instance.currentBattleController.trackMap;
                break;
            case Main.GameModeType.ATTACK:
            case Main.GameModeType.ATTACK_MISSION:
            case Main.GameModeType.TRAINING:
            case Main.GameModeType.GUILD_ATTACK:
                _currentBgData = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData;
                _currentTrackMap = Main.instance.currentBattleController.trackMap;
                break;

            // Test mode only adds a BoxCollider to this object.
            case Main.GameModeType.TEST:
                gameObject.AddComponent<BoxCollider>();
                break;
        }
    }

    public Vector3 targetDirection
    {
        get { return _targetDirection; }
        set { _targetDirection = value; }
    }

    public void InitMove(IntVector2 tilePos)
    {
        // Starting tile is the hero's x and negated z truncated to ints, so a position of (2.7, 0,
        // -4.2) gives tile (2, 4).
        _currentTilePos = new IntVector2((int)this._compHeroObject.transform.localPosition.x, (int)-this._compHeroObject.transform.localPosition.z);
    }

    public void Move()
    {
        // The move is recorded for replay with the path as it stands, so SetPath or ForcePath
        // should come before Move for the recording to hold the new path.
        ReplayManager.instance.Record(ReplayCommand.MOVE, this._compHeroObject, this._compHeroObject.targetObject, _path);

        // Resetting the indices makes the next CalculatePosition snap to path[0] and the next
        // Update turn the hero.
        _lastWaypointIndex = -1;
        _currentWaypointIndex = 0;
        _canMove = true;
        _targetReached = false;

    }

    /// <summary>
    /// 멈춤
    /// </summary>
    public void Stop()
    {
        // Unlike ResetMover, this also clears _targetReached, so IsReachedDestination reads false
        // after a stop.
        _canMove = false;
        _targetReached = false;
        _lastWaypointIndex = -1;
        _currentWaypointIndex = 0;
    }

    /// <summary>
    /// 도착여부 판단
    /// </summary>
    public bool IsReachedDestination()
    {
        return _targetReached;
    }

    /// <summary>
    /// 이동여부 판단
    /// </summary>
    public bool IsMoving()
    {
        return _canMove;
    }


    public void SetSpeed(float speed)
    {
    }

    public float GetSpeed()
    {
        return speed;
    }

    public void ForcePath(List<Vector3> path)
    {
        // Clears arrival and halts movement before swapping the path; Move must still be called to
        // start walking it.
        _targetReached = false;
        ResetMover();
        _path = path;
    }

    public Vector3 GetDestinationNode()
    {
        // Last path point, or Vector3.zero when no path is held.
        if (_path != null)
        {
            return _path[_path.Count - 1];
        }

        return Vector3.zero;
    }

    public void SetPath(List<Vector3> path)
    {
        // Replaces the path without touching indices or flags, so a walk in progress continues on
        // the new list from its current index.
        this._path = path;
    }


    public void CleanUp()
    {
        // Halts movement and removes the hero from the tracking map, if Init chose one.
        _path = null;
        _canMove = false;

        if (_currentTrackMap != null)
            _currentTrackMap.UnRegisterUnit(_compHeroObject, _compHeroObject.isAttacker);
    }

    void Awake()
    {
        _cachedTransform = transform;
    }

    void Update()
    {
        // No movement happens in BUILD mode, even after Move.
        if (Main.instance.gameMode == Main.GameModeType.BUILD) return;
        if (_canMove)
        {
            float slowFactor = 1;
            if (_currentTrackMap != null)
            {
                // 타일위치를 체크한다. --previous TilePosition
                IntVector2 currentTilePos = _currentBgData.ConvertPosToTilePos(_cachedTransform.localPosition); // 먼저 tilePosition 을 만들어냄
                if (!_currentTilePos.Equals(currentTilePos))    // 타일 포지션이 바뀐 경우만 tracking map 을 업데이트 함. 대부분 tilePosition은 조금 변하지만 바뀌지는 않음.
                {
                    _currentTrackMap.MoveUnit(_compHeroObject, _compHeroObject.isAttacker, _currentTilePos, currentTilePos);
                    _currentTilePos = currentTilePos;
                }
                

                // Only attackers are slowed by water and trigger the tile's moving callback.
                if(_compHeroObject.isAttacker)
                {
                    var tileObject = _currentBgData.GetTile(currentTilePos.x, currentTilePos.y);
                    if (tileObject != null)
                    {
                        if (tileObject.bgType == BgType.WATER)
                        {
                            // Speed factor from the tile's percentage penalty: pathPenalty 40
                            // gives (100 - 40) * 0.01 = 0.6 of normal speed.
                            slowFactor = (100 - tileObject.bgProductTable.pathPenalty) * 0.01f;
                        }

                        if(tileObject.compBgTileObject != null)
                        {
                            tileObject.compBgTileObject.OnObjectMovingOnBgObject(_heroObject);
                        }
                    }
                }
            }


            // 현재 좌표 변경
            _cachedTransform.localPosition = CalculatePosition(_cachedTransform.localPosition, Time.deltaTime, slowFactor);
            // Turning and height checks run only when the waypoint index changed this frame. That
            // includes the reset to 0 on arrival, which lets UpdateHeight bring the model down
            // once the path is gone.
            if (_currentWaypointIndex != _lastWaypointIndex)
            {
                RotateTowards(_targetDirection);
                UpdateHeight();
                _lastWaypointIndex = _currentWaypointIndex;
            }
        }
    }


    private void OnDestroy()
    {
        // Removes the helper child made in Init.
        if (_target != null && _target.gameObject != null)
        {
            Destroy(_target.gameObject);
        }
    }

    /// <summary>
    /// Debug drawing: path points and segments while the path finder grid is shown, the current
    /// waypoint while moving, and lines to the target, yellow for the local player's heroes and red
    /// otherwise.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (Main.instance.quarterMapSubController.pathFinder.showGrid)
        {
            if (_path != null)
            {
                for (int i = 0; i < _path.Count; i++)
                {
                    Gizmos.color = Color.blue;
                    Gizmos.DrawCube(_path[i], new Vector3(0.3f, 0.3f, 0.3f));
                    Gizmos.color = Color.yellow;
                    if (i < _path.Count - 1)
                    {
                        Gizmos.DrawLine(_path[i], _path[i + 1]);
                    }
                }

            }

            if (_canMove)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawSphere(_path[_currentWaypointIndex], 0.5f);
                Gizmos.color = Color.green;
                Gizmos.DrawLine(this.transform.localPosition, _path[_currentWaypointIndex]);
            }
        }

        if (_compHeroObject.baseHeroObject.playerData == Main.instance.myPlayerDataManager.playerData)
        {
            Gizmos.color = Color.yellow;
        }
        else
        {
            Gizmos.color = Color.red;
        }

        if (_compHeroObject.targetObject != null)
        {
            Gizmos.DrawLine(this.transform.localPosition, _compHeroObject.targetObject.attackablePosition);
        }

        if (_compHeroObject.targetPosition != Vector3.zero)
        {
            Gizmos.DrawLine(this.transform.localPosition, _compHeroObject.targetPosition);
        }
    }


    /// <summary>
    /// Raises the model onto walls and lowers it back to ground, judged by the cell under the
    /// waypoint being walked toward.
    /// </summary>
    private void UpdateHeight()
    {
        var position = _compHeroObject.animator.transform.localPosition;
        // Checks apply only while a later waypoint follows; on the final leg, or with no path, a
        // hero on a wall is brought down.
        if (_path != null && _path.Count > (_currentWaypointIndex + 1))
        {
            var nextPoint = _path[_currentWaypointIndex];
            var offsetX = Main.instance.quarterMapSubController.pathFinder.offsetX;
            var offsetY = Main.instance.quarterMapSubController.pathFinder.offsetY;

            // Pathfinder offsets shift the point into grid space before the cell lookup.
            nextPoint += new Vector3(-offsetX, 0, offsetY);

            if (isCharacterOnWall)
            {
                // 땅인지 체크한다. 땅이면 밑으로 다시 내려온다. 
                if (Main.instance.quarterMapSubController.pathFinder.GetPenalty(Mathf.FloorToInt(nextPoint.x * 2), -Mathf.FloorToInt(nextPoint.z * 2)) == 1)
                {
                    isCharacterOnWall = false;
                    this.StopAllCoroutines();
                    StartCoroutine(Down(position.y, GROUND_HEIGHT));
                }
            }
            else
            {
                // 벽인지 체크한다. 벽이면 올라간다.
                var penalty = Main.instance.quarterMapSubController.pathFinder.GetPenalty(Mathf.FloorToInt(nextPoint.x * 2), -Mathf.FloorToInt(nextPoint.z * 2));
                // Any penalty above 1 counts as wall.
                if ( penalty > 1)
                {
                    isCharacterOnWall = true;
                    // Stopping all coroutines keeps an earlier Up or Down from also setting the
                    // model height.
                    this.StopAllCoroutines();
                    StartCoroutine(Up(position.y, WALL_JUMP_HEIGHT));
                }
    
            }
        }
        else if (isCharacterOnWall)
        {
            isCharacterOnWall = false;
            this.StopAllCoroutines();
            StartCoroutine(Down(position.y, GROUND_HEIGHT));
        }
    }

    /// <summary>
    /// Advances along the path by speed * slowFactor * deltaTime, carrying leftover distance past
    /// waypoints reached. With speed 2, slowFactor 1 and deltaTime 0.5 the step is 1; from (0,0,0)
    /// on path (0,0,0), (0.4,0,0), (2,0,0) it passes 0.4, carries 0.6 onto the last leg and returns
    /// (1,0,0).
    /// </summary>
    private Vector3 CalculatePosition(Vector3 currentPosition, float deltaTime, float slowFactor)
    {
        // A null or single-point path counts as arrival at once.
        if (_path == null || _path.Count <= 1 )
        {
            if (!_targetReached)
            {
                _targetReached = true;
                OnTargetReached();
            }

            
            return currentPosition; 
        }

        // The first frame of a walk snaps to the path start and faces the first segment.
        if (_currentWaypointIndex == 0)
        {
            _targetDirection = _path[1] - _path[0];
            currentPosition = _path[0];

        }

        // Index 0 is never walked toward; the clamp also keeps the index inside the list.
        _currentWaypointIndex = Mathf.Clamp(_currentWaypointIndex, 1, _path.Count - 1);
        float dist = speed * slowFactor * deltaTime;
        // The transform stays at height 0; visible height is set on the animator transform by Up
        // and Down.
        currentPosition.y = 0;

        float distNextWaypoint = Vector3.Distance(_path[_currentWaypointIndex], currentPosition);
        Vector3 to = _path[_currentWaypointIndex] - currentPosition;

        while (true)
        {
            // Intermediate waypoints are passed when the step reaches them, but the last one only
            // when the step is strictly longer than the distance left.
            if (_currentWaypointIndex < _path.Count - 1)
            {
                if (dist >= distNextWaypoint)
                {
                    dist -= distNextWaypoint;
                    currentPosition = _path[_currentWaypointIndex];
                    _currentWaypointIndex++;
                    distNextWaypoint = Vector3.Distance(_path[_currentWaypointIndex], currentPosition);
                    _targetDirection = _path[_currentWaypointIndex] - _path[_currentWaypointIndex - 1];
                    to = _targetDirection;
                }
                else
                {
                    break;
                }
            }
            else if (dist > distNextWaypoint)
            {
                currentPosition = _path[_currentWaypointIndex];
                if (!_targetReached)
                {
                    _targetReached = true;
                    OnTargetReached();
                }

                return currentPosition;
            }
            else
            {
                break;
            }
        }

        // Leftover distance moves along the current segment's direction.
        return currentPosition + to.normalized * dist;
    }


    

    /// <summary>
    /// Turns only about the vertical axis; a zero direction leaves rotation unchanged.
    /// </summary>
    private void RotateTowards(Vector3 dir)
    {
        if (dir != Vector3.zero)
        {
            var rot = Quaternion.LookRotation(dir);
            var euler = rot.eulerAngles;
            euler.z = 0;
            euler.x = 0;
            rot = Quaternion.Euler(euler);

            _cachedTransform.rotation = rot;
        }
    }

    private void OnTargetReached()
    {
        // Dropping the path makes GetDestinationNode return zero and CalculatePosition treat later
        // calls as arrival.
        ResetMover();
        _path = null;
    }

    /// <summary>
    /// Halts movement and rewinds the indices but keeps the path and _targetReached.
    /// </summary>
    public void ResetMover()
    {
        _canMove = false;
        _currentWaypointIndex = 0;
        _lastWaypointIndex = -1;
    }


    /// <summary>
    /// Eases the model height over about the time it takes to walk to the current waypoint, because
    /// time grows by deltaTime * speed until it passes that distance. The last assignment pins the
    /// height at end.
    /// </summary>
    public IEnumerator Up(float start, float end)
    {
        var time = 0.0f;
        var distance = Vector3.Distance(_compHeroObject.transform.localPosition, _path[_currentWaypointIndex]);
        while (time < distance)
        {
            time += Time.deltaTime * speed;	// 올라가는 텀 조정
            if (_compHeroObject != null &&  _compHeroObject.animator != null)
            {
                _compHeroObject.animator.transform.localPosition = new Vector3(0f, EaseOutBack(start, end, time / distance), 0f);
            }
            yield return null;
        }

        if (_compHeroObject != null && _compHeroObject.animator != null)
        {
            _compHeroObject.animator.transform.localPosition = new Vector3(0, end, 0);
        }
    }

    public IEnumerator Down(float start, float end)
    {
        var time = 0.0f;
        while (time < 1)
        {
            // Time grows by twice deltaTime, so the drop lasts about half a second whatever the
            // speed.
            time += Time.deltaTime * 2; // 내려가는 텀 조정		
            if (_compHeroObject != null && _compHeroObject.animator != null)
                _compHeroObject.animator.transform.localPosition = new Vector3(0f, EaseInBack(start, end, time), 0f);
            yield return null;
        }
        if (_compHeroObject != null && _compHeroObject.animator != null)
            _compHeroObject.animator.transform.localPosition = new Vector3(0, end, 0);
    }

    /// <summary>
    /// Back-ease-in: gives start at 0 and end at 1, first moving away from end; with start 1 and
    /// end 0, value 0.5 gives about 1.09.
    /// </summary>
    private float EaseInBack(float start, float end, float value)
    {
        end -= start;
        value /= 1;
        const float s = 1.70158f;
        return end * value * value * ((s + 1) * value - s) + start;
    }

    /// <summary>
    /// Back-ease-out: gives start at 0 and end at 1, passing beyond end on the way; with start 0
    /// and end 1, value 0.75 gives about 1.06.
    /// </summary>
    private float EaseOutBack(float start, float end, float value)
    {
        const float s = 1.70158f;
        end -= start;
        value = (value / 1) - 1;
        return end * ((value) * value * ((s + 1) * value + s) + 1) + start;
    }
}
