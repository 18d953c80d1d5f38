/*
 * Runs one troop GameObject in the game. Init reads the troop's data tables and the global game
 * mode, then picks find-target, move, attack and destruction handlers and an animator, and builds
 * a finite-state machine whose states and transitions depend on mode and side. Each frame
 * UpdateMono runs the current state's Act and times out the steampack boost. Most public members
 * forward to one of the four handlers and fall back to a fixed value when that handler is null, so
 * the states can call this component the same way in every mode. Init must run first, since the
 * tables, handlers and fsm are first set there.
 */
namespace Player.Component {
	using UnityEngine;

	/// <summary>
	/// Implements the attackable, target-finding, movable, recordable and destructible interfaces
	/// itself, mostly by forwarding to the handler objects in findTargetHandler, moveHandler,
	/// attackHandler and destructionHandler.
	/// </summary>
	public class CompTroopObject : RenriVo.Base.MonoController, Interface.ICompAttackable, Interface.ICompFindTarget, Interface.ICompMovable, Common.Interface.IRecordable, Common.Interface.IDestructible {
		/// <summary>
		/// The order of steps matters: mode, fromBarrack and the tables are stored first because
		/// the handler builders and the fsm builders read them, and the fsm is built last.
		/// fromBarrack only affects the build-mode fsm.
		/// </summary>
		public virtual void Init(Troop.TroopObject troopObject, ModeType mode, bool fromBarrack = false)
		{
			cachedTransform = transform;

			this.troopObject = troopObject;
			this.mode = mode;
			this.fromBarrack = fromBarrack;

			this.troopProductTable = troopObject.troopProductTable;
			this.troopResourceTable = troopObject.troopResourceTable;

			// Looks up the child named hpposition under the resource object; if there is none,
			// _transHpPos stays null, hpPos returns the origin and the trap effect methods do
			// nothing.
			this._transHpPos = troopObject.resourceGo.transform.FindChild("hpposition");
			this.IsFreeze = false;
			this.orgScale = transform.localScale;

			// Handlers come from the troop data. Find-target and attack depend on the attack flags
			// and AI type. Movement depends on mode and on ground or air. A destruction handler
			// exists only in ATTACK mode.
			InitFindTargetHandler();
			InitMoveHandler();
			InitAttackHandler();
			InitDestructionHandler();

			// Create Animator
			switch(this.troopResourceTable.modelType) {
			case Troop.ModelType.JSPRITE:
				this.compTroopAnimatorInterface = gameObject.AddComponent<CompTroopAnimatorJSprite>();
				break;

			case Troop.ModelType.NONE:
				this.compTroopAnimatorInterface = gameObject.AddComponent<CompTroopAnimatorNone>();
				break;
			}
			this.compTroopAnimatorInterface.Init(this);

			// Outside BUILD mode, a vertex color animator is added and started as one pulse
			// lasting PASSIVE_SKILL_EFFECT_TIME seconds. The same component is reused later by
			// PlayFlickerEffect, PlayInvisibleEffect and StopEffect. In BUILD mode it stays null,
			// so those methods only change the reference count.
			if(RenriVo.Controller.Main.instance.gameMode != RenriVo.Controller.Main.GameModeType.BUILD) {
				this.cachedVertexColorAnimator = gameObject.AddComponent<Utilities.JSpriteVertexColorAnimator>();
				this.cachedVertexColorAnimator.enabled = false;
				this.cachedVertexColorAnimator.from = new Vector4(0.25f, 0.25f, 0.25f, 1.0f);
				this.cachedVertexColorAnimator.to = new Vector4(0.6f, 0.6f, 0.6f, 1.0f);
				this.cachedVertexColorAnimator.time = PASSIVE_SKILL_EFFECT_TIME;
				this.cachedVertexColorAnimator.loopCount = 1;
				this.cachedVertexColorAnimator.enabled = true;
			}

			// In BUILD mode every troop except the Trojan horse is hidden through the isRenderer
			// setter, which disables all child renderers.
			if(this.troopObject.troopType != Troop.TroopType.TROJANHORSE && RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.BUILD) {
				this.isRenderer = false;
			}

			// 공격측인지 방어측인지 판단
			switch(RenriVo.Controller.Main.instance.gameMode) {
			case RenriVo.Controller.Main.GameModeType.TRAINING:
			case RenriVo.Controller.Main.GameModeType.ATTACK:
			case RenriVo.Controller.Main.GameModeType.ATTACK_MISSION:
			case RenriVo.Controller.Main.GameModeType.GUILD_ATTACK:
			case RenriVo.Controller.Main.GameModeType.HADES_MISSION:
				this.isAttacker = this.troopObject.isMine;
				break;

			case RenriVo.Controller.Main.GameModeType.REPLAY:
				// fsm에서 리플레이 데이터에 따라 isAttacker 설정
				break;

			default:
				this.isAttacker = !this.troopObject.isMine;
				break;
			}
			
			// Troops flagged isStampedingBombFsm get a small two-state fsm. All others get an fsm
			// chosen by ModeType and game mode in InitFsm.
			if(this.troopObject.isStampedingBombFsm) {
				InitStampedingBombFsm();
			} else {
				InitFsm();
			}
		}

		/// <summary>
		/// A troop that can hit neither air nor ground gets the NONE finder. Otherwise the AI type
		/// is checked before the movement type: SLIME, then WALLBREAKER, then GROUND or AIR by
		/// isGroundTroop. The last two checks cover both boolean values, so one of them always
		/// assigns.
		/// </summary>
		void InitFindTargetHandler()
		{
			if(troopObject.troopProductTable.isAttackAir == false && troopObject.troopProductTable.isAttackGround == false) {
				findTargetHandler = Troop.Handler.FindTargetHandler.Create(troopObject, Interface.FindTargetHandlerType.NONE);
			} else {
				// data의 care type에 따라 Generic하게 생성할 경우 호출되지 않는 Constructor는 IL2CPP에서 Code Stripping 문제가 발생할 수 있으므로...
				// FindTargetHandler.Create()의 Type을 인자로 넣는 형태로 고쳤음
				if(troopObject.troopProductTable.troopAiType == Troop.TroopAiType.SLIME) {
					findTargetHandler = Troop.Handler.FindTargetHandler.Create(troopObject, Interface.FindTargetHandlerType.SLIME);
				} else if(troopObject.troopProductTable.troopAiType == Troop.TroopAiType.WALLBREAKER) {
					findTargetHandler = Troop.Handler.FindTargetHandler.Create(troopObject, Interface.FindTargetHandlerType.WALLBREAKER);
				} else if(troopObject.troopProductTable.isGroundTroop == true) {
					findTargetHandler = Troop.Handler.FindTargetHandler.Create(troopObject, Interface.FindTargetHandlerType.GROUND);
				} else if(troopObject.troopProductTable.isGroundTroop == false) {
					findTargetHandler = Troop.Handler.FindTargetHandler.Create(troopObject, Interface.FindTargetHandlerType.AIR);
				}
			}
		}

