/*
 * A Unity component that stands in for one troop and passes its targeting, movement, attack and
 * damage calls on to handler objects. Init builds those handlers from the troop's product and
 * resource tables and adds an animator component chosen by model type. It then decides the
 * attacker side from the game mode and builds a finite-state machine whose state graph depends on
 * the mode, the game mode and the troop type. Update runs the current state's Act every frame and
 * times out the temporary attack-interval boost set by Steampack. Passive-skill tinting is
 * reference-counted through PlayEffect and StopEffect.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Component.Interface;
using Player.Common.Interface;
using Player.Troop;
using Player.Troop.FSM;
using Player.Troop.Handler;
using Player.Bg;
using AssistantSystem;

public class CompTroopObject : MonoBehaviour, ICompAttackable, ICompFindTarget, ICompMovable, IRecordable, IDestructible
{
	protected Transform _transHpPos;
	/// <summary>
	/// The "hpposition" child found in Init. It is null when the troop's resource object has no
	/// such child.
	/// </summary>
	public Transform transHpPos { get { return _transHpPos; } }
	/// <summary>
	/// Falls back to the world origin when no "hpposition" child was found, so callers always get a
	/// position.
	/// </summary>
	public Vector3 hpPos { get { return _transHpPos != null ? _transHpPos.position : Vector3.zero; } }
	private BgObject _myBuildersHut;
	
	/// <summary>
	/// Setting a hut also copies its id into myBuildersHutId. Setting null keeps the previous id,
	/// so the id can outlive the reference.
	/// </summary>
	public BgObject myBuildersHut {
		get {
			return _myBuildersHut;
		}
		set {
			_myBuildersHut = value;
			if (_myBuildersHut != null) {
				this.myBuildersHutId = _myBuildersHut.id;
			}
		}
	}
	private const float PASSIVE_SKILL_EFFECT_TIME = 1f;
	/// <summary>
	/// Endpoints of the looping passive-skill tint in PlayEffect. They are brighter than the
	/// one-shot 0.25 to 0.6 tint that Init sets up.
	/// </summary>
	private readonly Vector3 PASSIVE_SKILL_EFFECT_FROM = new Vector3(0.3f, 0.3f, 0.3f);
	private readonly Vector3 PASSIVE_SKILL_EFFECT_TO = new Vector3(0.75f, 0.75f, 0.75f);

	public string myBuildersHutId { get; set; }
	public bool isRefreshBuilder = false;
	public BgObject targetWorkBgObject { get; set; }
	public enum ModeType { BUILD, ATTACK, VISIT, GUILD };
	/// <summary>
	/// Assigned only in Init. It selects the FSM family in InitFsm and decides whether a
	/// destruction handler exists.
	/// </summary>
	public ModeType mode { get; private set; }
	public bool fromBarrack { get; set; }
	public TroopObject troopObject { get; private set; }
	public TroopProductTable troopProductTable { get; private set; }
	public TroopResourceTable troopResourceTable { get; private set; }
	public ICompTroopAnimator compTroopAnimatorInterface { get; private set; }
	public Transform cachedTransform { get; private set; }
	public JSpriteVertexColorAnimator cachedVertexColorAnimator { get; private set; }
	public IDestructible targetObject { get; set; }
	public Vector3 targetPosition { get; set; }
	public bool IsMoveableTarget { get; set; }
	public IDestructible originalTarget { get; set; }

	/// <summary>
	/// True only for the ATTACK, ATTACK_MISSION, GUILD_ATTACK and TRAINING game modes. It reads the
	/// global game mode each time and ignores this troop's own mode.
	/// </summary>
	public bool isAttack {
		get {
			if (Main.instance.gameMode == Main.GameModeType.ATTACK || Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION
			|| Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK || Main.instance.gameMode == Main.GameModeType.TRAINING) {
				return true;
			} else {
				return false;
			}
		}
	}

	private int _numOfAttack = 0;
	/// <summary>
	/// The count can only grow, because the setter drops smaller values. For example, with the
	/// count at 3, assigning 2 leaves it at 3 and assigning 5 sets it to 5.
	/// </summary>
	public int numOfAttack {
		get {
			return _numOfAttack;
		}
		set {
			if (value >= _numOfAttack) {
				_numOfAttack = value;
			}
		}

	}

	public bool IsFreeze { get; set; }

	private AssistantSystem.FSM.Fsm<TroopTransitionType, TroopStateType> _fsm = null;
	public AssistantSystem.FSM.Fsm<TroopTransitionType, TroopStateType> fsm { get { return _fsm; } }

	public ICompFindTarget findTargetHandler { get; private set; }
	public TroopMoveHandler moveHandler { get; private set; }
	public ICompAttackable attackHandler { get; private set; }
	public IDestructible destructionHandler { get; private set; }

	public OnTargetReachedHandler onTargetReachedHandler = null;

	/// <summary>
	/// Must run before the troop is used, because every forwarding member below relies on the
	/// handlers and tables set here. Steps that read targetWorkBgObject or fromBarrack see only the
	/// values assigned before this call.
	/// </summary>
	public virtual void Init(TroopObject troopObject, ModeType mode, bool fromBarrack = false)
	{
		this.cachedTransform = base.transform;
		this.troopObject = troopObject;
		this.mode = mode;
		this.fromBarrack = fromBarrack;

		this.troopProductTable = troopObject.troopProductTable;
		this.troopResourceTable = troopObject.troopResourceTable;
		_transHpPos = troopObject.resourceGo.transform.FindChild("hpposition");
		IsFreeze = false;

		// The handlers are built before the FSM at the end of Init, because the states are
		// constructed with this component.
		InitFindTargetHandler();
		InitMoveHandler();
		InitAttackHandler();
		InitDestructionHandler();

		// Model types other than JSPRITE and NONE leave compTroopAnimatorInterface unassigned
		// before the Init call below.
		switch (troopResourceTable.modelType) {
		case ModelType.JSPRITE:
			compTroopAnimatorInterface = gameObject.AddComponent<CompTroopAnimatorJSprite>();
			break;
		case ModelType.NONE:
			compTroopAnimatorInterface = gameObject.AddComponent<CompTroopAnimatorNone>();
			break;
		}
		compTroopAnimatorInterface.Init(this);

		// Outside BUILD game mode, the troop gets a vertex-colour animator set to one 1-second
		// loop from 0.25 to 0.6 grey. It is disabled while configured and enabled at the end.
		// PlayEffect later reuses this animator.
		if (Main.instance.gameMode != Main.GameModeType.BUILD)
		{
			cachedVertexColorAnimator = base.gameObject.AddComponent<JSpriteVertexColorAnimator>();
			cachedVertexColorAnimator.enabled = false;
			cachedVertexColorAnimator.from = new Vector3(0.25f, 0.25f, 0.25f);
			cachedVertexColorAnimator.to = new Vector3(0.6f, 0.6f, 0.6f);
			cachedVertexColorAnimator.time = 1f;
			cachedVertexColorAnimator.loopCount = 1;
			cachedVertexColorAnimator.enabled = true;
		}


		// Hiding goes through isRenderer, which switches off every child renderer, inactive ones
		// included.
		if (troopObject.troopType != Player.Troop.TroopType.TROJANHORSE && Main.instance.gameMode == Main.GameModeType.BUILD)		// 목마가 아니면 보이지 않는다.
		{
			isRenderer = false;
		}

		// In attack-type game modes the local player's troops are attackers, and in other modes
		// the other side's are. REPLAY leaves _isAttacker as it was, which is false unless the
		// isAttacker setter changed it.
		switch (Main.instance.gameMode) {
			case Main.GameModeType.ATTACK:
			case Main.GameModeType.ATTACK_MISSION:
			case Main.GameModeType.TRAINING:
			case Main.GameModeType.GUILD_ATTACK:
				this._isAttacker = troopObject.isMine;
				break;
			case Main.GameModeType.REPLAY:
			break;
			default:
				this._isAttacker = !troopObject.isMine;
				break;
		}

		InitFsm();
	}

	/// <summary>
	/// Troops that attack neither air nor ground get the NONE finder. WALLBREAKER AI is checked
	/// before the ground/air split. Air targeting is chosen because the troop is not a ground
	/// troop, not because it attacks air.
	/// </summary>
	private void InitFindTargetHandler()
	{
		if (!troopObject.troopProductTable.isAttackAir && !troopObject.troopProductTable.isAttackGround) {
			findTargetHandler = FindTargetHandler.Create(troopObject, Player.Component.Interface.FindTargetHandlerType.NONE);
		} else {
			if (troopObject.troopProductTable.troopAiType == TroopAiType.WALLBREAKER) {
				findTargetHandler = FindTargetHandler.Create(troopObject, Player.Component.Interface.FindTargetHandlerType.WALLBREAKER);
			} else if (troopObject.troopProductTable.isGroundTroop) {
				findTargetHandler = FindTargetHandler.Create(troopObject, Player.Component.Interface.FindTargetHandlerType.GROUND);
			} else {
				findTargetHandler = FindTargetHandler.Create(troopObject, Player.Component.Interface.FindTargetHandlerType.AIR);
			}
		}
	}

	/// <summary>
	/// Every branch adds a TroopMoveHandler, so after Init moveHandler is never null. Only the
	/// handler type differs: NONE for TROJANHORSE, otherwise GROUND or AIR by isGroundTroop.
	/// </summary>
	private void InitMoveHandler()
	{
		if (troopObject.troopType == TroopType.TROJANHORSE) {
			moveHandler = gameObject.AddComponent<TroopMoveHandler>();
			moveHandler.Init(MoveHandlerType.NONE, troopObject);
		} else if (troopObject.troopProductTable.isGroundTroop) {
			moveHandler = gameObject.AddComponent<TroopMoveHandler>();
			moveHandler.Init(MoveHandlerType.GROUND, troopObject);
		} else {
			moveHandler = gameObject.AddComponent<TroopMoveHandler>();
			moveHandler.Init(MoveHandlerType.AIR, troopObject);
		}
	}

	/// <summary>
	/// Attacking troops get SPLASH_ATTACK only when isSplashAttack is set; otherwise they get
	/// SINGLE_ATTACK.
	/// </summary>
	private void InitAttackHandler()
	{
		if (!troopObject.troopProductTable.isAttackGround && !troopObject.troopProductTable.isAttackAir) {
			attackHandler = AttackHandler.Create(Player.Troop.Handler.AttackHandlerType.NONE, troopObject);
		} else if (!troopObject.troopProductTable.isSplashAttack) {
			attackHandler = AttackHandler.Create(Player.Troop.Handler.AttackHandlerType.SINGLE_ATTACK, troopObject);
		} else {
			attackHandler = AttackHandler.Create(Player.Troop.Handler.AttackHandlerType.SPLASH_ATTACK, troopObject);
		}
	}

	private void InitDestructionHandler()
	{
		// Only ATTACK-mode troops get a destruction handler. In the other modes, hp, maxHp,
		// progressHP, attackablePosition, isGroundType and isAlive have nothing to read, while
		// Damage, Destruct and OnTargeted do nothing.
		if (mode == ModeType.ATTACK) {
			destructionHandler = DestructionHandler.Create(Player.Troop.Handler.DestructionHandlerType.GHOST, troopObject);
		}
	}

	/// <summary>
	/// Adds a bonus when the current target is a BgObject of the troop's favourite category. The
	/// bonus is the table damage times damageMultiplier, added to troopObject.attackDamage, and the
	/// sum is truncated to int. Example: a table damage of 10 with multiplier 2 gives a bonus of
	/// 20; with troopObject.attackDamage 12 the result is 32.
	/// </summary>
	public int finalDamage {
		get {
			float extra = 0;
			if (targetObject != null) {
				if (targetObject is BgObject && troopObject.isFavoriteTargetBgCategoryExist) {
					if ((targetObject as BgObject).bgTargetCategory == troopObject.troopProductTable.favoriteTargetBgCategory) {
						extra += troopObject.troopProductTable.attackDamage * troopObject.troopProductTable.damageMultiplier;
					}
				}
			}
			return (int)(troopObject.attackDamage + extra);
		}
	}

	/// <summary>
	/// Only AIR is handled. Any other type leaves the current finder in place.
	/// </summary>
	public void ChangeFindHandler(Player.Component.Interface.FindTargetHandlerType type)
	{
		if (type == Player.Component.Interface.FindTargetHandlerType.AIR) {
			findTargetHandler = new AirTroopFindTarget(troopObject, type);
		}
	}
	// 타입별로 FSM 다르게 한다.
	private void InitFsm() {
		// BUILD, VISIT and GUILD troops all share the town-life FSM.
		if (mode == CompTroopObject.ModeType.BUILD || mode == CompTroopObject.ModeType.VISIT || mode == CompTroopObject.ModeType.GUILD) {
			InitBuildFsm();
		} else if (mode == CompTroopObject.ModeType.ATTACK) {
			// In defense game modes, troops owned by the local player's enemy get the active
			// attack graph and the rest defend passively. In other non-replay modes this is
			// reversed.
			if (Main.instance.gameMode == Main.GameModeType.DEFENSE || Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION) {
				// 수비자와 나의 유닛이 같을 때
				if (Main.instance.myPlayerDataManager.playerData.enemyPlayerData == troopObject.troopData.playerData) {
					InitAttackFsm();
				} else {
					InitPassiveDefenseFsm();
				}
			} else if (Main.instance.gameMode == Main.GameModeType.REPLAY) {
				InitPassiveDefenseReplayFsm();
			} else {
				if (Main.instance.myPlayerDataManager.playerData.enemyPlayerData == troopObject.troopData.playerData) {
					InitPassiveDefenseFsm();
				} else {
					InitAttackFsm();
				}
			}
		}
	}

	// 일반 진영 상태
	protected void InitBuildFsm() {
		// For builders, the current state is checked right after both states are added. A
		// transition is forced only when the machine is not already in the wanted state.
		_fsm = new AssistantSystem.FSM.Fsm<TroopTransitionType, TroopStateType>();

		switch (troopObject.troopType) {
		case TroopType.BUILDER:
			var workBgTarget = new Player.Troop.FSM.WorkBgTarget(this);
			workBgTarget.AddTransition(TroopTransitionType.FREE_BUILDER, TroopStateType.COMEBACK_BUILDERSHURT);
			_fsm.AddState(workBgTarget);

			var comebackBH = new Player.Troop.FSM.ComebackBuildersHurt(this);
			comebackBH.AddTransition(TroopTransitionType.WORK_BUILDER, TroopStateType.WORK_BG_TARGET);
			_fsm.AddState(comebackBH);

			// With a work target the builder is sent to work. Without one it is sent back to the
			// hut and its game object is deactivated.
			if (targetWorkBgObject != null) {
				if (_fsm.currentState.stateId != TroopStateType.WORK_BG_TARGET) {
					_fsm.PerformTransition(TroopTransitionType.WORK_BUILDER, true);
				}
			} else if (_fsm.currentState.stateId != TroopStateType.COMEBACK_BUILDERSHURT) {
				_fsm.PerformTransition(TroopTransitionType.FREE_BUILDER, true);
				this.gameObject.SetActive(false);
			}
			break;
		case TroopType.VILLAGER:
			var wanderInTown = new Player.Troop.FSM.WanderInTown(this);
			_fsm.AddState(wanderInTown);
			break;
		default:
			// Troops coming from the barrack first follow the armyship and switch to wandering on
			// REACHED_ARMYSHIP. The other troops only wander.
			if (fromBarrack) {
				var followArmyship = new Player.Troop.FSM.FollowArmyship(this);
				followArmyship.AddTransition(TroopTransitionType.REACHED_ARMYSHIP, TroopStateType.WANDER_IN_ARMYSHIP);
				_fsm.AddState(followArmyship);

				var wanderInArmyship = new Player.Troop.FSM.WanderInArmyship(this);
				_fsm.AddState(wanderInArmyship);
			} else {
				var wanderInArmyship = new Player.Troop.FSM.WanderInArmyship(this);
				_fsm.AddState(wanderInArmyship);
			}
			break;
		}
	}
	
	// 공격자 상태
	protected void InitAttackFsm() {
		// From every state except Idle, FREEZE and GAME_END lead to Idle. Idle leaves only on
		// LOST_TARGET, to FindTarget. LOST_TARGET while following or attacking goes to
		// WaitNextState, which returns to FindTarget after ENDED_WAITING_TIME.
		_fsm = new AssistantSystem.FSM.Fsm<TroopTransitionType, TroopStateType>();
		
		Player.Troop.FSM.Idle idle = new Player.Troop.FSM.Idle(this);
		idle.AddTransition (TroopTransitionType.LOST_TARGET, TroopStateType.FIND_TARGET);
		idle.AddTransition (TroopTransitionType.FOUND_TARGET, TroopStateType.IDLE);
		idle.AddTransition (TroopTransitionType.GAME_END, TroopStateType.IDLE);
		_fsm.AddState(idle);

		Player.Troop.FSM.FindTarget findTarget = new Player.Troop.FSM.FindTarget(this);
		findTarget.AddTransition (TroopTransitionType.FOUND_TARGET, TroopStateType.FOLLOW_TARGET);
		findTarget.AddTransition (TroopTransitionType.LOST_TARGET, TroopStateType.FIND_TARGET);
		findTarget.AddTransition (TroopTransitionType.FREEZE, TroopStateType.IDLE);
		findTarget.AddTransition (TroopTransitionType.GAME_END, TroopStateType.IDLE);
		// MOVE_TO_TRAP edges exist only in this graph, so MoveToTrap can move a troop only when it
		// was built by InitAttackFsm.
		findTarget.AddTransition (TroopTransitionType.MOVE_TO_TRAP, TroopStateType.MOVE_TO_POSITION);
		_fsm.AddState(findTarget);

		Player.Troop.FSM.WaitNextState waitNextState = new Player.Troop.FSM.WaitNextState(this);
		waitNextState.AddTransition (TroopTransitionType.ENDED_WAITING_TIME, TroopStateType.FIND_TARGET);
		waitNextState.AddTransition (TroopTransitionType.FREEZE, TroopStateType.IDLE);
		waitNextState.AddTransition (TroopTransitionType.GAME_END, TroopStateType.IDLE);
		waitNextState.AddTransition (TroopTransitionType.LOST_TARGET, TroopStateType.FIND_TARGET);
		waitNextState.AddTransition(TroopTransitionType.MOVE_TO_TRAP, TroopStateType.MOVE_TO_POSITION);
		_fsm.AddState(waitNextState);

		Player.Troop.FSM.FollowTarget followTarget = new Player.Troop.FSM.FollowTarget(this);
		followTarget.AddTransition (TroopTransitionType.REACHED_TARGET, TroopStateType.ATTACK_TARGET);
		followTarget.AddTransition(TroopTransitionType.LOST_TARGET, TroopStateType.WAIT_NEXT_STATE);
		followTarget.AddTransition (TroopTransitionType.FREEZE, TroopStateType.IDLE);
		followTarget.AddTransition (TroopTransitionType.GAME_END, TroopStateType.IDLE);
		followTarget.AddTransition (TroopTransitionType.MOVE_TO_TRAP, TroopStateType.MOVE_TO_POSITION);
		_fsm.AddState(followTarget);

		Player.Troop.FSM.AttackTarget attackTarget = new Player.Troop.FSM.AttackTarget(this);
		attackTarget.AddTransition (TroopTransitionType.LOST_TARGET, TroopStateType.WAIT_NEXT_STATE);
		attackTarget.AddTransition (TroopTransitionType.FREEZE, TroopStateType.IDLE);
		attackTarget.AddTransition (TroopTransitionType.GAME_END, TroopStateType.IDLE);
		attackTarget.AddTransition (TroopTransitionType.MOVE_TO_TRAP, TroopStateType.MOVE_TO_POSITION);
		_fsm.AddState(attackTarget);

		// Trap movement: reaching the position switches to MoveToPositionAttack. Losing that
		// target returns to MoveToPosition, and ENDED_TRAP_TIME hands control back through
		// WaitNextState.
		Player.Troop.FSM.MoveToPosition moveToPosition = new Player.Troop.FSM.MoveToPosition(this);
		moveToPosition.AddTransition(TroopTransitionType.ENDED_TRAP_TIME, TroopStateType.WAIT_NEXT_STATE);
		moveToPosition.AddTransition(TroopTransitionType.REACHED_TARGET, TroopStateType.MOVE_TO_POSITION_ATTACK);
		moveToPosition.AddTransition (TroopTransitionType.FREEZE, TroopStateType.IDLE);
		moveToPosition.AddTransition (TroopTransitionType.GAME_END, TroopStateType.IDLE);
		_fsm.AddState(moveToPosition);

		Player.Troop.FSM.MoveToPositionAttack moveToPositionAttack = new Player.Troop.FSM.MoveToPositionAttack(this);
		moveToPositionAttack.AddTransition(TroopTransitionType.ENDED_TRAP_TIME, TroopStateType.WAIT_NEXT_STATE);
		moveToPositionAttack.AddTransition(TroopTransitionType.LOST_TARGET, TroopStateType.MOVE_TO_POSITION);
		moveToPositionAttack.AddTransition (TroopTransitionType.FREEZE, TroopStateType.IDLE);
		moveToPositionAttack.AddTransition (TroopTransitionType.GAME_END, TroopStateType.IDLE);
		_fsm.AddState(moveToPositionAttack);

	}
	
	// 수비자 쪽일 경우
	protected void InitPassiveDefenseFsm() {
		_fsm = new AssistantSystem.FSM.Fsm<TroopTransitionType, TroopStateType>();

		switch (troopObject.troopType) {
		case TroopType.BUILDER:
			// A builder with no work target is forced into COMEBACK_TOWNHALL, unless the machine
			// is already there.
			var comebackTownHall = new Player.Troop.FSM.ComebackTownHall(this);
			comebackTownHall.AddTransition(TroopTransitionType.WORK_BUILDER, TroopStateType.WORK_BG_TARGET);
			_fsm.AddState(comebackTownHall);

			var workBgTarget = new Player.Troop.FSM.WorkBgTarget(this);
			workBgTarget.AddTransition(TroopTransitionType.EVACUATE, TroopStateType.COMEBACK_TOWNHALL);
			_fsm.AddState(workBgTarget);

			if (targetWorkBgObject == null) {
				if (_fsm.currentState.stateId != TroopStateType.COMEBACK_TOWNHALL) {
					_fsm.PerformTransition(TroopTransitionType.EVACUATE, true);
				}
			}
			break;
		// Villagers wander until EVACUATE sends them to the town hall. That state has no outgoing
		// transitions here.
		case TroopType.VILLAGER:
			var wanderInTown = new Player.Troop.FSM.WanderInTown(this);
			wanderInTown.AddTransition(TroopTransitionType.EVACUATE, TroopStateType.COMEBACK_TOWNHALL);
			_fsm.AddState(wanderInTown);

			var comebackTownHall_2 = new Player.Troop.FSM.ComebackTownHall(this);
			_fsm.AddState(comebackTownHall_2);
			break;
		default: 
			_fsm = new AssistantSystem.FSM.Fsm<TroopTransitionType, TroopStateType>();
			
			// The same target-seeking graph as InitAttackFsm, but without the trap states, so
			// MOVE_TO_TRAP has no effect here.
			Player.Troop.FSM.Idle idle = new Player.Troop.FSM.Idle(this);
			idle.AddTransition(TroopTransitionType.LOST_TARGET, TroopStateType.FIND_TARGET);		// 죽인 효과가 이쪽으로 전이시킨다.
			idle.AddTransition(TroopTransitionType.FOUND_TARGET, TroopStateType.IDLE);			// 공격 유닛이 어딘가 인식되면 IDLE 에서 기다린다.
			idle.AddTransition(TroopTransitionType.GAME_END, TroopStateType.IDLE);
			_fsm.AddState(idle);
			
			Player.Troop.FSM.FindTarget findTarget = new Player.Troop.FSM.FindTarget(this);
			findTarget.AddTransition (TroopTransitionType.FOUND_TARGET, TroopStateType.FOLLOW_TARGET);
			findTarget.AddTransition (TroopTransitionType.LOST_TARGET, TroopStateType.FIND_TARGET);
			findTarget.AddTransition (TroopTransitionType.FREEZE, TroopStateType.IDLE);
			findTarget.AddTransition (TroopTransitionType.GAME_END, TroopStateType.IDLE);
			_fsm.AddState(findTarget);

			Player.Troop.FSM.WaitNextState waitNextState = new Player.Troop.FSM.WaitNextState(this);
			waitNextState.AddTransition (TroopTransitionType.ENDED_WAITING_TIME, TroopStateType.FIND_TARGET);
			waitNextState.AddTransition (TroopTransitionType.FREEZE, TroopStateType.IDLE);
			waitNextState.AddTransition (TroopTransitionType.GAME_END, TroopStateType.IDLE);
			waitNextState.AddTransition (TroopTransitionType.LOST_TARGET, TroopStateType.FIND_TARGET);
			_fsm.AddState(waitNextState);
			
			Player.Troop.FSM.FollowTarget followTarget = new Player.Troop.FSM.FollowTarget(this);
			followTarget.AddTransition (TroopTransitionType.REACHED_TARGET, TroopStateType.ATTACK_TARGET);
			followTarget.AddTransition(TroopTransitionType.LOST_TARGET, TroopStateType.WAIT_NEXT_STATE);
			followTarget.AddTransition (TroopTransitionType.FREEZE, TroopStateType.IDLE);
			followTarget.AddTransition (TroopTransitionType.GAME_END, TroopStateType.IDLE);
			_fsm.AddState(followTarget);
			
			Player.Troop.FSM.AttackTarget attackTarget = new Player.Troop.FSM.AttackTarget(this);
			attackTarget.AddTransition (TroopTransitionType.LOST_TARGET, TroopStateType.WAIT_NEXT_STATE);
			attackTarget.AddTransition (TroopTransitionType.FREEZE, TroopStateType.IDLE);
			attackTarget.AddTransition (TroopTransitionType.GAME_END, TroopStateType.IDLE);
			_fsm.AddState(attackTarget);
			break;
		}
	}

	// 수비자 상태
	protected void InitPassiveDefenseReplayFsm() {
		// There is no FindTarget or WaitNextState in the replay graph. FOUND_TARGET and
		// REPLAY_ATTACK move between following and attacking, and LOST_TARGET, FREEZE and GAME_END
		// settle in Idle.
		_fsm = new AssistantSystem.FSM.Fsm<TroopTransitionType, TroopStateType>();
		
		Player.Troop.FSM.FollowTarget followTarget = new Player.Troop.FSM.FollowTarget(this);
		followTarget.AddTransition (TroopTransitionType.REACHED_TARGET, TroopStateType.IDLE);
		followTarget.AddTransition(TroopTransitionType.LOST_TARGET, TroopStateType.IDLE);
		followTarget.AddTransition (TroopTransitionType.FREEZE, TroopStateType.IDLE);
		followTarget.AddTransition (TroopTransitionType.GAME_END, TroopStateType.IDLE);
		followTarget.AddTransition(TroopTransitionType.REPLAY_ATTACK, TroopStateType.ATTACK_TARGET);
		followTarget.AddTransition(TroopTransitionType.FOUND_TARGET, TroopStateType.FOLLOW_TARGET);
		_fsm.AddState(followTarget);
		
		Player.Troop.FSM.AttackTarget attackTarget = new Player.Troop.FSM.AttackTarget(this);
		attackTarget.AddTransition (TroopTransitionType.LOST_TARGET, TroopStateType.IDLE);
		attackTarget.AddTransition (TroopTransitionType.FREEZE, TroopStateType.IDLE);
		attackTarget.AddTransition (TroopTransitionType.GAME_END, TroopStateType.IDLE);
		attackTarget.AddTransition(TroopTransitionType.FOUND_TARGET, TroopStateType.FOLLOW_TARGET);
		attackTarget.AddTransition(TroopTransitionType.REPLAY_ATTACK, TroopStateType.ATTACK_TARGET);
		_fsm.AddState(attackTarget);

		Player.Troop.FSM.Idle idle = new Player.Troop.FSM.Idle(this);
		idle.AddTransition(TroopTransitionType.LOST_TARGET, TroopStateType.IDLE);
		idle.AddTransition(TroopTransitionType.GAME_END, TroopStateType.IDLE);
		idle.AddTransition(TroopTransitionType.FOUND_TARGET, TroopStateType.FOLLOW_TARGET);
		idle.AddTransition(TroopTransitionType.REPLAY_ATTACK, TroopStateType.ATTACK_TARGET);
		_fsm.AddState(idle);
	}

	/// <summary>
	/// The targeting members below do nothing, or return the origin, when no finder exists.
	/// </summary>
	public void SearchTarget(Vector3 position, float searchRange, Player.Component.Interface.FindTargetCompleteEvent findTargetCompleteEvent)
	{
		if (findTargetHandler != null) {
			findTargetHandler.SearchTarget(position, searchRange, findTargetCompleteEvent);
		}
	}

	public void SetTarget(IDestructible target)
	{
		if (findTargetHandler != null) {
			findTargetHandler.SetTarget(target);
		}
	}

	public void SetTargetByPosition(Vector3 targetPosition)
	{
		if (findTargetHandler != null) {
			findTargetHandler.SetTargetByPosition(targetPosition);
		}
	}

	public Vector3 GetTargetPosition()
	{
		if (findTargetHandler != null) {
			return findTargetHandler.GetTargetPosition();
		}
		return new Vector3(0,0,0);
	}
	
	/// <summary>
	/// Returns -1 when moveHandler is null. Otherwise the result comes from the find-target
	/// handler's path search.
	/// </summary>
	public int FindPath(AI.PathFinder.FindPathFinished findPathComplete, bool ignoreWall, int DestinationRadius = -1)
	{
		if (moveHandler != null) {
			return findTargetHandler.FindPath(findPathComplete, ignoreWall, DestinationRadius);
		}
		return -1;
	}

	public Vector3 GetMoveDirection()
	{
		if (moveHandler != null) {
			return moveHandler.GetMoveDirection();
		}
		return Vector3.zero;
	}

	public void InitMove()
	{
		if (moveHandler != null) {
			moveHandler.InitMove();
		}
	}

	public void Move()
	{
		if (moveHandler != null) {
			moveHandler.Move();
		}
	}

	public void Stop()
	{
		if (moveHandler != null) {
			moveHandler.Stop ();
		}
	}

	public bool IsReachedDestination() {
		if (moveHandler != null) {
			return moveHandler.IsReachedDestination();
		}
		return false;
	}

	public bool IsMoving()
	{
		if (moveHandler != null) {
			return moveHandler.IsMoving();
		}
		return false;
	}

	public void SetSpeed(float speed)
	{
		if (moveHandler != null) {
			moveHandler.SetSpeed(speed);
		}
	}

	/// <summary>
	/// -1 marks the case where there is no move handler.
	/// </summary>
	public float GetSpeed()
	{
		if (moveHandler != null) {
			return moveHandler.GetSpeed();
		}
		return -1;
	}
	
	/// <summary>
	/// p refers to the same list as path, so the handler receives the caller's list itself.
	/// </summary>
	public void ForcePath(List<Vector3> path)
	{
		if (moveHandler != null) {
			List<Vector3> p = path;
			moveHandler.ForcePath(p);
		}
	}
	
	public Vector3 GetDestinationNode()
	{
		if (moveHandler != null) {
			return moveHandler.GetDestinationNode();
		}
		return Vector3.zero;
	}

	public void SetPath(List<Vector3> path)
	{
		if (moveHandler != null) {
			moveHandler.SetPath(path);
		}
	}

	public void CleanUp()
	{
		if (moveHandler != null) {
			moveHandler.CleanUp();
		}
	}
	
	protected bool _isAttacker = false;
	public bool isAttacker {
		get {
			return _isAttacker;
		}
		set {
			_isAttacker = value;
		}
	}

	/// <summary>
	/// Frozen troops skip attacking. CancelAttack below is not gated by IsFreeze.
	/// </summary>
	public void Attack()
	{
		if (IsFreeze) return;
		if (attackHandler != null) {
			attackHandler.Attack();
		}
	}

	public void CancelAttack()
	{
		if (attackHandler != null) {
			attackHandler.CancelAttack();
		}
	}

	public string id { get { return troopObject.id; } }
	public string typeName {
		get {
			return troopObject.troopType.ToString();
		}
	}

	/// <summary>
	/// These members read destructionHandler with no null check, so they assume the troop was
	/// initialised in ATTACK mode.
	/// </summary>
	public int hp {
		get {
			return destructionHandler.hp;
		}
		set {
			destructionHandler.hp = value;
		}
	}

	public int maxHp {
		get {
			return destructionHandler.maxHp;
		}
	}

	public float progressHP {
		get {
			return destructionHandler.progressHP;
		}
	}

	public Vector3 attackablePosition {
		get {
			return destructionHandler.attackablePosition;
		}
	}
	
	public bool isGroundType {
		get {
			return destructionHandler.isGroundType;
		}
	}

	public bool isAlive {
		get {
			return destructionHandler.isAlive;
		}
		set {
			destructionHandler.isAlive = value;
		}
	}

	/// <summary>
	/// Returns false when there is no destruction handler, as for troops outside ATTACK mode.
	/// </summary>
	public bool Damage(int damage, Vector3 attackDirection, object attacker)
	{
		if (destructionHandler != null) { 
			return destructionHandler.Damage(damage, attackDirection, attacker);
		}
		return false;
	}
	
	public void Destruct()
	{
		if (destructionHandler != null) {
			destructionHandler.Destruct();
		}
	}

	public void OnTargeted()
	{
		if (destructionHandler != null) {
			destructionHandler.OnTargeted();
		}
	}

	// update function
	void Update()
	{
		// Only the current state acts each frame. States change through the transitions registered
		// in the Init*Fsm methods.
		if (_fsm != null) {
			var state = _fsm.currentState;
			if (state != null) {
				state.Act();
			}
		}

		// The boost ends once the accumulated time exceeds 2 seconds. The ATTACK_TARGET state's
		// withdraw rate is then reset to 0. Example: at 0.5 s per frame, the total reaches 2.0
		// after four frames, which is not yet over the limit, so the fifth frame at 2.5 ends it.
		if (_isSteampack) {
			_accSteampackTime += Time.deltaTime;
			if (_accSteampackTime > _lifeTimeSteampack) {
				_isSteampack = false;
				(_fsm.GetState(TroopStateType.ATTACK_TARGET) as Player.Troop.FSM.AttackTarget).attackIntervalWithdrawRate = 0;
			}
		}
	}
	
	void OnEnable()
	{
		// fsm is null until InitFsm runs, so enabling before Init does nothing. Later enables
		// reset every state.
		if (fsm != null) {
			fsm.InitAllStates();
		}
	}

	void OnDestroy()
	{
		// Drops the references to tables, targets, the animator and the FSM when the component is
		// destroyed.
		_transHpPos = null;
		_myBuildersHut = null;
		targetWorkBgObject = null;
		troopObject = null;
		troopProductTable = null;
		troopResourceTable = null;
		compTroopAnimatorInterface = null;
		cachedTransform = null;
		cachedVertexColorAnimator = null;
		targetObject = null;
		originalTarget = null;
		_fsm = null;
	}

	private bool _isSteampack = false;
	private float _lifeTimeSteampack = 2f;
	private float _accSteampackTime = 0f;
	public bool isSteampack { get { return _isSteampack; } }

	/// <summary>
	/// Calling again while active restarts the 2-second timer and overwrites the rate. It goes
	/// through the ATTACK_TARGET state, so the FSM must contain that state.
	/// </summary>
	public void Steampack(float intervalWithdrawRate)
	{
		_isSteampack = true;
		_accSteampackTime = 0f;
		(_fsm.GetState(TroopStateType.ATTACK_TARGET) as Player.Troop.FSM.AttackTarget).attackIntervalWithdrawRate = intervalWithdrawRate;
	}

	/// <summary>
	/// The setter enables or disables every Renderer under this object, inactive children included.
	/// It affects only the renderers that exist at the time of the call.
	/// </summary>
	private bool _isRenderer = false;
	public bool isRenderer {
		get {
			return _isRenderer;
		}
		set {
			_isRenderer = value;
			Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
			foreach (Renderer renderer in renderers) {
				renderer.enabled = value;
			}
		}
	}

	/// <summary>
	/// Counts the passive skills that are currently asking for the tint. Only the 0-to-1 and 1-to-0
	/// changes touch the animator.
	/// </summary>
	private int _refCountForPassiveSkill = 0;

	/// <summary>
	/// The first caller starts an endless loop (loopCount -1) from 0.3 to 0.75. Nested calls only
	/// raise the count. For example, two skills calling PlayEffect give 2, and one StopEffect
	/// leaves the tint running at 1. Without an animator, as in BUILD game mode, only the count
	/// changes.
	/// </summary>
	public void PlayEffect()
	{
		if (_refCountForPassiveSkill == 0 && cachedVertexColorAnimator != null) {
			cachedVertexColorAnimator.from = PASSIVE_SKILL_EFFECT_FROM;
			cachedVertexColorAnimator.to = PASSIVE_SKILL_EFFECT_TO;
			cachedVertexColorAnimator.time = 1f;
			cachedVertexColorAnimator.loopCount = -1;
			cachedVertexColorAnimator.enabled = true;
		}
		++_refCountForPassiveSkill;
	}
	
	/// <summary>
	/// The tint stops only when the count returns to exactly 0, so each PlayEffect needs a matching
	/// call here.
	/// </summary>
	public void StopEffect()
	{
		--_refCountForPassiveSkill;
		if (_refCountForPassiveSkill == 0 && cachedVertexColorAnimator != null) {
			cachedVertexColorAnimator.enabled = false;
		}
	}

	/// <summary>
	/// Changes only the animator's playback speed. The attack interval inside the FSM is untouched.
	/// </summary>
	public void SetAttackSpeedIncreaseRate(float increaseRate)
	{
		if (compTroopAnimatorInterface != null) {
			compTroopAnimatorInterface.SetAnimationSpeed(increaseRate);
		}
	}

	public delegate void OnTargetReachedHandler(CompTroopObject troopObject);
	/// <summary>
	/// Stops current movement and retargets to the position. It stores the callback in
	/// onTargetReachedHandler and forces MOVE_TO_TRAP. It returns early only when there is no
	/// finder.
	/// </summary>
	public void MoveToTrap(Vector3 targetPosition, OnTargetReachedHandler onReachedTargetHandler)
	{
		if (findTargetHandler == null) return;
		
		moveHandler.Stop ();
		findTargetHandler.SetTargetByPosition(targetPosition);
		onTargetReachedHandler = onReachedTargetHandler;
		fsm.PerformTransition(TroopTransitionType.MOVE_TO_TRAP, true);
	}
}
