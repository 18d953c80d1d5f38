/*
 * Builds and drives one hero in the scene: it loads materials, assembles a skinned body from a
 * bone prefab plus one prefab per equipment slot, tints hair and skin, and creates a state machine
 * whose state graph depends on the game mode. Init must run first. It calls InitMaterial, then
 * InitCreator, then the handler setup, then the FSM build, because part creation copies the
 * materials chosen earlier. After that, Update calls Act on the current FSM state each frame.
 * Targeting, movement, attacking and damage are forwarded to handler objects created in Init.
 * goEquipList is the shared record of every slot's spawned part or colour data, and OnDestroy
 * releases the per-hero materials, skills, UI and sleep effect.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Hero;
using Player.Hero.FSM;
using Player.Hero.Handler;
using AssistantSystem.FSM;
using RenriVo.Base;
using Player.Component.Interface;
using Player.Common.Interface;
using Player.Replay;

public class CompHeroObject : MonoBehaviour, ICompAttackable, ICompFindTarget, ICompMovable, IRecordable, IDestructible
{
	//-------------------------------------------------------------------------
	#region Field

	//--------------------------------------------------------------------------------
	#region INI
	public static class INI
	{
		/// <summary>
		/// Resource paths handed to ResourceManager.LoadResource. The material entries come in a
		/// plain form and an outline form, and InitMaterial picks between them.
		/// </summary>
		public const string Normal = "hero/material/Normal";
		public const string NormalFace = "hero/material/NormalFace";
		public const string NormalSkin = "hero/material/NormalSkin";
		public const string Normal_Outline = "hero/material/Normal_Outline";
		public const string NormalFace_Outline = "hero/material/NormalFace_Outline";
		public const string NormalSkin_Outline = "hero/material/NormalSkin_Outline";
		/// <summary>
		/// Prefab path used by InitCreatorShadow. It is instantiated once per hero and parented
		/// under the hero.
		/// </summary>
		public const string Shadow = "System/Hero/HeroPrefab/Shadow_A/Shadow_A_Prefab";
		public const string MainTextureParameterName = "_Base";
		/// <summary>
		/// Static, so it is shared by every hero. InitMaterial reads it and uses the outline set
		/// only when it is true and the hero is built high-polygon. Changing it affects only heroes
		/// initialised afterwards.
		/// </summary>
		public static bool OutLine = true;
	}
	#endregion
	//--------------------------------------------------------------------------------
	private Material _matUpun = null;
	/// <summary>
	/// Per-hero skin-tinted copies for the underwear slots, made in CreateEquip from _materialSkin.
	/// Together with _matUpun above, they are shared by every part renderer that SetSkinColor(slot)
	/// swaps them into. OnDestroy destroys them.
	/// </summary>
	private Material _matLoun = null;
	/// <summary>
	/// Latest hair material instance created by SetHairColor(Color32). It is destroyed in
	/// OnDestroy.
	/// </summary>
	private Material _matHair = null;
	/// <summary>
	/// The active material set picked by InitMaterial. CreateEquip and SetHairColor instantiate
	/// copies of these, so they must be assigned before any part is created.
	/// </summary>
	private Material _materialSkin = null;
	private Material _materialFace = null;
	private Material _materialN = null;
	private Material _materialHair = null;
	

	/// <summary>
	/// Caches of the loaded resources for both variants. InitMaterial loads each one only while it
	/// is null, so a repeat call with the same settings reuses them.
	/// </summary>
	private Material _materialNormalSkin = null;
	private Material _materialNormalFace = null;
	private Material _materialNormal = null;
	private Material _materialNormalHair = null;
	private Material _materialNormalSkin_OutLine = null;
	private Material _materialNormalFace_OutLine = null;
	private Material _materialNormal_OutLine = null;
	private Material _materialNormalHair_OutLine = null;

	/// <summary>
	/// Three strings read from a colour text asset and parsed as red, green and blue by
	/// SetHairColor() and SetSkinColor(). Until the asset is loaded they hold three nulls, and
	/// Convert.ToInt32 turns a null string into 0, which gives black.
	/// </summary>
	private string[] _strArrHaircolorData = new string[3];
	private string[] _strArrSkincolorData = new string[3];
	
	/// <summary>
	/// Last applied tints. SetSkinColor(slot) reads _colorFace and _colorHair, so SetHairColor()
	/// must run before SetSkinColor() for hair-coloured sub-materials to get the current hair
	/// colour.
	/// </summary>
	private Color32 _colorFace = Color.white;
	private Color32 _colorSkin = Color.white;
	private Color32 _colorHair = Color.white;


	/// <summary>
	/// Transform of the instantiated bone prefab, set in InitCreatorBone.
	/// </summary>
	public Transform rootBoneTransform;
	private HeroEquipResource_FaceTexture compFaceTexture;
	public CharacterController compCharacterController;

	/// <summary>
	/// Point passed to activeSkill.UseSkill in DoSkill. UseActiveSkill stores either the touch
	/// position or the hero's own position at trigger time.
	/// </summary>
	private Vector3 _useSkillPos;
	private GameObject _effectTargetPointGo;

	private UIHeroSkillInfo _uiHeroSkillInfo;
	private UIHeroInfo _uiHeroInfo;

	/// <summary>
	/// Keyed by slot. Mesh slots hold a spawned prefab in goParts. The HAIRCOLOR, SKINCOLOR,
	/// UPUNDERWEAR and LOWUNDERWEAR slots hold only their resource table with goParts left null.
	/// CreateEquip adds mesh-slot entries with Dictionary.Add, so a slot must be removed before it
	/// is created again.
	/// </summary>
	public Dictionary<HeroEquipSlotType, GoEquip> goEquipList = new Dictionary<HeroEquipSlotType, GoEquip>();
	
	// Current
	private int _numOfAttack = 0;
	/// <summary>
	/// Created by InitAllSkill only in combat or replay modes. They stay null otherwise, and every
	/// use is null-checked except DoSkill.
	/// </summary>
	private CompSkillObject passiveSkill;
	private CompSkillObject activeSkill;
	//병사 타입에 따른 FindTargetHandler 할당
	private ICompFindTarget findTargetHandler;
	/// <summary>
	/// Created once in Init. The interface members further down forward to these handlers.
	/// </summary>
	private ICompMovable moveHandler;
	private ICompAttackable attackHandler;
	private IDestructible destructionHandler;
	/// <summary>
	/// Set per game mode in Init. In attack modes it follows isMine, in REPLAY it keeps its
	/// previous value, and in every other mode it is the inverse of isMine.
	/// </summary>
	private bool _isAttacker = false;
	/// <summary>
	/// Chosen in Init. It selects the outline materials in InitMaterial and the "_low" prefabs in
	/// CreateEquip.
	/// </summary>
	private bool _highPolygon = true;
	// initial Property
	public HeroObject heroObject { get ; private set; }

	public GameObject _shadowGo { get; private set; }
	public GameObject GoEffectSleep { get; set; }
	public GameObject GoEffectCompleteSleep { get; set; }
	/// <summary>
	/// Reads false and ignores writes until InitCreatorShadow has made the shadow object. Otherwise
	/// it mirrors and sets that object's active flag.
	/// </summary>
	public bool IsShadow
	{
		get
		{
			if(_shadowGo)
			{
				return _shadowGo.activeSelf;
			}
			else
			{
				return false;
			}
		}
		set
		{
			if(_shadowGo)
			{
				_shadowGo.SetActive(value);
			}
		}
	}
	public Animator animator { get; private set; }
	public Transform[] animatorBones { get; private set; }
	public float skillDelay { get; private set; }
	/// <summary>
	/// True for heroes shown in UI. UpdateFsm skips such heroes, and the sleep effect is relayered
	/// for them. SetUIHeroToTempleHero clears it.
	/// </summary>
	private bool _isUiHero { get; set; }
	public Transform transformShot { get; private set; }
	public Transform transformHead { get; private set; }

	public Vector3 cachedTempleCenterPoint { get; set; }
	
	// target
	public IDestructible targetObject{ get; set; }
	public Vector3 targetPosition { get; set; }
	public bool IsMoveableTarget { get; set; }
	public IDestructible originalTarget { get; set; }
	public List<Vector3> path { get; set; }

	/// <summary>
	/// True for the four modes in which the local player attacks: ATTACK, ATTACK_MISSION,
	/// GUILD_ATTACK and TRAINING.
	/// </summary>
	public bool isAttackMode
	{
		get
		{
			if(Main.instance.gameMode == Main.GameModeType.ATTACK ||
				Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION || 
				Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
			   Main.instance.gameMode == Main.GameModeType.TRAINING)
				return true;

			return false;
		}
	}

	/// <summary>
	/// Compares the distance to the target's attackable point against attackRange plus one unit.
	/// For example, with attackRange 2 the target must be closer than 3. It needs targetObject to
	/// be non-null and uses localPosition, so it assumes the hero has no transformed parent.
	/// </summary>
	public bool canAttackTartget {get{return Vector3.Distance(targetObject.attackablePosition, transform.localPosition)< heroObject.heroProductTable.attackRange + 1f;}}
	
	/// <summary>
	/// Can only grow. With a stored value of 3, setting 2 is ignored and setting 5 stores 5.
	/// </summary>
	public int numOfAttack
	{
		get
		{
			return _numOfAttack;
		}
		set
		{
			if(value >= _numOfAttack)
			{
				_numOfAttack = value;
			}
		}
	}
	
	// FSMController
	public bool isFreeze { get ; set; }
	/// <summary>
	/// Built fresh in Init by one of the Init…Fsm methods. UpdateFsm, UseActiveSkill and Destruct
	/// drive it.
	/// </summary>
	public Fsm<HeroTransitionType, HeroStateType> fsm { get; set; }
	
	#endregion
	//-------------------------------------------------------------------------
	#region FSM_Method
	protected void InitBuildModeFsm()
	{
		// StayInTemple
		StayInTemple stayInTemple = new StayInTemple(this);
		// Build mode registers a single state with no transitions, so the hero stays in
		// StayInTemple.
		fsm.AddState(stayInTemple);
	}
	
	/// <summary>
	/// Defence graph: the hero waits, wanders around the temple, follows and attacks found targets,
	/// avenges attackers, and can be ordered to cast the active skill from any state except
	/// Avenge's own graph exit. FREEZE and GAMEOVER lead to IDLE.
	/// </summary>
	protected void InitDefenseModeFsm()
	{
		// WaitNextState 
		WaitNextState waitNextState = new WaitNextState(this);
		// Each AddTransition maps a transition event to the state entered when that event fires
		// while this state is current.
		waitNextState.AddTransition(HeroTransitionType.END_WAIT_TIME, HeroStateType.WANDER_AROUND_TEMPLE);
		waitNextState.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		waitNextState.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		waitNextState.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		waitNextState.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		waitNextState.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
		waitNextState.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
		fsm.AddState(waitNextState);
		
		// Wander
		WanderAroundTemple wanderAroundTemple = new WanderAroundTemple(this);
		wanderAroundTemple.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		wanderAroundTemple.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		wanderAroundTemple.AddTransition(HeroTransitionType.PATH_ENDED, HeroStateType.WAIT_NEXT_STATE);
		wanderAroundTemple.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		wanderAroundTemple.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		wanderAroundTemple.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
		wanderAroundTemple.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
		fsm.AddState(wanderAroundTemple);
		
		// FollowTarget
		FollowTarget followTarget = new FollowTarget(this);
		followTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		followTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WAIT_NEXT_STATE);
		followTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		followTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		followTarget.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
		followTarget.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
		followTarget.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		
		fsm.AddState(followTarget);
		
		// Attack
		AttackTarget AttackTarget = new AttackTarget(this);
		AttackTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WANDER_AROUND_TEMPLE);
		AttackTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		AttackTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		AttackTarget.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
		AttackTarget.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
		fsm.AddState(AttackTarget);
		
		// When the attacker cannot be reached, the hero falls back to waiting rather than
		// attacking.
		Avenge avenge = new Avenge(this);
		avenge.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		avenge.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		avenge.AddTransition(HeroTransitionType.CANT_REACH_TARGET, HeroStateType.WAIT_NEXT_STATE);
		avenge.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
		avenge.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		fsm.AddState(avenge);
		
		// Idle leaves on LOST_TARGET. GAMEOVER maps back to IDLE itself, so a game-over fired
		// while idle keeps the hero there.
		Idle idle = new Idle(this);
		idle.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WAIT_NEXT_STATE);
		idle.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
		idle.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		fsm.AddState(idle);
		
		// power Attack
		CastSpellTarget castSpellTarget = new CastSpellTarget(this);
		// After the spell, a lost target sends the hero back to wandering. CastSpellTarget has no
		// REACHED_TARGET or FOUND_TARGET exits in this graph.
		castSpellTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WANDER_AROUND_TEMPLE);
		castSpellTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		
		fsm.AddState(castSpellTarget);
		
	}
	
	/// <summary>
	/// Attacking-side graph: instead of waiting or wandering, a lost target always returns to
	/// FIND_TARGET, which can loop to itself until something is found.
	/// </summary>
	protected void InitAttackModeFsm()
	{
		Idle idle = new Idle(this);
		// Leaving IDLE on LOST_TARGET starts a new search.
		idle.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
		idle.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		fsm.AddState(idle);
		
		
		FindTarget findTarget = new FindTarget(this);
		findTarget.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		findTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		findTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
		findTarget.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
		findTarget.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
		findTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		fsm.AddState(findTarget);
		
		FollowTarget followTarget = new FollowTarget(this);
		followTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		followTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
		followTarget.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
		followTarget.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
		followTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		followTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		fsm.AddState(followTarget);
		
		// Attack
		AttackTarget AttackTarget = new AttackTarget(this);
		AttackTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
		AttackTarget.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
		AttackTarget.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
		AttackTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		AttackTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		fsm.AddState(AttackTarget);
		
		CastSpellTarget castSpellTarget = new CastSpellTarget(this);
		castSpellTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
		castSpellTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		
		fsm.AddState(castSpellTarget);
		
		Avenge avenge = new Avenge(this);
		avenge.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		avenge.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		// Unlike the defence graphs, an unreachable attacker here leads straight to ATTACK_TARGET.
		avenge.AddTransition(HeroTransitionType.CANT_REACH_TARGET, HeroStateType.ATTACK_TARGET);
		avenge.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		fsm.AddState(avenge);
	}
	/// <summary>
	/// Same shape as the defence graph but with no TRIGGER_SKILL edges and no CastSpellTarget
	/// state, so these heroes never enter the spell state through this graph.
	/// </summary>
	protected void InitPassiveDefenseFsm()
	{
		// WaitNextState
		WaitNextState waitNextState = new WaitNextState(this);
		waitNextState.AddTransition(HeroTransitionType.END_WAIT_TIME, HeroStateType.WANDER_AROUND_TEMPLE);
		waitNextState.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		waitNextState.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		waitNextState.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		waitNextState.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		waitNextState.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
		fsm.AddState(waitNextState);
		
		// Wander
		WanderAroundTemple wanderAroundTemple = new WanderAroundTemple(this);
		wanderAroundTemple.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		wanderAroundTemple.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		wanderAroundTemple.AddTransition(HeroTransitionType.PATH_ENDED, HeroStateType.WAIT_NEXT_STATE);
		wanderAroundTemple.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		wanderAroundTemple.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		wanderAroundTemple.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
		fsm.AddState(wanderAroundTemple);
		
		// FollowTarget
		FollowTarget followTarget = new FollowTarget(this);
		followTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		followTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WAIT_NEXT_STATE);
		followTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		followTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		followTarget.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
		followTarget.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		fsm.AddState(followTarget);
		
		// Attack
		AttackTarget AttackTarget = new AttackTarget(this);
		AttackTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WANDER_AROUND_TEMPLE);
		AttackTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		AttackTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		AttackTarget.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
		fsm.AddState(AttackTarget);
		
		Idle idle = new Idle(this);
		idle.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WAIT_NEXT_STATE);
		idle.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		fsm.AddState(idle);
		Avenge avenge = new Avenge(this);
		avenge.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		avenge.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		avenge.AddTransition(HeroTransitionType.CANT_REACH_TARGET, HeroStateType.WAIT_NEXT_STATE);
		avenge.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		fsm.AddState(avenge);
	}
	/// <summary>
	/// Replay graph: no searching or wandering. States move only on events fed during playback, and
	/// REPLAY_ATTACK enters ATTACK_TARGET from every state.
	/// </summary>
	protected void InitPassiveDefenseReplayFsm()
	{
		FollowTarget followTarget = new FollowTarget(this);
		followTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.IDLE);
		followTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.IDLE);
		followTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		followTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		// REPLAY_ATTACK is the event that starts an attack in this graph. REACHED_TARGET only ends
		// in IDLE.
		followTarget.AddTransition(HeroTransitionType.REPLAY_ATTACK, HeroStateType.ATTACK_TARGET);
		followTarget.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
		followTarget.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		fsm.AddState(followTarget);
		
		// Attack
		AttackTarget AttackTarget = new AttackTarget(this);
		AttackTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.IDLE);
		AttackTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		AttackTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		AttackTarget.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
		AttackTarget.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		AttackTarget.AddTransition(HeroTransitionType.REPLAY_ATTACK, HeroStateType.ATTACK_TARGET);
		fsm.AddState(AttackTarget);
		
		Idle idle = new Idle(this);
		idle.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.IDLE);
		idle.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		idle.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		idle.AddTransition(HeroTransitionType.REPLAY_ATTACK, HeroStateType.ATTACK_TARGET);
		idle.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
		fsm.AddState(idle);
		CastSpellTarget castSpellTarget = new CastSpellTarget(this);
		castSpellTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.IDLE);
		castSpellTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		castSpellTarget.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		castSpellTarget.AddTransition(HeroTransitionType.REPLAY_ATTACK, HeroStateType.ATTACK_TARGET);
		fsm.AddState(castSpellTarget);
	}
	/// <summary>
	/// Test graph for the local player's hero. It adds MOVE_TO_POINT edges so the hero can be sent
	/// to a point, and MoveToPoint leaves when a target is found.
	/// </summary>
	protected void InitAttackTestFsm()
	{
		Idle idle = new Idle(this);
		idle.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
		fsm.AddState(idle);
		
		FindTarget findTarget = new FindTarget(this);
		findTarget.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		findTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		findTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
		findTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		findTarget.AddTransition(HeroTransitionType.MOVE_TO_POINT, HeroStateType.MOVE_TO_POINT);
		fsm.AddState(findTarget);
		
		FollowTarget followTarget = new FollowTarget(this);
		followTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		followTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
		followTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		followTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		followTarget.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		followTarget.AddTransition(HeroTransitionType.MOVE_TO_POINT, HeroStateType.MOVE_TO_POINT);
		fsm.AddState(followTarget);
		
		// Attack
		AttackTarget AttackTarget = new AttackTarget(this);
		AttackTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
		AttackTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		AttackTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		AttackTarget.AddTransition(HeroTransitionType.MOVE_TO_POINT, HeroStateType.MOVE_TO_POINT);
		fsm.AddState(AttackTarget);

		// MoveToPoint has no LOST_TARGET exit, so it stays until FOUND_TARGET, FREEZE or GAMEOVER
		// fires.
		MoveToPoint moveToPoint = new MoveToPoint(this);
		moveToPoint.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		moveToPoint.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		moveToPoint.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		fsm.AddState(moveToPoint);

	}
	/// <summary>
	/// Test graph for the other side: search, follow and attack only, with no skill, avenge or
	/// move-to-point edges.
	/// </summary>
	protected void InitPassiveDefenseTestFsm()
	{
		Idle idle = new Idle(this);
		idle.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
		fsm.AddState(idle);
		
		FindTarget findTarget = new FindTarget(this);
		findTarget.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		findTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		findTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
		findTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		fsm.AddState(findTarget);
		
		FollowTarget followTarget = new FollowTarget(this);
		followTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
		followTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
		followTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		followTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		followTarget.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
		fsm.AddState(followTarget);
		
		// Attack
		AttackTarget AttackTarget = new AttackTarget(this);
		AttackTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
		AttackTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
		AttackTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
		fsm.AddState(AttackTarget);
	}
	/// <summary>
	/// Runs the current state's Act once per frame. It does nothing before Init has built the FSM,
	/// while the hero is a UI hero, or while no state is current.
	/// </summary>
	private void UpdateFsm()
	{
		if(fsm != null)
			if(!_isUiHero)
				if(fsm.currentState != null)
					fsm.currentState.Act();
	}
	
	#endregion
	//-------------------------------------------------------------------------
	#region FSM_Init
	public void Init(HeroObject heroObj, bool highPolygon = true, bool isUiHero = false)
	{
		// Stores the arguments, then creates the hero info UI for non-UI heroes. It computes hp
		// and damage before building the body, so stats are ready for the handlers that follow.
		this.heroObject = heroObj;
		_highPolygon = highPolygon;
		isFreeze = false;
		_isUiHero = isUiHero;

		if(Main.instance.gameMode == Main.GameModeType.BUILD && heroObj.sleepStartTime != 0)
		{
			heroObject.sleepStartTime = heroObj.sleepStartTime;
		}

		// UI heroes get no floating info UI, so _uiHeroInfo stays null and the Show and Hide calls
		// become no-ops.
		if(!isUiHero)
		{
			_uiHeroInfo = NguiController.instance.CreateUIHeroInfo(heroObject);
		}

		// 스텟 계산
		heroObject.CalcuteHpAndDamage();
		
		// Order matters: the materials must exist before InitCreator copies them into parts, and
		// the handlers must exist before any target, move or damage call is forwarded.
		InitMaterial();
		InitCreator();
		InitFindTargetHandler();
		InitMoveHandler();
		InitAttackHandler();
		InitDestructionHandler();
		
		// Skills and the skill UI are created only in combat and replay modes, and only for the
		// local player's heroes or for any hero during replay.
		if(Main.instance.gameMode == Main.GameModeType.ATTACK ||
			Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION ||
			Main.instance.gameMode == Main.GameModeType.TRAINING ||
			Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
			Main.instance.gameMode == Main.GameModeType.DEFENSE ||
			Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION ||
		   Main.instance.gameMode == Main.GameModeType.REPLAY)
		{
			if(heroObject.isMine || Main.instance.gameMode == Main.GameModeType.REPLAY)
			{
				InitAllSkill();
			}
		}

		// BUILD and every mode not listed fall to the default branch and mark heroes that are not
		// the local player's as attackers.
		switch(Main.instance.gameMode)
		{
		case Main.GameModeType.ATTACK :
		case Main.GameModeType.ATTACK_MISSION :
		case Main.GameModeType.TRAINING :
		case Main.GameModeType.GUILD_ATTACK :

			_isAttacker = heroObject.isMine;
			break;
		case Main.GameModeType.REPLAY:
			break;
		default :
			_isAttacker = !heroObject.isMine;
			break;
		}

		// A new FSM is built on every Init. For a game mode with no branch below, including any
		// mode not named, it stays empty.
		fsm = new Fsm<HeroTransitionType, HeroStateType>();
		
		if(Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			InitBuildModeFsm();
		}
		else if(Main.instance.gameMode == Main.GameModeType.ATTACK || 
			Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION ||
			Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
			Main.instance.gameMode == Main.GameModeType.TRAINING)
		{
			// In attack modes, a hero whose owner's enemy is the local player is a defender and
			// gets the passive defence graph. Every other hero gets the attack graph.
			if(heroObject.playerData.enemyPlayerData == Main.instance.myPlayerDataManager.playerData)
			{
				//PassiveDefenseHero
				InitPassiveDefenseFsm();
			}
			else
			{
				InitAttackModeFsm();
			}
		}
		else if(Main.instance.gameMode == Main.GameModeType.DEFENSE || Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION)
		{
			InitDefenseModeFsm();
		}
		else if(Main.instance.gameMode == Main.GameModeType.REPLAY)
		{
			InitPassiveDefenseReplayFsm();
		}
		else if(Main.instance.gameMode == Main.GameModeType.TEST)
		{
			// In TEST, the local player's heroes attack and all others defend passively.
			if(heroObject.playerData == Main.instance.myPlayerDataManager.playerData)
			{
				InitAttackTestFsm();
			}
			else
			{
				InitPassiveDefenseTestFsm();
			}
		}
	}

	private void InitFindTargetHandler()
	{
		// Every hero searches for targets with the GROUND handler type.
		this.findTargetHandler = FindTargetHandler.Create(heroObject, FindTargetHandlerType.GROUND);
	}

	private void InitMoveHandler()
	{
		// The move handler is a component added to this GameObject, so each Init call adds another
		// HeroMoveHandler.
		var handler = this.gameObject.AddComponent<HeroMoveHandler>();
		handler.Init(heroObject);
		this.moveHandler = handler;
	}

	private void InitAttackHandler()
	{
		this.attackHandler = AttackHandler.Create(AttackHandlerType.SINGLE_ATTACK, heroObject);
	}

	private void InitDestructionHandler()
	{
		this.destructionHandler = DestructionHandler.Create(DestructionHandlerType.GHOST, heroObject);
	}

	/// <summary>
	/// Fills _materialSkin, _materialFace, _materialN and _materialHair from the outline or plain
	/// resources. Each resource is loaded once and then cached in its field.
	/// </summary>
	public void InitMaterial()
	{
		if(INI.OutLine && _highPolygon)
		{
			if(_materialNormalSkin_OutLine == null)
				_materialNormalSkin_OutLine = ResourceManager.instance.LoadResource<Material>(INI.NormalSkin_Outline);
			
			_materialSkin = _materialNormalSkin_OutLine;
			
			if(_materialNormalFace_OutLine == null)
				_materialNormalFace_OutLine = ResourceManager.instance.LoadResource<Material>(INI.NormalFace_Outline);
			
			_materialFace = _materialNormalFace_OutLine;
			
			if(_materialNormal_OutLine == null)
				_materialNormal_OutLine = ResourceManager.instance.LoadResource<Material>(INI.Normal_Outline);
			
			_materialN = _materialNormal_OutLine;
			
			if(_materialNormalHair_OutLine == null)
				_materialNormalHair_OutLine = ResourceManager.instance.LoadResource<Material>(INI.Normal_Outline);
			
			_materialHair = _materialNormalHair_OutLine;
		}
		else
		{
			if(_materialNormalSkin == null)
				_materialNormalSkin = ResourceManager.instance.LoadResource<Material>(INI.NormalSkin);
			
			_materialSkin = _materialNormalSkin;
			
			if(_materialNormalFace == null)
				_materialNormalFace = ResourceManager.instance.LoadResource<Material>(INI.NormalFace);
			
			_materialFace = _materialNormalFace;
			
			if(_materialNormal == null)
				_materialNormal = ResourceManager.instance.LoadResource<Material>(INI.Normal);
			
			_materialN = _materialNormal;
			
			if(_materialNormalHair == null)
				_materialNormalHair = ResourceManager.instance.LoadResource<Material>(INI.Normal);
			
			_materialHair = _materialNormalHair;
		}
	}
	
	// Slot 지정하여 Parts 생성(게임오브젝트 컨테이너 생성, 장착)
	//============================================================

	public void InitCreator()
	{
		// Builds the base body from heroObject.equipmentList. Then, for each entry in
		// slotEquipmentList, it replaces that slot through ChangeParts, which removes the existing
		// part, creates the new one and rearranges all parts again.
		CreateHeroAll();
		HeroEquipmentResourceTable heroEquipmentResourceTable = null;
		
		// The resource table is looked up by the slot entry's resourceId before being handed to
		// ChangeParts.
		if(heroObject.slotEquipmentList.Count > 0)
		{
			foreach(KeyValuePair<HeroEquipSlotType, HeroEquipmentProductTable> data in heroObject.slotEquipmentList)
			{
				heroEquipmentResourceTable = HeroTable.instance.GetHeroEquipmentResourceTable(data.Value.resourceId);
				ChangeParts(data.Key, heroEquipmentResourceTable);
			}
		}
	}
	
	/// <summary>
	/// The bones come first because ArrangeEquips rebinds every part's skinned meshes to
	/// animatorBones, and parts are created between the two steps.
	/// </summary>
	public void CreateHeroAll()
	{
		InitCreatorBone();
		InitCreatorShadow();
		FillParts();
		ArrangeEquips();
	}
	
	public void InitCreatorBone()
	{
		// The bone prefab comes from the hero's resource table. It is reparented with its local
		// transform reset, so it sits exactly on the hero root.
		GameObject _bone = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(heroObject.heroResourceTable.bone), transform.position, Quaternion.Euler(0, 0, 0)) as GameObject;
		_bone.layer = LayerMask.NameToLayer("Hero");
		_bone.transform.parent = this.transform;
		_bone.transform.localPosition = Vector3.zero;
		_bone.transform.localRotation = Quaternion.identity;
		_bone.transform.localScale = Vector3.one;
		
		
		animator = _bone.GetComponent<Animator>();
		
		if(animator != null)
		{
			animator.runtimeAnimatorController = ResourceManager.instance.LoadResource<RuntimeAnimatorController>(heroObject.heroResourceTable.controller);
			// Root motion is off, so the animation does not move the hero. Movement goes through
			// the move handler instead.
			animator.applyRootMotion = false;
		}
		
		rootBoneTransform = _bone.transform;
		// The bone prefab must contain a child named "Bip001", or Find returns null and this line
		// throws. transformShot and transformHead stay null if the named bones are absent, and
		// CreateEffectSleep relies on transformHead.
		animatorBones = _bone.transform.Find("Bip001").gameObject.GetComponentsInChildren<Transform>();
		
		foreach(Transform tmpTransform in animatorBones)
		{
			if(string.Equals(tmpTransform.name, "Bip001 R Hand"))
			{
				transformShot = tmpTransform;
			}
			
			if(string.Equals(tmpTransform.name, "Bip001 Head"))
			{
				transformHead = tmpTransform;
			}
		}
	}
	
	public void InitCreatorShadow()
	{
		// The shadow is parented under the hero with a reset local transform, and IsShadow toggles
		// it afterwards.
		GameObject _shadowPre = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(INI.Shadow)) as GameObject;
		_shadowPre.layer = LayerMask.NameToLayer("Hero");
		_shadowPre.transform.parent = gameObject.transform;
		_shadowPre.transform.localRotation = Quaternion.identity;
		_shadowPre.transform.localPosition = Vector3.zero;
		_shadowPre.transform.localScale = Vector3.one;
		
		_shadowGo = _shadowPre;
	}
	
	// 화장, 재질 변경
	//============================================================
	// 전체 파츠에 대한 애니메이션 본 연동
	//애니메이션 본 연동
	public void ArrangeEquips()
	{
		// Rebinds and shows the meshes first, then tints them. The tint step only touches parts
		// whose goParts is active, so the order matters.
		Arrange_EquipsGameObject();
		Arrange_EquipsMaterial();
	}
	public void Arrange_EquipsGameObject()
	{
		// GetComponentsInChildren without the inactive flag returns only active renderers. Each
		// one is bound to the body skeleton, so all parts animate with the body.
		SkinnedMeshRenderer[] meshes = GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach(SkinnedMeshRenderer m in meshes)
		{
			m.bones = animatorBones;
		}

		//skin load
		for(int i = 0; i < (int)HeroEquipSlotType.SLOT_COUNT; i++)
		{
			// First pass: activate every spawned part. The four data-only slots are skipped
			// because they have no GameObject.
			if(i == (int)HeroEquipSlotType.HAIRCOLOR || i == (int)HeroEquipSlotType.SKINCOLOR || i == (int)HeroEquipSlotType.UPUNDERWEAR || i == (int)HeroEquipSlotType.LOWUNDERWEAR)
			{
				continue;
			}
			if(!goEquipList.ContainsKey((HeroEquipSlotType) i))
			{
				continue;
			}
			if(goEquipList[(HeroEquipSlotType) i] == null)
			{
				continue;
			}
			if(!goEquipList[(HeroEquipSlotType) i].goParts)
			{
				continue;
			}
			goEquipList[(HeroEquipSlotType)i].goParts.SetActive(true);
		}

		//delete or convert arrange
		for(int i = 0; i < (int)HeroEquipSlotType.SLOT_COUNT; i++)
		{
			// Second pass: parts carrying HeroEquipResource_Compress change other slots. Slot ids
			// in their lists are cast straight to HeroEquipSlotType.
			if(i == (int)HeroEquipSlotType.HAIRCOLOR || i == (int)HeroEquipSlotType.SKINCOLOR || i == (int)HeroEquipSlotType.UPUNDERWEAR || i == (int)HeroEquipSlotType.LOWUNDERWEAR)
			{
				continue;
			}
			if(!goEquipList.ContainsKey((HeroEquipSlotType) i))
			{
				continue;
			}
			if(goEquipList[(HeroEquipSlotType) i] == null)
			{
				continue;
			}
			if(!goEquipList[(HeroEquipSlotType) i].goParts)
			{
				continue;
			}
			// A part can ask other slots to switch to their second (compressed) mesh, or to hide
			// entirely. Slots listed in compressPartsID that are not equipped are skipped.
			if(goEquipList[(HeroEquipSlotType)i].goParts.GetComponent<HeroEquipResource_Compress>())
			{
				HeroEquipResource_Compress heroEquipResource_Compress = goEquipList[(HeroEquipSlotType)i].goParts.GetComponent<HeroEquipResource_Compress>();
				int[] compressPartsID = heroEquipResource_Compress.compressPartsID;
				int[] deletePartsID = heroEquipResource_Compress.deletePartsID;
				if(compressPartsID.Length > 0)
				{
					for(int j = 0; j < compressPartsID.Length; j++)
					{
						if(!goEquipList.ContainsKey((HeroEquipSlotType)compressPartsID[j]) || goEquipList[(HeroEquipSlotType)compressPartsID[j]] == null || !goEquipList[(HeroEquipSlotType)compressPartsID[j]].goParts)
							continue;
						// Only slots whose part has at least two active skinned meshes are
						// switched. The first mesh is treated as the normal version and the second
						// as the compressed one.
						Component[] sMeshList = goEquipList[(HeroEquipSlotType)compressPartsID[j]].goParts.GetComponentsInChildren<SkinnedMeshRenderer>();

						if(sMeshList.Length > 1)
						{
							//일반버전
							(sMeshList[0] as SkinnedMeshRenderer).gameObject.SetActive(false);
							//압축버전
							(sMeshList[1] as SkinnedMeshRenderer).gameObject.SetActive(true);
						}
					}
				}
				if(deletePartsID.Length > 0)
				{
					for(int j = 0; j < deletePartsID.Length; j++)
					{
						if(goEquipList.ContainsKey((HeroEquipSlotType) deletePartsID[j]) && goEquipList[(HeroEquipSlotType) deletePartsID[j]] != null && goEquipList[(HeroEquipSlotType) deletePartsID[j]].goParts)
						{
							goEquipList[(HeroEquipSlotType)deletePartsID[j]].goParts.SetActive(false);
						}
					}  
				}
			}
		}

		//compress view
		for(int i = 0; i < (int)HeroEquipSlotType.SLOT_COUNT; i++)
		{
			// Third pass: for every spawned part except FACE that still has more than one active
			// skinned mesh, the first mesh is turned on and the second off.
			if(i == (int)HeroEquipSlotType.HAIRCOLOR || i == (int)HeroEquipSlotType.SKINCOLOR || i == (int)HeroEquipSlotType.UPUNDERWEAR || i == (int)HeroEquipSlotType.LOWUNDERWEAR)
			{
				continue;
			}
			if(!goEquipList.ContainsKey((HeroEquipSlotType) i))
			{
				continue;
			}
			if(goEquipList[(HeroEquipSlotType) i] == null)
			{
				continue;
			}
			if(!goEquipList[(HeroEquipSlotType) i].goParts)
			{
				continue;
			}
			Component[] component = goEquipList[(HeroEquipSlotType) i].goParts.GetComponentsInChildren<SkinnedMeshRenderer>();
			if(component.Length > 1 && i != (int)HeroEquipSlotType.FACE)
			{
				(component[0] as SkinnedMeshRenderer).gameObject.SetActive(true);
				(component[1] as SkinnedMeshRenderer).gameObject.SetActive(false);
			}
		}
	}
	private void Arrange_EquipsMaterial()
	{
		// Hair runs first so that _colorHair is set before SetSkinColor(slot) applies it to
		// hair-coloured sub-materials of other parts.
		SetHairColor();
		SetSkinColor();
	}
	
	#endregion
	//-------------------------------------------------------------------------
		#region Harif_Bareskin_Method
	public void SetHairColor()
	{
		// Parses the three loaded strings into an opaque colour. For example, "120,80,40" gives
		// (120,80,40,255). The text must split into at least three entries, or indexing throws.
		_colorHair = new Color32((byte)System.Convert.ToInt32(_strArrHaircolorData[0]), 
		                        (byte)System.Convert.ToInt32(_strArrHaircolorData[1]),
		                        (byte)System.Convert.ToInt32(_strArrHaircolorData[2]),
		                        255);
		SetHairColor(_colorHair);
	}

	public void SetHairColor(Color32 color)
	{
		// Applies only when the HAIR part exists, is active and has a
		// HeroEquipResource_MaterialInfo whose haircolorMatID is 0 or more and inside the
		// renderer's material array.
		if(!goEquipList.ContainsKey(HeroEquipSlotType.HAIR))
		{
			return;
		}
		HeroEquipResource_MaterialInfo materialInfo;
		int Hairmat;
		if(goEquipList[HeroEquipSlotType.HAIR] != null && goEquipList[HeroEquipSlotType.HAIR].goParts && goEquipList[HeroEquipSlotType.HAIR].goParts.GetComponent<HeroEquipResource_MaterialInfo>() &&
		   goEquipList[HeroEquipSlotType.HAIR].goParts.activeSelf)
		{
			materialInfo = goEquipList[HeroEquipSlotType.HAIR].goParts.GetComponent<HeroEquipResource_MaterialInfo>();
			Hairmat = materialInfo.haircolorMatID;
		
			// A negative haircolorMatID means the part has no tintable hair material.
			if(Hairmat > -1)
			{
				Material[] tmpMeterials = goEquipList[HeroEquipSlotType.HAIR].goParts.GetComponentInChildren<Renderer>().materials;
				
				if(tmpMeterials.Length > Hairmat)
				{
					Texture mainTexture = tmpMeterials[Hairmat].mainTexture;
					
					// A new copy of _materialHair replaces the hair entry. It keeps that entry's
					// texture and takes the tint, and the replaced material is destroyed.
					_matHair = (Material) Instantiate(_materialHair);
					_matHair.mainTexture = mainTexture;
					_matHair.color = color;
					RenriVoUtility.DestroyImmediate(tmpMeterials[Hairmat]);
					tmpMeterials[Hairmat] = _matHair;
					
					Renderer renderer = goEquipList[HeroEquipSlotType.HAIR].goParts.GetComponentInChildren<Renderer>();
					renderer.materials = tmpMeterials;
					
					// After assignment, any entry in the local array that the renderer does not
					// report back is destroyed so that it is not left unreferenced.
					for(int i = 0; i < renderer.materials.Length; i++)
					{
						if(renderer.materials[i] != tmpMeterials[i])
						{
							RenriVoUtility.DestroyImmediate(tmpMeterials[i]);
						}
					}
				}
			}
		}
	}
	
	public void SetSkinColor()
	{
		// Same parsing as hair. The skin colour also tints both underwear materials and becomes
		// the face colour.
		_colorSkin = new Color32((byte)System.Convert.ToInt32(_strArrSkincolorData[0]), 
		                        (byte)System.Convert.ToInt32(_strArrSkincolorData[1]),
		                        (byte)System.Convert.ToInt32(_strArrSkincolorData[2]),
		                        255);
		
		// _matUpun and _matLoun exist only if the matching underwear slot loaded a "_Mat"
		// resource.
		if(_matUpun != null)
			_matUpun.color = _colorSkin;
		
		if(_matLoun != null)
			_matLoun.color = _colorSkin;
		
		_colorFace = _colorSkin;
		
		// Skin tint is pushed only to these six slots. Other slots keep their materials.
		SetSkinColor(HeroEquipSlotType.UPPER);
		SetSkinColor(HeroEquipSlotType.LOWER);
		SetSkinColor(HeroEquipSlotType.GLOVES);
		SetSkinColor(HeroEquipSlotType.SHOES);
		SetSkinColor(HeroEquipSlotType.FACE);
		SetSkinColor(HeroEquipSlotType.HANDITEM);
	}
	public void SetSkinColor(HeroEquipSlotType slotType)
	{
		// Works on the first Renderer under the part and only when the part is active and has
		// material info. Each id of -1 or below is skipped.
		if(!goEquipList.ContainsKey(slotType))
		{
			return;
		}
		HeroEquipResource_MaterialInfo materialInfo;
		int FaceMat;
		int HairMat;
		int UpunMat;
		int LounMat;
		
		if(goEquipList[slotType] != null && goEquipList[slotType].goParts && goEquipList[slotType].goParts.GetComponent<HeroEquipResource_MaterialInfo>() &&
		   goEquipList[slotType].goParts.activeSelf)
		{
			materialInfo = goEquipList[slotType].goParts.GetComponent<HeroEquipResource_MaterialInfo>();
			FaceMat = materialInfo.facecolorMatID;
			HairMat = materialInfo.haircolorMatID;
			UpunMat = materialInfo.upunMatID;
			LounMat = materialInfo.lounMatID;
			
			// facecolorMatID is used as an index without a length check, so it must be inside the
			// renderer's material array.
			if(FaceMat > -1)
			{
				Material[] tmpMeterials = goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials;
				tmpMeterials[FaceMat].color = _colorFace;
				goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials = tmpMeterials;
			}
			
			if(HairMat > -1)
			{
				Material[] tmpMeterials = goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials;
				
				if(tmpMeterials.Length > HairMat)
				{
					tmpMeterials[HairMat].color = _colorHair;
				}
				goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials = tmpMeterials;
			}
			// The shared underwear instance is swapped in, so later colour changes to _matUpun
			// show on every part that holds it.
			if(UpunMat > -1 && _matUpun != null)
			{
				Material[] tmpMeterial = goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials;
				RenriVoUtility.DestroyImmediate(tmpMeterial[UpunMat]);
				tmpMeterial[UpunMat] = _matUpun;
				
				goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials = tmpMeterial;
			}
			
			if(LounMat > -1 && _matLoun != null)
			{
				Material[] tmpMeterial = goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials;
				RenriVoUtility.DestroyImmediate(tmpMeterial[LounMat]);
				tmpMeterial[LounMat] = _matLoun;
				
				goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials = tmpMeterial;
				
			}
		}
	}
	#endregion
	//-------------------------------------------------------------------------
	#region Parts_Method
	//현재 착용중인 파츠만 게임오브젝트 컨테이너 생성, 화장
	public void FillParts()
	{
		// Walks slots in enum order and creates a part for each entry of equipmentList that has a
		// resource name.
		HeroEquipSlotType slotType = HeroEquipSlotType.FACE;
		
		for(int i = 0; i < (int)HeroEquipSlotType.SLOT_COUNT; i++)
		{
			slotType = (HeroEquipSlotType) i;
			if(heroObject.equipmentList.ContainsKey(slotType))
			{
				// Entries whose resourceName is null are skipped, so no part or data entry is made
				// for them.
				if(heroObject.equipmentList[slotType].resourceName == null)
				{
					continue;
				}
				CreateEquip(slotType, heroObject.equipmentList[slotType]);
			}
		}
	}
	
	// remove parts
	public void RemoveParts(HeroEquipSlotType slotType)
	{
		// Only slots with a spawned GameObject are removed. Data-only slots, whose goParts is
		// null, stay in goEquipList, and CreateEquipObj later updates them in place.
		if(goEquipList.ContainsKey(slotType) && goEquipList[slotType].goParts != null)
		{
			// The true argument includes inactive renderers, so material instances on hidden
			// compressed meshes are destroyed as well.
			Renderer[] renderers = goEquipList[slotType].goParts.GetComponentsInChildren<Renderer>(true);
			
			if(renderers.Length > 0)
			{
				foreach(Renderer renderer in renderers)
				{
					Material[] materials = renderer.materials;
					foreach(Material material in materials)
					{
						RenriVoUtility.DestroyImmediate(material);
					}
				}
			}
			
			// Destroy is deferred to the end of the frame, but the dictionary entry is removed at
			// once, so the slot can be created again straight away.
			Destroy(goEquipList[slotType].goParts);
			goEquipList.Remove(slotType);
		}
	}
	
	// change parts
	public void ChangeParts(HeroEquipSlotType slotType, HeroEquipmentResourceTable equipmentResourceTable)
	{
		// Removal must precede creation, because CreateEquip adds mesh slots with Dictionary.Add.
		// The rearrange then re-binds bones and reapplies the tints for every part.
		RemoveParts(slotType);
		CreateEquip(slotType, equipmentResourceTable);
		ArrangeEquips();
	}
	
	public List<HeroEquipmentResourceTable> GetParts()
	{
		List<HeroEquipmentResourceTable> partsList = new List<HeroEquipmentResourceTable>();
		
		HeroEquipSlotType slotType = HeroEquipSlotType.FACE;
		for(int i = 0; i < (int)HeroEquipSlotType.SLOT_COUNT; i++)
		{
			slotType = (HeroEquipSlotType) i;
			// Returns the resource tables in slot order. A spawned part counts, and so does a
			// data-only entry in one of the four colour or underwear slots.
			if(goEquipList.ContainsKey((HeroEquipSlotType)i))
			{
				//로드된 파츠
				if(goEquipList[(HeroEquipSlotType)i].goParts != null)
				{
					partsList.Add(goEquipList[(HeroEquipSlotType)i].heroEquipmentResourceTable);
				}
				//입려된 데이타 형식으로 로드된 파츠
				else if(slotType == HeroEquipSlotType.HAIRCOLOR || slotType == HeroEquipSlotType.SKINCOLOR || 
				   slotType == HeroEquipSlotType.UPUNDERWEAR || slotType == HeroEquipSlotType.LOWUNDERWEAR)
				{
					partsList.Add(goEquipList[(HeroEquipSlotType)i].heroEquipmentResourceTable);
				}
			}
		}
		return partsList;
	}
	
	/// <summary>
	/// Builds the resource path of a part from its name.
	/// </summary>
	public string GetFullPath(string path)
	{
		// Splits the name on underscores and nests it under its first three segments. For example,
		// "a_b_c_d" gives "a/b/c/a_b_c_d/a_b_c_d". Fewer than three segments make the indexing
		// throw.
		string[] fullpath = path.Split('_');
		return	fullpath[0] + "/" + fullpath[1] + "/" + fullpath[2] +"/" + path + "/" + path;
	}
	
	public void SetHairColorData(string resourcePath)
	{
		string filePath = GetFullPath(resourcePath);
		// The colour text asset sits next to the part under the "_Text" suffix. If it fails to
		// load, the previous strings stay in place.
		TextAsset temp = ResourceManager.instance.LoadResource<TextAsset>(filePath + "_Text");
		if(temp != null)
		{
			_strArrHaircolorData = temp.text.Split(',');
		}
	}
	
	public void SetSkinColorData(string resourcePath)
	{
		string filePath = GetFullPath(resourcePath);
		TextAsset temp = ResourceManager.instance.LoadResource<TextAsset>(filePath + "_Text");
		if(temp != null)
		{
			_strArrSkincolorData = temp.text.Split(',');
		}
	}
	
	public GoEquip CreateEquipObj(HeroEquipSlotType slotType, HeroEquipmentResourceTable heroEquipmentResourceTable)
	{
		GoEquip goEquip = null;
		
		// An existing slot gets its table replaced in place and the method returns null. Only a
		// newly added entry is returned.
		if(goEquipList.ContainsKey(slotType))
		{
			goEquipList[slotType].heroEquipmentResourceTable = heroEquipmentResourceTable;
		}
		else
		{
			goEquip = new GoEquip();
			goEquip.goParts = null;
			goEquip.heroEquipmentResourceTable = heroEquipmentResourceTable;
			goEquipList.Add(slotType, goEquip);
		}
		return goEquip;
	}

	#endregion
	
	//-------------------------------------------------------------------------
	#region Comp_Method
	//기본장비(header, hair, shirt, pant, glove, shoes, weapon)
	public void CreateEquip(HeroEquipSlotType slotType, HeroEquipmentResourceTable heroEquipmentResourceTable)
	{
		// Dispatches on slot type. Mesh slots spawn a prefab, the underwear slots build a tinted
		// skin material, and the colour slots load colour text. Every branch except failed loads
		// records the slot in goEquipList.
		string resourcePath = heroEquipmentResourceTable.resourceName;
		string filePath = GetFullPath(resourcePath);
		
		GoEquip goEquip = null;
		
		switch(slotType)
		{
		case HeroEquipSlotType.FACE:
		case HeroEquipSlotType.HAIR:
		case HeroEquipSlotType.UPPER:
		case HeroEquipSlotType.LOWER:
		case HeroEquipSlotType.GLOVES:
		case HeroEquipSlotType.SHOES:
		case HeroEquipSlotType.SHOULDER:
		case HeroEquipSlotType.HANDITEM:
		case HeroEquipSlotType.BACK:
		case HeroEquipSlotType.FACEACC:
		case HeroEquipSlotType.HAIRACC:
		case HeroEquipSlotType.NECKLACE:
		case HeroEquipSlotType.BRACERS:
		case HeroEquipSlotType.GREAVES:
		case HeroEquipSlotType.RING:
			// Low-polygon heroes load the "_low" variant. For example, "a/b/c/x/x" becomes
			// "a/b/c/x/x_low_Prefab".
			if(!_highPolygon)
			{
				filePath += "_low";
			}
			
			goEquip = new GoEquip();
			// If the prefab is missing, the method returns before touching goEquipList or
			// equipmentList.
			GameObject equip = ResourceManager.instance.LoadResource<GameObject>(filePath + "_Prefab");
			
			if(equip == null)
			{
				return;
			}
			
			GameObject instancedEquip = GameObject.Instantiate(equip) as GameObject;
			instancedEquip.transform.parent = this.transform;
			instancedEquip.transform.localPosition = Vector3.zero;
			instancedEquip.transform.localRotation = Quaternion.identity;
			instancedEquip.transform.localScale = Vector3.one;
			instancedEquip.layer = LayerMask.NameToLayer("Hero");
			goEquip.goParts = instancedEquip;
			goEquip.heroEquipmentResourceTable = heroEquipmentResourceTable;

			// The slot is added to the hero's equipment record if absent, but an existing record
			// entry is not overwritten.
			if(!heroObject.equipmentList.ContainsKey(slotType))
			{
				heroObject.equipmentList.Add(slotType, heroEquipmentResourceTable);
			}
			
			// Add throws if the slot already has an entry. This path relies on RemoveParts or a
			// fresh list having cleared it.
			goEquipList.Add(slotType, goEquip);
			
			// The part's own Animator and Bip001 skeleton are destroyed. Its meshes are rebound to
			// the body's bones in Arrange_EquipsGameObject.
			Animator go_SkinnedMeshRenderer = instancedEquip.GetComponent<Animator>();
			if(go_SkinnedMeshRenderer)
			{
				Destroy(go_SkinnedMeshRenderer);
			}
			
			Transform go_Skeleton = instancedEquip.transform.Find("Bip001");
			if(go_Skeleton != null)
			{
				GameObject clothBone = go_Skeleton.gameObject;
				
				if(clothBone)
				{
					Destroy(clothBone);
				}
			}
			
			// The material info is optional. Without it, every sub-material is replaced by a copy
			// of the face or normal material.
			HeroEquipResource_MaterialInfo information = instancedEquip.GetComponent<HeroEquipResource_MaterialInfo>();
			
			SkinnedMeshRenderer[] meshRenderers = instancedEquip.GetComponentsInChildren<SkinnedMeshRenderer>();
			
			foreach(SkinnedMeshRenderer meshRenderer in meshRenderers)
			{
				// Reading materials gives this renderer's own instances, and a replacement array
				// is built slot by slot, each keeping the old main texture.
				Material[] materials = meshRenderer.materials;
				Material[] instancedMaterials = new Material[materials.Length];
				
				for(int i = 0; i < materials.Length; i++)
				{
					Texture textureNode = materials[i].mainTexture;

					if(information != null)
					{
						// Underwear and hair sub-materials always become copies of _materialN, so
						// SetSkinColor and SetHairColor can later tint or swap them.
						if(information.lounMatID == i || information.upunMatID == i || information.haircolorMatID == i)
						{
							instancedMaterials[i] = Instantiate(_materialN) as Material;
							instancedMaterials[i].mainTexture = textureNode;
							continue;
						}
						else
						{
							bool isUnChangeMaterial = false;
							foreach(int id in information.unchangeMatID)
							{
								if(i == id)
								{
									isUnChangeMaterial = true;
								}
							}
							// Indices listed in unchangeMatID keep their existing material
							// unchanged.
							if(isUnChangeMaterial)
							{
								instancedMaterials[i] = materials[i];
								continue;
							}
						}
					}
					// Every other index gets a fresh copy of the face material on the FACE slot,
					// or of the normal material elsewhere.
					Material material = null;
					if(slotType == HeroEquipSlotType.FACE)
					{
						material = Instantiate(_materialFace) as Material;
					}
					else
					{
						material = Instantiate(_materialN) as Material;
					}
					
					material.mainTexture = textureNode;
					instancedMaterials[i] = material;
				}
				// The replaced instances are destroyed, and only those that were actually swapped
				// out are touched.
				for(int i = 0; i < materials.Length; i++)
				{
					if(instancedMaterials[i] != materials[i])
					{
						RenriVoUtility.DestroyImmediate(materials[i]);
					}
				}
				
				// updateWhenOffscreen keeps the bounds updating while the animation moves the
				// mesh, and the renderer goes onto the Hero layer.
				meshRenderer.materials = instancedMaterials;
				meshRenderer.updateWhenOffscreen = true;
				meshRenderer.gameObject.layer = LayerMask.NameToLayer("Hero");
				
				// Any new instance the renderer does not report back after assignment is
				// destroyed.
				for(int i = 0; i < materials.Length; i++)
				{
					if(instancedMaterials[i] != meshRenderer.materials[i])
					{
						RenriVoUtility.DestroyImmediate(instancedMaterials[i]);
					}
				}
			}
			
			// Every mesh part gets a disabled MaterialColorAnimator stored on its GoEquip entry.
			goEquipList[slotType].colorAnimator = instancedEquip.AddComponent<MaterialColorAnimator>();
			goEquipList[slotType].colorAnimator.enabled = false;
			break;
		case HeroEquipSlotType.UPUNDERWEAR:
			// Only the texture of the loaded "_Mat" material is used. It goes onto a copy of
			// _materialSkin, which SetSkinColor then tints.
			Material under_mat_upun = ResourceManager.instance.LoadResource<Material>(filePath + "_Mat");
			
			if(under_mat_upun != null)
			{
				// Assigning a new instance replaces the field without destroying the old _matUpun.
				_matUpun = Instantiate(_materialSkin) as Material;
				_matUpun.mainTexture = under_mat_upun.mainTexture;
				CreateEquipObj(HeroEquipSlotType.UPUNDERWEAR, heroEquipmentResourceTable);
			}
			break;
		case HeroEquipSlotType.LOWUNDERWEAR:
			Material under_mat_loun = ResourceManager.instance.LoadResource<Material>(filePath + "_Mat");
			
			if(under_mat_loun != null)
			{
				_matLoun = Instantiate(_materialSkin) as Material;
				_matLoun.mainTexture = under_mat_loun.mainTexture;
				CreateEquipObj(HeroEquipSlotType.LOWUNDERWEAR, heroEquipmentResourceTable);
			}
			break;
		case HeroEquipSlotType.HAIRCOLOR:
			// The colour text is loaded first, then the slot is recorded. SetHairColor() reads the
			// data during the next ArrangeEquips.
			SetHairColorData(resourcePath);
			CreateEquipObj(HeroEquipSlotType.HAIRCOLOR, heroEquipmentResourceTable);
			break;
		case HeroEquipSlotType.SKINCOLOR:
			SetSkinColorData(resourcePath);
			CreateEquipObj(HeroEquipSlotType.SKINCOLOR, heroEquipmentResourceTable);
			break;
		default:
			break;
		}
	}

	private void InitAllSkill()
	{
		// Each skill object is made only if the hero has that skill table. The skill info UI
		// exists only when there is an active skill.
		if(heroObject.currentHeroPassiveSkillTable != null)
		{
			passiveSkill = CompSkillObject.Create(heroObject, heroObject.currentHeroPassiveSkillTable);
		}

		if(heroObject.currentHeroActiveSkillTable != null)
		{
			activeSkill = CompSkillObject.Create(heroObject, heroObject.currentHeroActiveSkillTable);
			_uiHeroSkillInfo = NguiController.instance.CreateUIHeroSkillInfo(heroObject);
		}
	}

	public void DestroyAllSkill(bool forceDestruction)
	{
		// DestroyHeroUi runs after each step. Because Destroy is deferred and the fields are not
		// cleared, the repeated calls target the same objects.
		DestroyActiveSkill(forceDestruction);
		DestroyPassiveSkill();
		
		DestroyHeroUi();
	}

	public void DestroyActiveSkill(bool forceDestruction)
	{
		if(activeSkill != null)
		{
			activeSkill.Destroy(forceDestruction);
		}
		
		DestroyHeroUi();
	}

	public void DestroyPassiveSkill()
	{
		if(passiveSkill != null)
		{
			passiveSkill.Destroy(true);
		}
		
		DestroyHeroUi();
	}

	private void DestroyHeroUi()
	{
		// Removes both the skill info and the hero info widgets, so destroying any skill also
		// removes the hero's floating info.
		if(_uiHeroSkillInfo != null)
		{
			Destroy(_uiHeroSkillInfo.gameObject);
		}
		
		if(_uiHeroInfo != null)
		{
			Destroy(_uiHeroInfo.gameObject);
		}
	}

	public void UseActiveSkill(Vector3 pos)
	{
		if(activeSkill == null)
		{
			return;
		}

		// The skill's configured delay sets skillDelay and also how long the target marker lives.
		skillDelay = activeSkill.skillCommonTable.delay;
		
		_effectTargetPointGo = Instantiate(ResourceManager.instance.targetPointPrefab, pos, Quaternion.identity) as GameObject;
		// Invoke looks the method up by name, so renaming DestroyGoEffectTargetPoint stops the
		// marker from being destroyed.
		Invoke("DestroyGoEffectTargetPoint", skillDelay);
		
		// Skills that use the touch position fire at the touched point. The rest fire from the
		// hero's position at the time of the call.
		if(activeSkill.useTouchPosition)
		{
			_useSkillPos = pos;
		}
		else
		{
			_useSkillPos = transform.position;
		}
		
		// The TRIGGER_SKILL edge exists only in some graphs. The passive defence and test graphs
		// have no such edge from any state.
		fsm.PerformTransition(HeroTransitionType.TRIGGER_SKILL, true);
		
		
		// The hero turns to face the touched point. The vector keeps its height difference, so an
		// uneven point also tilts the hero.
		Vector3 skillVector = pos - transform.position;
		transform.rotation = Quaternion.LookRotation(skillVector);
		

		HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(heroObject.heroProductTable.heroType);
		
		if(heroTypeInfoTable != null && Settings.instance.sound && AudioController.IsValidAudioID(heroTypeInfoTable.skillVoiceAudioId))
		{
			AudioController.Play(heroTypeInfoTable.skillVoiceAudioId);
		}
		
		// The skill use, the current target and the touched point are recorded for replay.
		ReplayManager.instance.Record(ReplayCommand.HEROSKILL, this, targetObject, pos);
	}
	
	private void DestroyGoEffectTargetPoint()
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a late
		// call after destruction returns early.
		if(this == null)
		{
			return;
		}
		
		Destroy(_effectTargetPointGo);
	}
	
	public void DoSkill()
	{
		HideSkillInfo();
		
		// activeSkill must be non-null here. The skill fires at the point stored by the preceding
		// UseActiveSkill.
		activeSkill.UseSkill(_useSkillPos);
	}
	
	public void HideSkillInfo()
	{
		if(_uiHeroSkillInfo != null)
		{
			_uiHeroSkillInfo.Hide();
		}
	}

	public void ShowSkillInfo()
	{
		if(_uiHeroSkillInfo != null)
		{
			_uiHeroSkillInfo.Show();
		}
	}

	private void Update()
	{
		// The FSM is advanced from Unity's per-frame Update.
		UpdateFsm();
	}

	private void OnDestroy()
	{
		// The sleep effect is returned to the pool before its parent is torn down.
		DestroyEffectSleep();

		// Destroys the skill objects with forced destruction and removes both UI widgets.
		DestroyAllSkill(true);
		
		//파츠
		RenriVoUtility.DestroyImmediate(_matUpun);
		_matUpun = null;
		
		RenriVoUtility.DestroyImmediate(_matLoun);
		_matLoun = null;
		
		RenriVoUtility.DestroyImmediate(_matHair);
		_matHair = null;
		
		_strArrHaircolorData = null;
		_strArrSkincolorData = null;
		
		// Materials loaded from resources are only dereferenced here, never destroyed. Only the
		// per-hero instances above and the part materials below are destroyed.
		_materialSkin = null;
		_materialFace = null;
		_materialN = null;
		_materialHair = null;
		
		_materialNormalSkin = null;
		_materialNormalFace = null;
		_materialNormal = null;
		_materialNormalHair = null;
		_materialNormalSkin_OutLine = null;
		_materialNormalFace_OutLine = null;
		_materialNormal_OutLine = null;
		_materialNormalHair_OutLine = null;
		
		// Destroys the material instances on every renderer of every spawned part, including
		// inactive ones. The parts themselves go with the GameObject hierarchy.
		foreach(KeyValuePair<HeroEquipSlotType, GoEquip> data in goEquipList)
		{
			if(data.Value.goParts != null)
			{
				Renderer[] renderers = data.Value.goParts.GetComponentsInChildren<Renderer>(true);
				
				if(renderers.Length > 0)
				{
					for(int j = 0; j < renderers.Length; j++)
					{
						Material[] materials = renderers[j].materials;
						
						for(int i = 0; i < materials.Length; i++)
						{
							RenriVoUtility.DestroyImmediate(materials[i]);
						}
					}
				}
			}
		}

		// All references are cleared, so any call on this component after destruction finds nulls.
		heroObject = null;
		_shadowGo = null;
		GoEffectSleep = null;
		GoEffectCompleteSleep = null;

		_effectTargetPointGo = null;
		rootBoneTransform = null;
		animator = null;
		animatorBones = null;
		compFaceTexture = null;
		compCharacterController = null;
		goEquipList = null;
		transformShot = null;
		transformHead = null;
		
		
		
		
		_uiHeroSkillInfo = null;
		_uiHeroInfo = null;
		
		targetObject = null;
		originalTarget = null;
		path = null;
		passiveSkill = null;
		activeSkill = null;
		fsm = null;
	}
	
	public void ShowHeroInfo()
	{
		if(_uiHeroInfo != null)
		{
			_uiHeroInfo.Show();
		}
	}
	
	public void HideHeroInfo()
	{
		if(_uiHeroInfo != null)
		{
			_uiHeroInfo.Hide();
		}
	}
	
	private void OnEnable()
	{
		// Build mode shows no skill or info on enable.
		if(Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			return;
		}

		// passiveSkill is null until InitAllSkill has run, so an enable before Init does nothing
		// except try to show the hero info.
		if(passiveSkill != null)
		{
			passiveSkill.UseSkill();
		}

		ShowHeroInfo();
	}
	#endregion
	//-------------------------------------------------------------------------
	#region MOVE
	#region IFindTarget 구현부
	
	public void SearchTarget(Vector3 position, float searchRange,
	                         FindTargetCompleteEvent findTargetCompleteEvent)
	{
		// Search results come back through the callback, not a return value. Without a handler the
		// call is ignored and the callback never fires.
		if (findTargetHandler != null)
		{
			this.findTargetHandler.SearchTarget(position, searchRange, findTargetCompleteEvent);
		}
	}

	public int FindPath(AI.PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall, int DestinationRadius = -1)
	{
		if (findTargetHandler != null)
		{
			return this.findTargetHandler.FindPath(findPathCompleteEvent, ignoreWall, DestinationRadius);
		}

		// Returns -1 when no find-target handler exists.
		return -1;
	}
	public void SetTarget(IDestructible target)
	{
		if (findTargetHandler != null)
		{
			this.findTargetHandler.SetTarget(target);
		}
	}

	public void SetTargetByPosition(Vector3 targetPosition)
	{
		if (findTargetHandler != null)
		{
			this.findTargetHandler.SetTargetByPosition(targetPosition);
		}
	}

	public Vector3 GetTargetPosition()
	{
		if (findTargetHandler != null)
		{
			return this.findTargetHandler.GetTargetPosition();
		}

		// Returns the zero vector when no find-target handler exists.
		return new Vector3(0, 0, 0);
	}
	#endregion


	#region IFindPathMove 구현부
	public Vector3 GetMoveDirection()
	{
		// Forwards to the move handler that InitMoveHandler created.
		return this.moveHandler.GetMoveDirection();
	}
	public void InitMove()
	{
		if (this.moveHandler != null)
		{
			this.moveHandler.InitMove();
		}
	}
	
	public void Move()
	{
		if (this.moveHandler != null)
		{
			this.moveHandler.Move();
		}
	}

	public void Stop()
	{
		if (this.moveHandler != null)
		{
			this.moveHandler.Stop();
		}
	}

	public bool IsReachedDestination()
	{
		if (this.moveHandler != null)
		{
			return this.moveHandler.IsReachedDestination();
		}

		return false;
	}

	public void SetSpeed(float speed)
	{
		if (this.moveHandler != null)
		{
			this.moveHandler.SetSpeed(speed);
		}
	}

	public float GetSpeed()
	{
		if (this.moveHandler != null)
		{
			return this.moveHandler.GetSpeed();
		}

		// Returns -1 when no handler exists, so callers can tell this apart from a real speed.
		return -1.0f;
	}

	public bool IsMoving()
	{
		if (this.moveHandler != null)
		{
			return this.moveHandler.IsMoving();
		}

		return false;
	}

	public void ForcePath(List<Vector3> path)
	{
		if (this.moveHandler != null)
		{
			// The same list reference is passed on to the handler.
			List<Vector3> copyPath = path;

			this.moveHandler.ForcePath(copyPath);
		}
	}

	public Vector3 GetDestinationNode()
	{
		if (this.moveHandler != null)
		{
			return this.moveHandler.GetDestinationNode();
		}
		else
		{
			return Vector3.zero;
		}
	}

	public void SetPath(List<Vector3> path)
	{
		if (this.moveHandler != null)
		{
			this.moveHandler.SetPath(path);
		}
	}

	public void CleanUp()
	{
		if (this.moveHandler != null)
		{
			this.moveHandler.CleanUp();
		}
	}
	#endregion
	#endregion
	//-------------------------------------------------------------------------
	#region IRecordable 구현부
	public string id
	{
		get
		{
			// Replay identifies the hero by its id and by the hero type from its product table.
			// Both read as empty strings once heroObject is cleared.
			return this.heroObject != null ? this.heroObject.id : string.Empty;
		}
	}

	public string typeName
	{
		get
		{
			return this.heroObject != null ? this.heroObject.heroProductTable.heroType : string.Empty;
		}
	}
	#endregion
	//-------------------------------------------------------------------------
	#region IDestructible 구현부

	public int hp
	{
		get
		{
			// All damage state lives in the GHOST destruction handler made in Init, and these
			// members read and write it directly.
			return this.destructionHandler.hp;
		}
		set
		{
			this.destructionHandler.hp = value;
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
			return this.destructionHandler.attackablePosition;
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

	public bool isGroundType
	{
		get
		{
			return this.destructionHandler.isGroundType;
		}
	}

	public bool Damage(int damage, Vector3 attackDirection, object attacker)
	{
		// Returns false when there is no handler. Otherwise the handler's result is passed
		// straight back.
		if (this.destructionHandler != null)
		{
			return this.destructionHandler.Damage(damage, attackDirection, attacker);
		}

		return false;
	}

	public void Destruct()
	{
		if (this.destructionHandler != null)
		{
			// The FSM is forced into its GAMEOVER transition before the handler destructs, so
			// states stop acting on a dead hero. fsm must already exist.
			fsm.PerformTransition(HeroTransitionType.GAMEOVER, true);

			this.destructionHandler.Destruct();
		}
	}

	public void OnTargeted()
	{
		if (this.destructionHandler != null)
		{
			this.destructionHandler.OnTargeted();
		}
	}
	#endregion
	//-------------------------------------------------------------------------
	#region Attack

	public bool isAttacker {
		get
		{
			return _isAttacker;
		}
		set
		{
			_isAttacker = value;
		}
	}

	public void Attack()
	{
		// A frozen hero ignores attack requests. CancelAttack is not gated this way.
		if(isFreeze)
		{
			return;
		}
		if (this.attackHandler != null)
		{
			this.attackHandler.Attack();
		}
	}
	
	public void CancelAttack()
	{
		if (this.attackHandler != null)
		{
			this.attackHandler.CancelAttack();
		}
	}
	#endregion
	//-------------------------------------------------------------------------
	#region Ani


	public void PlayAniAction()
	{
		// The "Action" trigger fires only while the hero's state is IDLE.
		if(heroObject.state == HeroState.IDLE)
		{
			ChangeAnimation("Action", true);
		}
	}
	
	public void PlayAniUIAction()
	{
		ChangeAnimation("UIActionGet");
	}
	
	/// <summary>
	/// Changes the animation.
	/// </summary>
	/// <param name="stateName">State name.</param>
	/// <param name="immediatePlay">If set to <c>true</c> immediate play.</param>
	public void ChangeAnimation(string stateName, bool immediatePlay = false, bool isAnimatorPlay = false)
	{
		// Three paths: Play jumps at once to "Base Layer.<name>", a trigger parameter is set when
		// immediatePlay is true, or the animator cross-fades otherwise. Play takes priority over
		// the trigger.
		if(animator != null)
		{
			if(isAnimatorPlay)
			{
				// Animator.Update(0) applies the change in this same frame instead of waiting for
				// the next evaluation.
				stateName = "Base Layer." + stateName;
				animator.Play(stateName);
				animator.Update(0.0f);
				
				return ;
			}
			
			if(immediatePlay)
			{
				// In this path the name is a trigger parameter, so it gets no layer prefix.
				animator.SetTrigger(stateName);
				animator.Update(0.0f);
			}
			else
			{
				stateName = "Base Layer." + stateName;
				// The cross-fade duration is 0.1 of normalised time. For example, "Idle" fades
				// into "Base Layer.Idle".
				animator.CrossFade(stateName, 0.1f);
				animator.Update(0.0f);
			}
		}
	}
	
	/// <summary>
	/// Gets the current ani normalize time.
	/// </summary>
	/// <returns>The current ani normalize time.</returns>
	public float GetCurrentAniNormalizeTime(string eventName = "AttackEvent")
	{
		if(animator != null)
		{
			// Reads a float animator parameter named eventName, not the state's normalised time.
			// The default parameter is "AttackEvent", and the result is 0 without an animator.
			return animator.GetFloat(eventName);
		}
		
		return 0.0f;
	}
	
	public bool IsAnimatorState(string name)
	{
		if(animator != null)
		{
			// Checks layer 0 only. The name is matched by IsName.
			return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
		}
		return false;
	}
	
	public float GetAnimatorStateLength()
	{
		if(animator != null)
		{
			return animator.GetCurrentAnimatorStateInfo(0).length;
		}
		return 0.0f;
	}
	#endregion
	//--------------------------------------------------------------------------------
	#region UI
	public void InitForUi(Transform parent, Vector3 localPosition, Quaternion localRotation, Vector3 localScale)
	{
		// Reparents under the UI, applies the given local transform, and moves the whole hierarchy
		// onto the "2DGUI" layer so that the UI camera renders it.
		transform.parent = parent;
			//간판용
		transform.localPosition = localPosition;
		transform.localRotation = localRotation;
		transform.localScale = localScale;
		
		RenriVoUtility.SetLayerRecursively(gameObject, "2DGUI");
	}

	public void SetUIHeroToTempleHero()
	{
		// Clearing the flag lets UpdateFsm start running states for this hero.
		_isUiHero = false;

		transform.parent = null;
		// The hero is detached, placed at the temple's centre point, scaled to 1.5, turned 180
		// degrees about Y and moved onto the "Air" layer.
		transform.localPosition = heroObject.currentBgHeroTemple.compBgObject.centerPoint;
		transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
		transform.rotation = Quaternion.Euler(0, 180, 0);

		RenriVoUtility.SetLayerRecursively(gameObject, "Air");
	}
	#endregion
	//--------------------------------------------------------------------------------
	#region Sleep
	public void Sleep()
	{
		// UI heroes get no cooldown progress bar.
		if(_isUiHero == false)
		{
			NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.CoolTime, heroObject);
		}
		
		// Because isAnimatorPlay is true, "CoolTime" is played directly and the immediatePlay
		// argument is not used.
		ChangeAnimation("CoolTime", true, true);
		CreateEffectSleep();
	}

	public void CompleteSleep()
	{
		// Removes the progress bar, cross-fades back to "Idle" and returns the sleep effect to the
		// pool.
		NguiController.instance.RemoveProgressBar(heroObject);

		ChangeAnimation("Idle");
		DestroyEffectSleep();
	}

	public void CreateEffectCompleteSleep()
	{
		// Only non-UI heroes in build mode get this effect, and only while none is held.
		if(_isUiHero == false && Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			if(GoEffectCompleteSleep == null)
			{
				GoEffectCompleteSleep = JEffect.instance.Play("Bg_Sleeping_Beauty_hero", transform.position, Quaternion.identity, Vector3.one);
			}
		}
	}

	public void DestroyEffectCompleteSleep()
	{
		if(GoEffectCompleteSleep != null)
		{
			Destroy(GoEffectCompleteSleep);
		}
	}
	
	private void CreateEffectSleep()
	{
		if(GoEffectSleep == null)
		{
			// The effect is parented to the head bone with a downward offset of 0.3. It needs
			// transformHead, which InitCreatorBone sets only if the bone was found.
			GoEffectSleep = JEffect.instance.Play("HeroSleep", transformHead.position, Quaternion.identity, Vector3.one);
			GoEffectSleep.transform.parent = transformHead;
			GoEffectSleep.transform.localPosition = new Vector3(0, -0.3f, 0);
			
			if(_isUiHero)
			{
				RenriVoUtility.SetLayerRecursively(GoEffectSleep, "2DGUI");
				
				// For UI heroes the effect is moved onto the "2DGUI" layer, and a legacy
				// ParticleEmitter, if present, is shrunk and slowed to suit the UI scale.
				ParticleEmitter pEmitter = GoEffectSleep.GetComponentInChildren<ParticleEmitter>();
				
				if(pEmitter != null)
				{
					GoEffectSleep.transform.localPosition = new Vector3(0f, -0.3f, 0.0f);
					pEmitter.emitterVelocityScale = 0.1f;
					pEmitter.minSize = 0.1f;
					pEmitter.maxSize = 0.1f;
					pEmitter.localVelocity = new Vector3(0.0f, 0.1f, 0.1f);
				}
			}
		}
	}
	
	private void DestroyEffectSleep()
	{
		if(GoEffectSleep != null)
		{
			// The effect is reparented to the pool root before despawning. Each singleton is
			// checked because either may already be gone during teardown.
			if(ResourceManager.instance != null)
			{
				GoEffectSleep.transform.parent = ResourceManager.instance.poolObjectsParent;
			}
			
			if(JPool.instance != null)
			{
				JPool.instance.Despawn(GoEffectSleep);
			}
			
			GoEffectSleep = null;
		}
	}
	#endregion
	//-------------------------------------------------------------------------
	#region d
	public class GoEquip
	{
		/// <summary>
		/// Entry in goEquipList. The data-only slots keep goParts and colorAnimator null, and mesh
		/// slots set both in CreateEquip.
		/// </summary>
		public HeroEquipmentResourceTable heroEquipmentResourceTable;
		public GameObject goParts;
		public MaterialColorAnimator colorAnimator;
		
	}
	#endregion
}