		/// <summary>
		/// The first matching rule wins: bomb-fsm troops move as GROUND, HADES_MISSION uses
		/// HadesMoveHandler with NONE, the Trojan horse gets a NONE-type TroopMoveHandler, and the
		/// rest go by isGroundTroop. Unlike the other handlers, the move handler is a component
		/// added to this GameObject, so it is destroyed along with it.
		/// </summary>
		void InitMoveHandler()
		{
			if(this.troopObject.isStampedingBombFsm) {
				var handler = gameObject.AddComponent< Troop.Handler.TroopMoveHandler >();
				handler.Init(Troop.Handler.MoveHandlerType.GROUND, this.troopObject);
				moveHandler = handler;
			} else if(RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.HADES_MISSION) {
				var handler = gameObject.AddComponent<Troop.Handler.HadesMoveHandler>();
				handler.Init(Troop.Handler.MoveHandlerType.NONE, this.troopObject);
				moveHandler = handler;
			} else if(troopObject.troopType == Troop.TroopType.TROJANHORSE) {
				var handler = gameObject.AddComponent<Troop.Handler.TroopMoveHandler>();
				handler.Init(Troop.Handler.MoveHandlerType.NONE, this.troopObject);
				moveHandler = handler;
			} else if(troopObject.troopProductTable.isGroundTroop == true) {
				var handler = gameObject.AddComponent< Troop.Handler.TroopMoveHandler >();
				handler.Init(Troop.Handler.MoveHandlerType.GROUND, this.troopObject);
				moveHandler = handler;
			} else {
				var handler = gameObject.AddComponent< Troop.Handler.TroopMoveHandler >();
				handler.Init(Troop.Handler.MoveHandlerType.AIR, this.troopObject);
				moveHandler = handler;
			}
		}

		/// <summary>
		/// Checked in order: no attack flags gives NONE, a TroopObjectSlime instance gives
		/// SLIME_ATTACK, and a positive chainRange gives CHAIN_ATTACK whatever isSplashAttack says.
		/// Only after that does isSplashAttack choose SPLASH or SINGLE. Example: chainRange 1.5
		/// with isSplashAttack true yields CHAIN_ATTACK.
		/// </summary>
		void InitAttackHandler()
		{
			if(this.troopObject.troopProductTable.isAttackGround == false && this.troopObject.troopProductTable.isAttackAir == false) {
				attackHandler = Troop.Handler.AttackHandler.Create(Troop.Handler.AttackHandlerType.NONE, troopObject);
			} else if(this.troopObject is Troop.TroopObjectSlime) {
				attackHandler = Troop.Handler.AttackHandler.Create(Troop.Handler.AttackHandlerType.SLIME_ATTACK, troopObject);
			} else if(this.troopObject.troopProductTable.chainRange > 0.0f) {
				attackHandler = Troop.Handler.AttackHandler.Create(Troop.Handler.AttackHandlerType.CHAIN_ATTACK, troopObject);
			} else if(this.troopObject.troopProductTable.isSplashAttack == false) {
				attackHandler = Troop.Handler.AttackHandler.Create(Troop.Handler.AttackHandlerType.SINGLE_ATTACK, troopObject);
			} else if(this.troopObject.troopProductTable.isSplashAttack == true) {
				attackHandler = Troop.Handler.AttackHandler.Create(Troop.Handler.AttackHandlerType.SPLASH_ATTACK, troopObject);
			}
		}

		/// <summary>
		/// Only ATTACK mode gets a GHOST destruction handler. In BUILD, VISIT and GUILD it stays
		/// null, so Damage returns false, attackablePosition returns the origin and isGroundType
		/// returns true. The properties without a null check, such as hp and isAlive, read the
		/// handler directly.
		/// </summary>
		void InitDestructionHandler()
		{
			if(this.mode == ModeType.ATTACK) {
				destructionHandler = Troop.Handler.DestructionHandler.Create(Troop.Handler.DestructionHandlerType.GHOST, troopObject);
			}
		}

		/// <summary>
		/// Replaces the finder with a new AirTroopFindTarget only when type is AIR; any other type
		/// leaves findTargetHandler unchanged.
		/// </summary>
		public void ChangeFindHandler(Interface.FindTargetHandlerType type)
		{
			if(type == Interface.FindTargetHandlerType.AIR) {
				findTargetHandler = new Troop.Handler.AirTroopFindTarget(troopObject, type);
			}
		}

		/// <summary>
		/// Builds the fsm for bomb troops: LOST_TARGET sends Idle into MOVE_STRAIGHT_ATTACK, and
		/// reaching the target or GAME_END returns to Idle. There are no search or follow states.
		/// </summary>
		void InitStampedingBombFsm()
		{
			this._fsm = new RenriVo.AssistantSystem.FSM.Fsm<Troop.FSM.TroopTransitionType, Troop.FSM.TroopStateType>();

			var idle = new Troop.FSM.Idle(this);
			idle.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.MOVE_STRAIGHT_ATTACK);
			idle.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			this._fsm.AddState(idle);

			var moveStraightTarget = new Troop.FSM.MoveStraightAttack(this);
			moveStraightTarget.AddTransition(Troop.FSM.TroopTransitionType.REACHED_TARGET, Troop.FSM.TroopStateType.IDLE);
			moveStraightTarget.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			this._fsm.AddState(moveStraightTarget);
		}

		/// <summary>
		/// BUILD, VISIT and GUILD share the build fsm. In ATTACK mode, the side comes from
		/// comparing the troop owner with the local player's enemy data. During DEFENSE or
		/// DEFENSE_MISSION the enemy's troops get the attack fsm and the local troops defend. In
		/// the remaining game modes it is the other way round. REPLAY and HADES_MISSION get their
		/// own fsm whoever owns the troop.
		/// </summary>
		void InitFsm()
		{
			if(this.mode == ModeType.BUILD || this.mode == ModeType.VISIT || this.mode == ModeType.GUILD) {
				InitBuildFsm();
			} else if(this.mode == ModeType.ATTACK) {
				if(RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.DEFENSE || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.DEFENSE_MISSION) {
					if(RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.enemyPlayerData == troopObject.troopData.playerData) {
						InitAttackFsm();
					} else {
						InitPassiveDefenseFsm();
					}
				} else if(RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.REPLAY) {
					InitPassiveDefenseReplayFsm();
				} else if(RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.HADES_MISSION) {
					InitHadesFsm();
				} else {
					if(RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.enemyPlayerData == troopObject.troopData.playerData) {
						InitPassiveDefenseFsm();
					} else {
						InitAttackFsm();
					}
				}
			}
		}

		/// <summary>
		/// Builders alternate between working at targetWorkBgObject and returning to the builder
		/// hut. After both states are added, the fsm is forced into the state that matches whether
		/// a work target is set. Villagers only wander in town. Other troops that come from a
		/// barrack follow to the army ship and then wander there; the rest wander there straight
		/// away.
		/// </summary>
		protected void InitBuildFsm()
		{
			this._fsm = new global::RenriVo.AssistantSystem.FSM.Fsm<Troop.FSM.TroopTransitionType, Troop.FSM.TroopStateType>();

			if(this.troopObject.troopType == Troop.TroopType.BUILDER) {
				var workBgTarget = new Troop.FSM.WorkBgTarget(this);
				workBgTarget.AddTransition(Troop.FSM.TroopTransitionType.FREE_BUILDER, Troop.FSM.TroopStateType.COMEBACK_BUILDERSHURT);
				this._fsm.AddState(workBgTarget);

				var comebackBuildersHut = new Troop.FSM.ComebackBuildersHurt(this);
				comebackBuildersHut.AddTransition(Troop.FSM.TroopTransitionType.WORK_BUILDER, Troop.FSM.TroopStateType.WORK_BG_TARGET);
				this._fsm.AddState(comebackBuildersHut);

				if(this.targetWorkBgObject != null) {
					// The current-state check skips the transition when the fsm is already in the
					// wanted state.
					if(this._fsm.currentState.stateId != Troop.FSM.TroopStateType.WORK_BG_TARGET) {
						this._fsm.PerformTransition(Troop.FSM.TroopTransitionType.WORK_BUILDER, true);
					}
				} else {
					if(this._fsm.currentState.stateId != Troop.FSM.TroopStateType.COMEBACK_BUILDERSHURT) {
						this._fsm.PerformTransition(Troop.FSM.TroopTransitionType.FREE_BUILDER, true);
						// An idle builder's object is hidden; activating it again fires OnEnable,
						// which calls InitAllStates.
						gameObject.SetActive(false);
					}
				}
			} else if(this.troopObject.troopType == Troop.TroopType.VILLAGER) {
				var wanderInTown = new Troop.FSM.WanderInTown(this);
				this._fsm.AddState(wanderInTown);
			} else {
				if(this.fromBarrack) {
					var followArmyship = new Troop.FSM.FollowArmyship(this);
					followArmyship.AddTransition(Troop.FSM.TroopTransitionType.REACHED_ARMYSHIP, Troop.FSM.TroopStateType.WANDER_IN_ARMYSHIP);
					this._fsm.AddState(followArmyship);

					var wanderInArmyship = new Troop.FSM.WanderInArmyship(this);
					this._fsm.AddState(wanderInArmyship);
				} else {
					var wanderInArmyship = new Troop.FSM.WanderInArmyship(this);
					this._fsm.AddState(wanderInArmyship);
				}
			}
		}

		/// <summary>
		/// Main loop: FIND_TARGET moves to FOLLOW_TARGET on FOUND_TARGET, then to ATTACK_TARGET on
		/// REACHED_TARGET. Losing the target while following or attacking goes to WAIT_NEXT_STATE,
		/// which returns to FIND_TARGET on ENDED_WAITING_TIME. FREEZE leads to IDLE from every
		/// state except Idle, and GAME_END leads there from every state. MOVE_TO_TRAP, fired by
		/// MoveToTrap, pulls the finding, waiting, following and attacking states into
		/// MOVE_TO_POSITION. That state attacks on arrival and returns to waiting on
		/// ENDED_TRAP_TIME.
		/// </summary>
		protected void InitAttackFsm()
		{
			this._fsm = new RenriVo.AssistantSystem.FSM.Fsm<Troop.FSM.TroopTransitionType, Troop.FSM.TroopStateType>();

			var idle = new Troop.FSM.Idle(this);
			idle.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.FIND_TARGET);
			idle.AddTransition(Troop.FSM.TroopTransitionType.FOUND_TARGET, Troop.FSM.TroopStateType.IDLE);
			idle.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			this._fsm.AddState(idle);

			var findTarget = new Troop.FSM.FindTarget(this);
			findTarget.AddTransition(Troop.FSM.TroopTransitionType.FOUND_TARGET, Troop.FSM.TroopStateType.FOLLOW_TARGET);
			findTarget.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.FIND_TARGET);
			findTarget.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
			findTarget.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			findTarget.AddTransition(Troop.FSM.TroopTransitionType.MOVE_TO_TRAP, Troop.FSM.TroopStateType.MOVE_TO_POSITION);
			this._fsm.AddState(findTarget);

			var waitNextState = new Troop.FSM.WaitNextState(this);
			waitNextState.AddTransition(Troop.FSM.TroopTransitionType.ENDED_WAITING_TIME, Troop.FSM.TroopStateType.FIND_TARGET);
			waitNextState.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
			waitNextState.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			waitNextState.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.FIND_TARGET);
			waitNextState.AddTransition(Troop.FSM.TroopTransitionType.MOVE_TO_TRAP, Troop.FSM.TroopStateType.MOVE_TO_POSITION);
			this._fsm.AddState(waitNextState);

			var followTarget = new Troop.FSM.FollowTarget(this);
			followTarget.AddTransition(Troop.FSM.TroopTransitionType.REACHED_TARGET, Troop.FSM.TroopStateType.ATTACK_TARGET);
			followTarget.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.WAIT_NEXT_STATE);
			followTarget.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
			followTarget.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			followTarget.AddTransition(Troop.FSM.TroopTransitionType.MOVE_TO_TRAP, Troop.FSM.TroopStateType.MOVE_TO_POSITION);
			this._fsm.AddState(followTarget);

			var attackTarget = new Troop.FSM.AttackTarget(this);
			attackTarget.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.WAIT_NEXT_STATE);
			attackTarget.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
			attackTarget.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			attackTarget.AddTransition(Troop.FSM.TroopTransitionType.MOVE_TO_TRAP, Troop.FSM.TroopStateType.MOVE_TO_POSITION);
			this._fsm.AddState(attackTarget);

			var moveToPosition = new Troop.FSM.MoveToPosition(this);
			moveToPosition.AddTransition(Troop.FSM.TroopTransitionType.ENDED_TRAP_TIME, Troop.FSM.TroopStateType.WAIT_NEXT_STATE);
			moveToPosition.AddTransition(Troop.FSM.TroopTransitionType.REACHED_TARGET, Troop.FSM.TroopStateType.MOVE_TO_POSITION_ATTACK);
			moveToPosition.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
			moveToPosition.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			this._fsm.AddState(moveToPosition);

			var moveToPositionAttack = new Troop.FSM.MoveToPositionAttack(this);
			moveToPositionAttack.AddTransition(Troop.FSM.TroopTransitionType.ENDED_TRAP_TIME, Troop.FSM.TroopStateType.WAIT_NEXT_STATE);
			moveToPositionAttack.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.MOVE_TO_POSITION);
			moveToPositionAttack.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
			moveToPositionAttack.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			this._fsm.AddState(moveToPositionAttack);
		}

		/// <summary>
		/// Defending builders go back to the town hall unless they have a work target, and from
		/// work EVACUATE sends them back. Villagers wander until EVACUATE sends them to the town
		/// hall. Other troops use the same find, follow, attack and wait loop as InitAttackFsm,
		/// without the MOVE_TO_TRAP transitions and the trap states.
		/// </summary>
		protected void InitPassiveDefenseFsm()
		{
			this._fsm = new RenriVo.AssistantSystem.FSM.Fsm<Troop.FSM.TroopTransitionType, Troop.FSM.TroopStateType>();

			if(this.troopObject.troopType == Troop.TroopType.BUILDER) {
				var comebackTownHall = new Troop.FSM.ComebackTownHall(this);
				comebackTownHall.AddTransition(Troop.FSM.TroopTransitionType.WORK_BUILDER, Troop.FSM.TroopStateType.WORK_BG_TARGET);
				this._fsm.AddState(comebackTownHall);

				var workBgTarget = new Troop.FSM.WorkBgTarget(this);
				workBgTarget.AddTransition(Troop.FSM.TroopTransitionType.EVACUATE, Troop.FSM.TroopStateType.COMEBACK_TOWNHALL);
				this._fsm.AddState(workBgTarget);

				// With no work target, the builder is forced into COMEBACK_TOWNHALL; with one, the
				// fsm is left as it was built.
				if(this.targetWorkBgObject == null && this._fsm.currentState.stateId != Troop.FSM.TroopStateType.COMEBACK_TOWNHALL) {
					this._fsm.PerformTransition(Troop.FSM.TroopTransitionType.EVACUATE, true);
				}
			} else if(this.troopObject.troopType == Troop.TroopType.VILLAGER) {
				var wanderInTown = new Troop.FSM.WanderInTown(this);
				wanderInTown.AddTransition(Troop.FSM.TroopTransitionType.EVACUATE, Troop.FSM.TroopStateType.COMEBACK_TOWNHALL);
				this._fsm.AddState(wanderInTown);

				var comebackTownHall = new Troop.FSM.ComebackTownHall(this);
				this._fsm.AddState(comebackTownHall);
			} else {
				this._fsm = new RenriVo.AssistantSystem.FSM.Fsm<Troop.FSM.TroopTransitionType, Troop.FSM.TroopStateType>();

				var idle = new Troop.FSM.Idle(this);
				idle.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.FIND_TARGET);
				idle.AddTransition(Troop.FSM.TroopTransitionType.FOUND_TARGET, Troop.FSM.TroopStateType.IDLE);
				idle.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
				this._fsm.AddState(idle);

				var findTarget = new Troop.FSM.FindTarget(this);
				findTarget.AddTransition(Troop.FSM.TroopTransitionType.FOUND_TARGET, Troop.FSM.TroopStateType.FOLLOW_TARGET);
				findTarget.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.FIND_TARGET);
				findTarget.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
				findTarget.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
				this._fsm.AddState(findTarget);

				var waitNextState = new Troop.FSM.WaitNextState(this);
				waitNextState.AddTransition(Troop.FSM.TroopTransitionType.ENDED_WAITING_TIME, Troop.FSM.TroopStateType.FIND_TARGET);
				waitNextState.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
				waitNextState.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
				waitNextState.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.FIND_TARGET);
				this._fsm.AddState(waitNextState);

				var followTarget = new Troop.FSM.FollowTarget(this);
				followTarget.AddTransition(Troop.FSM.TroopTransitionType.REACHED_TARGET, Troop.FSM.TroopStateType.ATTACK_TARGET);
				followTarget.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.WAIT_NEXT_STATE);
				followTarget.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
				followTarget.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
				this._fsm.AddState(followTarget);

				var attackTarget = new Troop.FSM.AttackTarget(this);
				attackTarget.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.WAIT_NEXT_STATE);
				attackTarget.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
				attackTarget.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
				this._fsm.AddState(attackTarget);
			}
		}

		/// <summary>
		/// Replay troops have no FIND_TARGET state. From any state, FOUND_TARGET leads to
		/// FOLLOW_TARGET and REPLAY_ATTACK leads to ATTACK_TARGET, so targets and attacks come only
		/// through those transitions. Losing the target, FREEZE and GAME_END all lead to IDLE.
		/// </summary>
		protected void InitPassiveDefenseReplayFsm()
		{
			_fsm = new RenriVo.AssistantSystem.FSM.Fsm<Troop.FSM.TroopTransitionType, Troop.FSM.TroopStateType>();

			var followTarget = new Troop.FSM.FollowTarget(this);
			followTarget.AddTransition(Troop.FSM.TroopTransitionType.REACHED_TARGET, Troop.FSM.TroopStateType.IDLE);
			followTarget.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.IDLE);
			followTarget.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
			followTarget.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			followTarget.AddTransition(Troop.FSM.TroopTransitionType.REPLAY_ATTACK, Troop.FSM.TroopStateType.ATTACK_TARGET);
			followTarget.AddTransition(Troop.FSM.TroopTransitionType.FOUND_TARGET, Troop.FSM.TroopStateType.FOLLOW_TARGET);
			_fsm.AddState(followTarget);

			var attackTarget = new Troop.FSM.AttackTarget(this);
			attackTarget.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.IDLE);
			attackTarget.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
			attackTarget.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			attackTarget.AddTransition(Troop.FSM.TroopTransitionType.FOUND_TARGET, Troop.FSM.TroopStateType.FOLLOW_TARGET);
			attackTarget.AddTransition(Troop.FSM.TroopTransitionType.REPLAY_ATTACK, Troop.FSM.TroopStateType.ATTACK_TARGET);
			_fsm.AddState(attackTarget);

			var idle = new Troop.FSM.Idle(this);
			idle.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.IDLE);
			idle.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			idle.AddTransition(Troop.FSM.TroopTransitionType.FOUND_TARGET, Troop.FSM.TroopStateType.FOLLOW_TARGET);
			idle.AddTransition(Troop.FSM.TroopTransitionType.REPLAY_ATTACK, Troop.FSM.TroopStateType.ATTACK_TARGET);
			_fsm.AddState(idle);
		}
		
		/// <summary>
		/// Hades troops march instead of searching: LOST_TARGET from Idle or from AttackTarget
		/// leads to MOVE_FORWARD, which attacks on REACHED_TARGET. Idle has no exit other than
		/// LOST_TARGET.
		/// </summary>
		protected void InitHadesFsm()
		{
			_fsm = new RenriVo.AssistantSystem.FSM.Fsm<Troop.FSM.TroopTransitionType, Troop.FSM.TroopStateType>();

			var idle = new Troop.FSM.Idle(this);
			idle.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.MOVE_FORWARD);
			idle.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			_fsm.AddState(idle);

			// HADES Mission용으로 추가
			var moveForward = new Troop.FSM.MoveForward(this);
			moveForward.AddTransition(Troop.FSM.TroopTransitionType.REACHED_TARGET, Troop.FSM.TroopStateType.ATTACK_TARGET);
			moveForward.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
			moveForward.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			_fsm.AddState(moveForward);

			var attackTarget = new Troop.FSM.AttackTarget(this);
			attackTarget.AddTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, Troop.FSM.TroopStateType.MOVE_FORWARD);
			attackTarget.AddTransition(Troop.FSM.TroopTransitionType.FREEZE, Troop.FSM.TroopStateType.IDLE);
			attackTarget.AddTransition(Troop.FSM.TroopTransitionType.GAME_END, Troop.FSM.TroopStateType.IDLE);
			_fsm.AddState(attackTarget);
		}

		/// <summary>
		/// Search and target setting are passed to findTargetHandler and silently skipped when it
		/// is null. SearchTarget reports through findTargetCompleteEvent, not through a return
		/// value.
		/// </summary>
		public void SearchTarget(Vector3 position, float searchRange, Interface.FindTargetCompleteEvent findTargetCompleteEvent)
		{
			if(findTargetHandler != null) {
				this.findTargetHandler.SearchTarget(position, searchRange, findTargetCompleteEvent);
			}
		}

		public void SetTarget(Common.Interface.IDestructible target)
		{
			if(findTargetHandler != null) {
				this.findTargetHandler.SetTarget(target);
			}
		}
		
		public void SetTargetAndFindPath(Common.Interface.IDestructible target)
		{
			if(findTargetHandler != null) {
				this.findTargetHandler.SetTargetAndFindPath(target);
			}
		}

		public void SetTargetByPosition(Vector3 targetPosition)
		{
			if (findTargetHandler != null){
				this.findTargetHandler.SetTargetByPosition(targetPosition);
			}
		}

		/// <summary>
		/// Returns the origin when there is no finder, so callers cannot tell that case from a real
		/// target at (0,0,0).
		/// </summary>
		public Vector3 GetTargetPosition()
		{
			if (findTargetHandler != null) {
				return this.findTargetHandler.GetTargetPosition();
			}
			return new Vector3(0f, 0f, 0f);
		}

		/// <summary> DestinationRadius 값이 있을 경우, 도착지를 기준으로 그만큼 거리를 뗀 곳으로 목적지 갱신 
		public int FindPath(RenriVo.AssistantSystem.PathFinder.PathFinder.FindPathFinished findPathComplete, bool ignoreWall = true, int DestinationRadius = -1)
		{
			if(moveHandler != null) {
				return this.findTargetHandler.FindPath(findPathComplete, ignoreWall, DestinationRadius);
			}
			return -1;
		}

		/// <summary>
		/// Reads and writes go straight to the move handler; without one, the getter returns
		/// Vector3.zero and writes are dropped.
		/// </summary>
		public Vector3 targetDirection
		{
			get
			{
				if(moveHandler != null) {
					return moveHandler.targetDirection;
				}
				return Vector3.zero;
			}

			set
			{
				if(moveHandler != null) {
					moveHandler.targetDirection = value;
				}
			}
		}

		public void InitMove(RenriVo.AssistantSystem.J.IntVector2 tilePos)
		{
			if(moveHandler != null) {
				moveHandler.InitMove(tilePos);
			}
		}

		public void Move()
		{
			if(moveHandler != null) {
				moveHandler.Move();
			}
		}
		
		public void Stop()
		{
			if(moveHandler != null) {
				moveHandler.Stop();
			}
		}
		
		/// <summary>
		/// Reports false, meaning not reached, when there is no move handler.
		/// </summary>
		public bool IsReachedDestination()
		{
			if(moveHandler != null) {
				return this.moveHandler.IsReachedDestination();
			}
			return false;
		}

		public bool IsMoving()
		{
			if(this.moveHandler != null) {
				return this.moveHandler.IsMoving();
			}
			return false;
		}

		public void SetSpeed(float speed)
		{
			if(moveHandler != null) {
				this.moveHandler.SetSpeed(speed);
			}
		}
		
		/// <summary>
		/// Returns -1 when there is no move handler, which keeps that case apart from a stopped
		/// troop at speed 0.
		/// </summary>
		public float GetSpeed()
		{
			if(moveHandler != null) {
				return this.moveHandler.GetSpeed();
			}
			return -1f;
		}

		/// <summary>
		/// ForcePath and SetPath both hand the list to the move handler as given; this method makes
		/// no copy of it.
		/// </summary>
		public void ForcePath(System.Collections.Generic.List<Vector3> path)
		{
			if(this.moveHandler != null) {
				var forcePath = path;
				moveHandler.ForcePath(forcePath);
			}
		}

		public Vector3 GetDestinationNode()
		{
			if(moveHandler != null) {
				return moveHandler.GetDestinationNode();
			}
			return Vector3.zero;
		}
		
		public void SetPath(System.Collections.Generic.List<Vector3> path)
		{
			if(moveHandler != null) {
				moveHandler.SetPath(path);
			}
		}
		
		public void CleanUp()
		{
			if(moveHandler != null) {
				moveHandler.CleanUp();
			}
		}

		// for Replay
		public bool isAttacker
		{
			get
			{
				return this._isAttacker;
			}

			set
			{
				this._isAttacker = value;
			}
		}

		/// <summary>
		/// A frozen troop does not attack. Init resets IsFreeze to false, and other code sets it
		/// through the public setter.
		/// </summary>
		public void Attack()
		{
			if(IsFreeze) {
				return;
			}

			if(attackHandler != null) {
				attackHandler.Attack();
			}
		}

		public void CancelAttack()
		{
			if(attackHandler != null) {
				this.attackHandler.CancelAttack();
			}
		}

		/// <summary>
		/// id and typeName return an empty string, not null, once troopObject is gone, for example
		/// after OnDestroy has cleared it.
		/// </summary>
		public string id
		{
			get
			{
				if(troopObject != null) {
					return troopObject.id;
				}
				return string.Empty;
			}
		}

		public string typeName
		{
			get
			{
				if(troopObject != null) {
					return troopObject.troopTypeName;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// These properties read and write destructionHandler directly, so they rely on it
		/// existing, which Init arranges only in ATTACK mode.
		/// </summary>
		public int hp
		{
			get
			{
				return this.destructionHandler.hp;
			}

			set
			{
				this.destructionHandler.hp = value;
			}
		}

		public float hpBuffRate
		{
			get
			{
				return this.destructionHandler.hpBuffRate;
			}

			set
			{
				this.destructionHandler.hpBuffRate = value;
			}
		}

		public int maxHp
		{
			get
			{
				return this.destructionHandler.maxHp;
			}
		}

		public float progressHP
		{
			get
			{
				return this.destructionHandler.progressHP;
			}
		}

		public Vector3 attackablePosition
		{
			get
			{
				if(destructionHandler != null) {
					return destructionHandler.attackablePosition;
				}
				return Vector3.zero;
			}
		}

		/// <summary>
		/// Defaults to true when there is no destruction handler, whatever isGroundTroop says in
		/// the product table.
		/// </summary>
		public bool isGroundType
		{
			get
			{
				if(destructionHandler != null) {
					return destructionHandler.isGroundType;
				}
				return true;
			}
		}
		
		public bool isTargetable
		{
			get
			{
				return destructionHandler.isTargetable;
			}
			set
			{
				destructionHandler.isTargetable = value;
			}
		}

		public bool isAlive
		{
			get
			{
				return this.destructionHandler.isAlive;
			}
			set
			{
				this.destructionHandler.isAlive = value;
			}
		}

		/// <summary>
		/// Assigning replaces the handler's delegate. Using += on the property reads it, combines
		/// it with the new one and writes it back, so earlier subscribers are kept.
		/// </summary>
		public Common.Interface.OnTargetDamaged onTargetDamaged
		{
			get
			{
				return this.destructionHandler.onTargetDamaged;
			}

			set
			{
				this.destructionHandler.onTargetDamaged = value;
			}
		}

		public System.Action<int, object> onTargetDamagedReflectSkill
		{
			get
			{
				return this.destructionHandler.onTargetDamagedReflectSkill;
			}

			set
			{
				this.destructionHandler.onTargetDamagedReflectSkill = value;
			}
		}

		public System.Action onTargetDestructed
		{
			get
			{
				return this.destructionHandler.onTargetDestructed;
			}

			set
			{
				this.destructionHandler.onTargetDestructed = value;
			}
		}

		/// <summary>
		/// Returns the handler's result, or false when there is no handler; what true means is
		/// decided by the handler.
		/// </summary>
		public bool Damage(int damage, Vector3 attackDirection, object attacker)
		{
			if(destructionHandler != null) {
				return this.destructionHandler.Damage(damage, attackDirection, attacker);
			}
			return false;
		}

		public void Destruct()
		{
			if(destructionHandler != null) {
				this.destructionHandler.Destruct();
			}
		}

		public void OnTargeted()
		{
			if(destructionHandler != null) {
				destructionHandler.OnTargeted();
			}
		}

		/// <summary>
		/// First the current state's Act runs, then the steampack timer. Example: after
		/// Steampack(0.3), Time.deltaTime is added each frame. Once the total exceeds
		/// _lifeTimeSteampack (2 seconds), the boost ends and ATTACK_TARGET's
		/// attackIntervalWithdrawRate goes back to 0.
		/// </summary>
		protected override void UpdateMono()
		{
			if(_fsm != null) {
				if(_fsm.currentState != null) {
					_fsm.currentState.Act();
				}
			}

			if(_isSteampack) {
				_accSteampackTime += Time.deltaTime;
				if(_accSteampackTime > _lifeTimeSteampack) {
					_isSteampack = false;
					// The attack state is looked up by id each time. The as cast and null check
					// skip an fsm that has no AttackTarget under that id, and the boost still
					// ends.
					var attackTargetFsm = this._fsm.GetState(Troop.FSM.TroopStateType.ATTACK_TARGET) as Troop.FSM.AttackTarget;
					if(attackTargetFsm != null) {
						attackTargetFsm.attackIntervalWithdrawRate = 0.0f;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing while _fsm is null, as before Init. Later activations, such as a builder
		/// hidden by InitBuildFsm being shown again, reset every state with InitAllStates.
		/// </summary>
		void OnEnable()
		{
			if(fsm != null) {
				fsm.InitAllStates();
			}
		}

		/// <summary>
		/// Drops references held by this component when Unity destroys it. After this, id and
		/// typeName return empty strings, and members that use troopObject or _fsm directly cannot
		/// be used.
		/// </summary>
		void OnDestroy()
		{
			this._transHpPos = null;
			this._myBuildersHut = null;
			this.targetWorkBgObject = null;
			this.troopObject = null;
			this.troopProductTable = null;
			this.troopResourceTable = null;
			this.compTroopAnimatorInterface = null;
			this.cachedTransform = null;
			this.cachedVertexColorAnimator = null;
			this.targetObject = null;
			this.originalTarget = null;
			this.changeTargetObject = null;
			this._fsm = null;
		}

		//공성 무기 관련
		public bool isSteampack
		{
			get
			{
				return this._isSteampack;
			}
		}
		/// <summary>
		/// Starts or restarts the boost: the elapsed time resets, so a repeated call extends it,
		/// and the attack state's rate is set until UpdateMono clears it. _fsm is read without a
		/// null check, so call this only after Init has built the fsm.
		/// </summary>
		public void Steampack(float intervalWithdrawRate)
		{
			_isSteampack = true;
			_accSteampackTime = 0.0f;

			var attackTargetFsm = this._fsm.GetState(Troop.FSM.TroopStateType.ATTACK_TARGET) as Troop.FSM.AttackTarget;
			if(attackTargetFsm != null) {
				attackTargetFsm.attackIntervalWithdrawRate = intervalWithdrawRate;
			}
		}

		// 특정 모드(Build)에서는 보이지 않도록 패치 
		// 지형지물과 겹칠 수 있기 때문에...
		public bool isRenderer
		{
			get
			{
				return _isRenderer;
			}

			// Stores the requested value, then forces false in BUILD mode when the quality record
			// turns troops off, and applies the result to every child Renderer, inactive ones
			// included. Because the getter returns the final value, setting true can read back
			// false.
			set
			{				
				_isRenderer = value;
				Renderer[] renderers = this.GetComponentsInChildren<Renderer>(true);
				var gameQuailityRecord = global::RenriVo.Base.GameQualityTable.instance.GetGameQualityRecordByType(global::RenriVo.Base.Settings.instance.gameQualityType);
                if (!gameQuailityRecord.troop && global::RenriVo.Controller.Main.instance.gameMode == global::RenriVo.Controller.Main.GameModeType.BUILD)
                {
                    _isRenderer = false;
                }
                foreach (Renderer renderer in renderers)
                {  
                    renderer.enabled = _isRenderer;
                }
			}
		}

		/// <summary>
		/// Passive effects share one vertex color animator and a reference count. Only the first
		/// active effect sets up the animator; later ones only add to the count. Example: flicker,
		/// then invisible, leaves the endless flicker (loopCount -1) running with a count of 2, and
		/// two StopEffect calls bring the count to 0 and stop it.
		/// </summary>
		public void PlayFlickerEffect()
		{
			if(_refCountForPassiveSkill == 0 && cachedVertexColorAnimator != null) {
				cachedVertexColorAnimator.from = PASSIVE_SKILL_EFFECT_FROM;
				cachedVertexColorAnimator.to = PASSIVE_SKILL_EFFECT_TO;
				cachedVertexColorAnimator.time = PASSIVE_SKILL_EFFECT_TIME;
				cachedVertexColorAnimator.loopCount = -1;
				cachedVertexColorAnimator.enabled = true;
			}

			_refCountForPassiveSkill++;
		}

		readonly Vector4 PASSIVE_SKILL_EFFECT_FROM = new Vector4(0.3f, 0.3f, 0.3f, 1.0f);
		readonly Vector4 PASSIVE_SKILL_EFFECT_TO = new Vector4(0.75f, 0.75f, 0.75f, 1.0f);

        /// <summary>
        /// Fades from full white to half color and half alpha over PASSIVE_SKILL_EFFECT_TIME with
        /// loopCount 0, unlike the endless flicker. It takes hold only when no other passive effect
        /// already holds the animator.
        /// </summary>
        public void PlayInvisibleEffect()
        {
			if(_refCountForPassiveSkill == 0 && cachedVertexColorAnimator != null) {
				cachedVertexColorAnimator.from = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
				cachedVertexColorAnimator.to = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
				cachedVertexColorAnimator.time = PASSIVE_SKILL_EFFECT_TIME;
				cachedVertexColorAnimator.loopCount = 0;
				cachedVertexColorAnimator.enabled = true;
			}

			_refCountForPassiveSkill++;
        }

        /// <summary>
        /// Each call should pair with one earlier PlayFlickerEffect or PlayInvisibleEffect, because
        /// the animator is disabled only when the count reaches exactly zero.
        /// </summary>
        public void StopEffect()
        {
			_refCountForPassiveSkill--;
			if(_refCountForPassiveSkill == 0 && cachedVertexColorAnimator != null) {
				cachedVertexColorAnimator.enabled = false;
			}
        }

		/// <summary>
		/// Only the animator's playback speed changes here; the attack handler and the attack state
		/// are not touched.
		/// </summary>
		public void SetAttackSpeedIncreaseRate(float increaseRate)
		{
			if(this.compTroopAnimatorInterface != null) {
				this.compTroopAnimatorInterface.SetAnimationSpeed(increaseRate);
			}
		}
		/// <summary>
		/// Stops current movement and aims the finder at the trap position. It then stores the
		/// callback in the public onTargetReachedHandler field and forces MOVE_TO_TRAP. The target
		/// is set before the transition so the trap state already has it on entry.
		/// </summary>
		public void MoveToTrap(Vector3 targetPosition, OnTargetReachedHandler onReachedTargetHandler)
		{
			if(this.findTargetHandler == null) {
				return;
			}
			this.moveHandler.Stop();
			findTargetHandler.SetTargetByPosition(targetPosition);

			onTargetReachedHandler = onReachedTargetHandler;
			fsm.PerformTransition(Troop.FSM.TroopTransitionType.MOVE_TO_TRAP, true);
		}

		/// <summary>
		/// Spawns the lure effect under the hp anchor only when the anchor has no children, so
		/// repeated calls leave one instance. DestroyTrapTemptation removes every child of the
		/// anchor, not only this effect.
		/// </summary>
		public void CreateTrapTemptation()
		{
			if(this.transHpPos != null) {
				if(transHpPos.childCount == 0) {
					GameObject trapTemptation = RenriVo.Manager.ResourceManager.instance.LoadResource<GameObject>("Effect/Trap_temptation/Trap_temptation_Of_meat");
					GameObject trapTempatationObj = MonoBehaviour.Instantiate(trapTemptation) as GameObject;

					trapTempatationObj.transform.parent = this.transHpPos;
					trapTempatationObj.transform.localPosition = Vector3.zero;
				}
			}
		}

		public void DestroyTrapTemptation()
		{
			if(this.transHpPos != null) {
				if(transHpPos.childCount > 0) {
					for(int i = transHpPos.childCount - 1; i >= 0; --i) {
						MonoBehaviour.Destroy(transHpPos.GetChild(i).gameObject);
					}
				}
			}
		}

		/// <summary>
		/// Only air troops whose current target is a BgObject react. They retarget to the attacker
		/// with a new path, and LOST_TARGET is forced. Where that leads depends on the current
		/// state's LOST_TARGET entry: FIND_TARGET from Idle or FindTarget, WAIT_NEXT_STATE from
		/// FollowTarget or AttackTarget in the attack fsm. An attacker that is not an IDestructible
		/// is passed on as null.
		/// </summary>
		public void CounterAttack(object attacker)
		{
			if(!this.troopProductTable.isGroundTroop && this.targetObject is Bg.BgObject) {
				// 이전 타겟은 현재 타겟인 지형물 건물에 가려져있으므로
				SetTargetAndFindPath(attacker as Common.Interface.IDestructible);

				// 즉시 작동되어야하므로 IDLE이 아닌 FIND_TARGET 상태로 변경
				fsm.PerformTransition(Troop.FSM.TroopTransitionType.LOST_TARGET, true);
			}
		}

        /// <summary>
        /// Adds a bonus when the current target is a building of the troop's favorite category:
        /// (int)(table attackDamage × (damageMultiplier − 1)) is added to troopObject.attackDamage.
        /// Example: table damage 20 and multiplier 2.5 give (int)(20 × 1.5) = 30 extra, so with
        /// troopObject.attackDamage at 20 the result is 50.
        /// </summary>
        public int finalDamage
        {
            get
            {
                int attackValue = 0;

				if(targetObject != null && targetObject is Bg.BgObject) {
					if(troopObject.isFavoriteTargetBgCategoryExist && (targetObject as Bg.BgObject).bgTargetCategory == troopObject.troopProductTable.favoriteTargetBgCategory) {
						// 자신이 공격하려는 대상이 설정되어있으면 배율만큼 데미지 추가,
						// 그렇지 않으면 Damage만 들어감
						attackValue = (int)(this.troopObject.troopProductTable.attackDamage * (this.troopObject.troopProductTable.damageMultiplier - 1.0f));
					}
				}

                return troopObject.attackDamage + attackValue;
            }
        }

        /// 각 유닛별 최종 데미지 
        public int GetFinalDamage(Common.Interface.IDestructible target)
        {
            int attackValue = 0;

			if(target != null && target is Bg.BgObject) {
				if(troopObject.isFavoriteTargetBgCategoryExist && (target as Bg.BgObject).bgTargetCategory == troopObject.troopProductTable.favoriteTargetBgCategory) {
					// 자신이 공격하려는 대상이 설정되어있으면 배율만큼 데미지 추가,
					// 그렇지 않으면 Damage만 들어감
					attackValue = (int)(this.troopObject.troopProductTable.attackDamage * (this.troopObject.troopProductTable.damageMultiplier - 1.0f));
				}
			}

            if(troopObject != null)
            {
                return troopObject.attackDamage + attackValue;
            }
            return 0;
        }

		// for Main
		public UnityEngine.Transform transHpPos
		{
			get
			{
				return this._transHpPos;
			}
		}

		public Vector3 hpPos
		{
			get
			{
				if(this._transHpPos != null) {
					return this._transHpPos.position;
				}
				return Vector3.zero;
			}
		}

		/// <summary>
		/// Setting a hut also stores its id in myBuildersHutId; setting null keeps the previous id.
		/// </summary>
		public Player.Bg.BgObject myBuildersHut
		{
			get
			{
				return this._myBuildersHut;
			}

			set
			{
				this._myBuildersHut = value;

				if(_myBuildersHut != null) {
					myBuildersHutId = value.id;
				}
			}
		}

		public string myBuildersHutId
		{
			get;
			set;
		}

		/// <summary>
		/// Read while Init builds the builder fsm to choose the starting state, so it must be set
		/// before Init for that choice.
		/// </summary>
		public Player.Bg.BgObject targetWorkBgObject
		{
			get;
			set;
		}

		public ModeType mode
		{
			get;
			private set;
		}

		/// <summary>
		/// Read only when the build fsm is built, so changing it after Init does not change the
		/// states.
		/// </summary>
		public bool fromBarrack
		{
			get;
			set;
		}

		public Player.Troop.TroopObject troopObject
		{
			get;
			private set;
		}

		public Player.Troop.TroopProductTable troopProductTable
		{
			get;
			private set;
		}

		public Player.Troop.TroopResourceTable troopResourceTable
		{
			get;
			private set;
		}

		public ICompTroopAnimator compTroopAnimatorInterface
		{
			get;
			private set;
		}

		public UnityEngine.Transform cachedTransform
		{
			get;
			private set;
		}

		public Utilities.JSpriteVertexColorAnimator cachedVertexColorAnimator
		{
			get;
			private set;
		}

		/// <summary>
		/// Current target, set by other code through the public setter and read by finalDamage and
		/// CounterAttack.
		/// </summary>
		public Common.Interface.IDestructible targetObject
		{
			get;
			set;
		}

		public Common.Interface.IDestructible changeTargetObject
		{
			get;
			set;
		}

		public UnityEngine.Vector3 targetPosition
		{
			get;
			set;
		}

		public bool IsMoveableTarget
		{
			get;
			set;
		}

		public Common.Interface.IDestructible originalTarget
		{
			get;
			set;
		}

		/// <summary>
		/// Depends only on the global game mode, not on this troop's side. It lists the same modes
		/// in which Init takes isAttacker from isMine.
		/// </summary>
		public bool isAttack
		{
			get 
			{
				if(RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK
				   || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK_MISSION
				   || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.GUILD_ATTACK
				   || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.TRAINING
				   || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.HADES_MISSION) {
					return true;
				}
				return false;
			}
		}

		public int numOfAttack
		{
			get
			{
				return this._numOfAttack;
			}

			// Example: with 3 stored, setting 2 is ignored and setting 5 stores 5, so the setter
			// can never lower the value.
			set
			{
				// 높은 값만 유효하게 사용
				if(value >= this._numOfAttack) {
					this._numOfAttack = value;
				}
			}
		}

		public bool IsFreeze
		{
			get;
			set;
		}

		public RenriVo.AssistantSystem.FSM.Fsm< Troop.FSM.TroopTransitionType, Troop.FSM.TroopStateType > fsm
		{
			get
			{
				return _fsm;
			}
		}

		/// <summary>
		/// After Init, only ChangeFindHandler replaces it.
		/// </summary>
		public Interface.ICompFindTarget findTargetHandler
		{
			get;
			private set; 
		}

		public Interface.ICompMovable moveHandler
		{
			get;
			private set;
		}

		public Interface.ICompAttackable attackHandler
		{
			get;
			private set;
		}

		public Common.Interface.IDestructible destructionHandler
		{
			get;
			private set;
		}

		/// <summary>
		/// Signature of the callback that MoveToTrap stores in onTargetReachedHandler.
		/// </summary>
		public delegate void OnTargetReachedHandler(CompTroopObject troopObject);
		/// <summary>
		/// Selects the fsm family in InitFsm and whether a destruction handler exists; only ATTACK
		/// gets combat states.
		/// </summary>
		[Beebyte.Obfuscator.Skip]
		public enum ModeType
		{
			BUILD,
			ATTACK,
			VISIT,
			GUILD,
		}

		/// <summary>
		/// Local scale recorded in Init; the zero initializer holds only until then.
		/// </summary>
		public Vector3 orgScale = Vector3.zero;
		/// <summary>
		/// Boost length in seconds, compared with _accSteampackTime in UpdateMono.
		/// </summary>
		float _lifeTimeSteampack = 2.0F;

		protected Transform _transHpPos;
		Player.Bg.BgObject _myBuildersHut;

		public bool isRefreshBuilder;

		int _numOfAttack;

		RenriVo.AssistantSystem.FSM.Fsm< Troop.FSM.TroopTransitionType, Troop.FSM.TroopStateType > _fsm;

		public OnTargetReachedHandler onTargetReachedHandler;

		bool _isAttacker;

		/// <summary>
		/// Length in seconds of one pass of the vertex color animation, used by the pulse in Init
		/// and by both passive effects.
		/// </summary>
		const float PASSIVE_SKILL_EFFECT_TIME = 1.0F;
		float _accSteampackTime;
		bool _isSteampack;
		bool _isRenderer;

		/// <summary>
		/// Number of passive effects currently holding the shared vertex color animator.
		/// </summary>
		int _refCountForPassiveSkill;
    }
}
