/*
 * Assembles and runs one hero: Init picks shared template materials, builds a bone rig, a shadow
 * and one instantiated part per equipment slot under a child model transform, and recolours hair
 * and skin from text data. For a non-UI hero, Init then creates the find-target, move, attack and
 * destruction handlers, the skills and a state machine chosen by game mode and ownership.
 * Interface members mostly forward to those handlers, UpdateMono runs the current state's Act each
 * frame, and skill use is passed to ReplayManager.Record outside REPLAY mode. OnDestroy frees
 * skills, effects and material instances.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;
using RenriVo.AssistantSystem.FSM;
using RenriVo.Manager;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using Player.Hero;
using Player.Skill;
using Player.Guardian;
using Player.Hero.FSM;
using Player.Common.Interface;
using Player.Component.Interface;
using Player.Component.Utilities;
using Player.Hero.Handler;


namespace Player.Component
{
    public class CompHeroObject : RenriVo.Base.MonoController, ICompAttackable, ICompFindTarget, ICompMovable, Player.Common.Interface.IRecordable, IDestructible
    {
        /// <summary>
        /// Resource paths for the shared materials and the shadow prefab, plus the global outline
        /// switch. OutLine is a writable static read by InitMaterial: together with the instance's
        /// high-polygon flag it chooses the _Outline material set for every hero initialised after
        /// it changes. InitMaterial passes its own literal path strings, so among these paths only
        /// Shadow is read in this class.
        /// </summary>
        public static class INI
        {
            public const string Normal = "hero/material/Normal";
            public const string NormalFace = "hero/material/NormalFace";
            public const string NormalSkin = "hero/material/NormalSkin";
            public const string Normal_Outline = "hero/material/Normal_Outline";
            public const string NormalFace_Outline = "hero/material/NormalFace_Outline";
            public const string NormalSkin_Outline = "hero/material/NormalSkin_Outline";
            public const string Shadow = "System/Hero/HeroPrefab/Shadow_A/Shadow_A_Prefab";
            public const string MainTextureParameterName = "_Base";
            public static bool OutLine = true;
        }

        /// <summary>
        /// Per-slot record kept in goEquipList. Visible slots get goParts from CreateEquip, along
        /// with a disabled MaterialColorAnimator; the colour and underwear slots are stored through
        /// CreateEquipObj with goParts left null and only the resource table filled in, which is
        /// why code that reads goParts tests it first.
        /// </summary>
        public class GoEquip
        {
            public Player.Hero.HeroEquipmentResourceTable heroEquipmentResourceTable;
            public GameObject goParts;
            public MaterialColorAnimator colorAnimator;
        }

        //AssetBundle적용전_드래곤
        private Material _matUpun;                                          //상의 내의
        /// <summary>
        /// _matLoun and _matUpun are this hero's own clones of _materialSkin, made in CreateEquip
        /// when an underwear material resource loads, and they carry that resource's texture.
        /// SetSkinColor tints both and puts them into the underwear material indices of the
        /// skin-coloured parts. They stay null when no underwear resource was found, which is why
        /// every use tests them, and OnDestroy destroys both.
        /// </summary>
        private Material _matLoun;                                          //하의 내의
        /// <summary>
        /// Latest hair material clone from SetHairColor(Color32): each call clones _materialHair
        /// again, copies the texture that sat at the hair index and destroys the material it
        /// replaces in the renderer. OnDestroy destroys whichever clone is held here last.
        /// </summary>
        private Material _matHair;                                          //머리, 속눈썹
        
        //AssetBundle후로 변경
        private Material _materialSkin;                                     //내의 스킨 머테리얼
        /// <summary>
        /// _materialSkin, _materialFace, _materialN and _materialHair point at the shared static
        /// materials picked by InitMaterial. In this class they are only passed to Instantiate as
        /// templates, so tinting never touches the shared assets. InitMaterial must run before any
        /// CreateEquip or SetHairColor call, because Instantiate throws on a null original.
        /// </summary>
        private Material _materialFace;                                     //페이스 스킨 머테리얼
        private Material _materialN;                                        //그외 부품들 머테리얼
        private Material _materialHair;                                     //머리카락 머테리얼

        /// <summary>
        /// Process-wide cache of the template materials shared by every hero. A null entry means
        /// not loaded yet; InitMaterial loads it once through ResourceManager and later heroes
        /// reuse it. OnDestroy leaves these alone, so they outlive each hero.
        /// </summary>
        private static Material _materialNormalFace = null;              //일반 페이스 머테리얼
        private static Material _materialNormal = null;                  //일반 노멀 머테리얼
        private static Material _materialNormalHair = null;              //일반 머리카락 머테리얼
        private static Material _materialNormalSkin = null;              //일반 스킨 머테리얼
        /// <summary>
        /// Outline variants, chosen instead of the plain set above when INI.OutLine is true and the
        /// hero is high-polygon. Each hair field is loaded from the same path as its matching parts
        /// field but cached in a field of its own.
        /// </summary>
        private static Material _materialNormalSkin_OutLine = null;      //외곽선 스킨 머테리얼
        private static Material _materialNormalFace_OutLine = null;      //외곽선 페이스 머테리얼
        private static Material _materialNormal_OutLine = null;          //외곽선 노멀 머테리얼
        private static Material _materialNormalHair_OutLine = null;      //외곽선 머리카락 머테리얼

        /// <summary>
        /// Marker spawned at the skill position by UseActiveSkill when the active skill has a
        /// non-zero delay; DestroyGoEffectTargetPoint destroys whatever this field holds when the
        /// Invoke delay ends.
        /// </summary>
        private GameObject _effectTargetPointGo;

        /// <summary>
        /// Red, green and blue as decimal strings, replaced by SetHairColorData with the
        /// comma-split text asset. SetHairColor converts each with Convert.ToInt32 and a byte cast:
        /// text "120,80,40" gives Color32(120, 80, 40, 255), and a value of 300 wraps to 44. The
        /// starting entries are null, which Convert.ToInt32 turns into 0, so without a colour asset
        /// the colour is black.
        /// </summary>
        private string[] _strArrHaircolorData = new string[3];
        /// <summary>
        /// Skin colour strings, read the same way by SetSkinColor; the resulting colour also
        /// becomes the face colour and the underwear tint.
        /// </summary>
        private string[] _strArrSkincolorData = new string[3];

        private Color32 _colorFace = Color.white;
        private Color32 _colorSkin = Color.white;
        /// <summary>
        /// SetSkinColor(slot) writes _colorHair into each part's hair-colour index, so
        /// SetHairColor() has to run before the skin pass, which is the order
        /// Arrange_EquipsMaterial keeps.
        /// </summary>
        private Color32 _colorHair = Color.white;

        /// <summary>
        /// Child object created once by Init; the rig and every part prefab hang under it. Air
        /// heroes move only this child up by 2 units in InitMoveHandler, so the shadow, which is
        /// parented to the root, stays at ground level.
        /// </summary>
        private Transform _heroModelTransform;

        public BaseHeroObject baseHeroObject { get; private set; }
        public GameObject _shadowGo { get; private set; }
        public GameObject GoEffectSleep { get; set; }
        public GameObject GoEffectCompleteSleep { get; set; }

        /// <summary>
        /// Shows or hides the shadow made by InitCreatorShadow. Before that object exists the
        /// setter does nothing and the getter reports false.
        /// </summary>
        public bool IsShadow
        {
            set
            {
                if (_shadowGo)
                {
                    _shadowGo.SetActive(value);
                }
            }

            get
            {
                if (_shadowGo)
                {
                    return _shadowGo.activeSelf;
                }

                return false;
            }
        }

        public Transform heroModelTransform
        {
            get
            {
                return _heroModelTransform;
            }
        }
        //애니메이션모듈
        public Animator animator { get; private set; }                     //해더 애니메이션모듈
        /// <summary>
        /// Every transform under the rig's Bip001 node, the node itself included.
        /// Arrange_EquipsGameObject assigns this array as the bones of each active
        /// SkinnedMeshRenderer under the hero, so parts whose own Bip001 was stripped in
        /// CreateEquip deform with this single rig.
        /// </summary>
        public Transform[] animatorBones { get; private set; }              //해더 애니메이션 연결본 정보
        /// <summary>
        /// Set from the active skill's table delay in UseActiveSkill; a non-zero value also sets
        /// how long the target marker lives.
        /// </summary>
        public float skillDelay { get; private set; }                       //스킬의 딜레이 타임을 받아오는 변수

        /// <summary>
        /// True for preview heroes: Init stops after building visuals, UpdateFsm does nothing,
        /// Sleep shows no progress bar and the sleep effect goes to the 2DGUI layer.
        /// SetUIHeroToTempleHero and SetUIGuardianHeroToTempleHero clear it.
        /// </summary>
        private bool _isUiHero { get; set; }

        /// <summary>
        /// Slot-to-part map filled by CreateEquip and CreateEquipObj and trimmed by RemoveParts.
        /// CreateEquip adds with Dictionary.Add, so a visible slot must be absent before it runs;
        /// ChangeParts ensures this through RemoveParts. OnDestroy sets the map to null, so any
        /// part method called after destruction throws.
        /// </summary>
        public Dictionary<HeroEquipSlotType, GoEquip> goEquipList = new Dictionary<HeroEquipSlotType, GoEquip>();

        /// <summary>
        /// False selects the plain material set and makes CreateEquip load part prefabs with a _low
        /// suffix.
        /// </summary>
        private bool _highPolygon = true;
        public Transform transformRHand { get; private set; }
        public Transform transformHead { get; private set; }
        public CharacterController compCharacterController;

        /// <summary>
        /// Where the pending skill is aimed: the touch position when the skill uses it, otherwise
        /// the hero's own position at the moment the skill was requested. DoSkill fires the skill
        /// at this point.
        /// </summary>
        private Vector3 _useSkillPos;

        public UIHeroSkillInfo uiHeroSkillInfo;
        public UIHeroInfo uiHeroInfo;
        public Vector3 cachedTempleCenterPoint { get; set; }
        /// <summary>
        /// Raised by both skill-use paths after the voice line and before the replay record; both
        /// test it for null first.
        /// </summary>
        public System.Action onSkillUsedEventHandler;

        //제어모듈
        public Fsm<HeroTransitionType, HeroStateType> fsm { get; set; }    //미션모드, 디펜스 모드, 일반모드 FSM 관리 할경우 따로 관리
        private int _numOfAttack;                                           //공격받은 횟수
        
        public IDestructible targetObject { get; set; }                     //타겟지정된 적개체
        public Vector3 targetPosition { get; set; }                         //타겟지정된 위치
        public bool IsMoveableTarget { get; set; }                          //타겟이 움직이는지 판단하는 변수, true 일 경우 타겟의 위치를 실시간으로 경로찾기 하고 false 일 경우 타겟 위치를 한번만 가져와서 이동함.
        public IDestructible originalTarget { get; set; }                   //뒤졌을때 원본 타겟을 다시 지정해야함으로 저장해둠.

        public CompSkillObject passiveSkill = null;                         //영웅 패시브 스킬 인스턴스
        public CompSkillObject activeSkill = null;                          //영웅 엑티브 스킬 인스턴스
        public CompSkillObject defenseSkill = null;                         //영웅 디펜스 스킬 인스턴스

        // ICompFindTarget Method
        private ICompFindTarget findTargetHandler;

        public List<Vector3> path { get; set; }					            //경로찾기 모듈에서 references clone해옴.


        // ICompMovable
        private ICompMovable moveHandler;

        // ICompAttackable
        private ICompAttackable attackHandler;

        // IDestructible
        private IDestructible destructionHandler;

        /// <summary>
        /// Whether this hero counts as the attacker, set by Init from game mode and isMine. In
        /// REPLAY Init leaves the current value untouched; the isAttacker setter can change it at
        /// any time.
        /// </summary>
        private bool _isAttacker;


        /// <summary>
        /// True for ATTACK, ATTACK_MISSION, GUILD_ATTACK, TRAINING and HADES_MISSION; every other
        /// mode reads false. Init uses the same five modes when deciding _isAttacker, but picks the
        /// FSM for HADES_MISSION in a branch of its own.
        /// </summary>
        public bool isAttackMode
        {
            get
            {
                if (Main.instance.gameMode == Main.GameModeType.ATTACK ||
                    Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK_MISSION ||
                    Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
		  			Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.TRAINING ||
                    Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.HADES_MISSION)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True when the target's attack point, flattened to y = 0, lies within attackRange + 1 of
        /// this hero's localPosition, whose own y is kept. For a hero at height 0 with attackRange
        /// 3, a target point 3.5 units away counts and one 4.2 away does not. targetObject must be
        /// set, or the property throws.
        /// </summary>
        public bool canAttackTartget
        {
            get
            {
                if (Vector3.Distance(new Vector3(targetObject.attackablePosition.x, 0, targetObject.attackablePosition.z), this.transform.localPosition) < (baseHeroObject.heroProductTable.attackRange + 1.0f))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Only ever grows: a value below the current count is ignored. With the count at 5,
        /// setting 3 leaves 5 and setting 7 stores 7, so the setter cannot reset it to zero.
        /// </summary>
        public int numOfAttack
        {
            get
            {
                return _numOfAttack;
            }

            set
            {
                if (value >= _numOfAttack)
                {
                    _numOfAttack = value;
                }
                else
                {
                }
            }
        }

        /// <summary>
        /// While true, Attack returns without reaching the attack handler. Init clears it.
        /// </summary>
        public bool isFreeze { get; set; }


        #region AI Method & Property

        /// <summary>
        /// BUILD mode: a single StayInTemple state and no transitions, so nothing added here moves
        /// the hero out of it.
        /// </summary>
        protected void InitBuildModeFsm()
        {
            StayInTemple stayInTemple = new StayInTemple(this);
            fsm.AddState(stayInTemple);
        }

        /// <summary>
        /// DEFENSE and DEFENSE_MISSION graph. WAIT_NEXT_STATE and WANDER_AROUND_TEMPLE alternate
        /// through END_WAIT_TIME and PATH_ENDED; FOUND_TARGET leads to FOLLOW_TARGET and
        /// REACHED_TARGET to ATTACK_TARGET. Losing the target sends a follower back to waiting but
        /// an attacker to wandering. FREEZE and GAMEOVER lead to IDLE, which leaves only on
        /// LOST_TARGET or TRIGGER_SKILL. Each state maps only the events added to it here, so a new
        /// event needs an AddTransition on every state meant to react.
        /// </summary>
        protected void InitDefenseModeFsm()
        {
            WaitNextState waitNextState = new WaitNextState(this);
            waitNextState.AddTransition(HeroTransitionType.END_WAIT_TIME, HeroStateType.WANDER_AROUND_TEMPLE);
            waitNextState.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
            waitNextState.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
            waitNextState.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            waitNextState.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            waitNextState.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
			waitNextState.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
            fsm.AddState(waitNextState);

            WanderAroundTemple wanderAroundTemple = new WanderAroundTemple(this);
            wanderAroundTemple.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
            wanderAroundTemple.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
            wanderAroundTemple.AddTransition(HeroTransitionType.PATH_ENDED, HeroStateType.WAIT_NEXT_STATE);
            wanderAroundTemple.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            wanderAroundTemple.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            wanderAroundTemple.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
			wanderAroundTemple.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
            fsm.AddState(wanderAroundTemple);

            FollowTarget followTarget = new FollowTarget(this);
            followTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
            followTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WAIT_NEXT_STATE);
            followTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            followTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            followTarget.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
			followTarget.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
            followTarget.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
            fsm.AddState(followTarget);

            AttackTarget attackEnemy = new AttackTarget(this);
            attackEnemy.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WANDER_AROUND_TEMPLE);
            attackEnemy.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
			attackEnemy.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
            fsm.AddState(attackEnemy);

			// AVENGE is entered from the four states above on AVENGE_ON_ATTACKER; when the
			// attacker cannot be reached it falls back to waiting.
			Avenge avenge = new Avenge(this);
			avenge.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
			avenge.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
			avenge.AddTransition(HeroTransitionType.CANT_REACH_TARGET, HeroStateType.WAIT_NEXT_STATE);
            avenge.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
			avenge.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
			fsm.AddState (avenge);

			Idle idle = new Idle(this);
			idle.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WAIT_NEXT_STATE);
            idle.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
			idle.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
			fsm.AddState (idle);

			// After a cast only LOST_TARGET or GAMEOVER move on, so a cast resumes by wandering
			// rather than by returning to the state that triggered it.
			CastSpellTarget castSpell = new CastSpellTarget (this);
			castSpell.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WANDER_AROUND_TEMPLE);
			castSpell.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
			fsm.AddState(castSpell);
        }

        /// <summary>
        /// Attack-mode graph for heroes whose owner's enemy is not the local player. FIND_TARGET is
        /// the hub: every LOST_TARGET returns to it, including from itself, and it has no FREEZE
        /// edge. Unlike the defence graph, IDLE reacts only to LOST_TARGET and GAMEOVER, and AVENGE
        /// treats CANT_REACH_TARGET as a move to ATTACK_TARGET and has no TRIGGER_SKILL edge.
        /// </summary>
        protected void InitAttackModeFsm()
        {
            #region Init State

            Idle idle = new Idle(this);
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

            AttackTarget attackEnemy = new AttackTarget(this);
            attackEnemy.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
            attackEnemy.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            attackEnemy.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
            attackEnemy.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            fsm.AddState(attackEnemy);

            CastSpellTarget castSpell = new CastSpellTarget(this);
            castSpell.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
            castSpell.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            fsm.AddState(castSpell);

            Avenge avenge = new Avenge(this);
            avenge.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
            avenge.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
            avenge.AddTransition(HeroTransitionType.CANT_REACH_TARGET, HeroStateType.ATTACK_TARGET);
            avenge.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            fsm.AddState(avenge);

            #endregion
        }

        /// <summary>
        /// 수동적 방어 모드 초기화
        /// 방어모드 FSM 과 무엇이 다른건 마지막 상태인 idle 상태
        /// </summary>
        protected void InitPassiveDefenseFsm()
        {
            #region Init State

            // Used in the attack modes for heroes whose owner's enemy is the local player. The
            // states and edges match InitDefenseModeFsm except that IDLE has no TRIGGER_SKILL
            // edge, so a frozen hero here cannot cast until LOST_TARGET returns it to
            // WAIT_NEXT_STATE.
            WaitNextState waitNextState = new WaitNextState(this);
            waitNextState.AddTransition(HeroTransitionType.END_WAIT_TIME, HeroStateType.WANDER_AROUND_TEMPLE);
            waitNextState.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
            waitNextState.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
            waitNextState.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            waitNextState.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            waitNextState.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
            waitNextState.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            fsm.AddState(waitNextState);

            WanderAroundTemple wanderAroundTemple = new WanderAroundTemple(this);
            wanderAroundTemple.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
            wanderAroundTemple.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
            wanderAroundTemple.AddTransition(HeroTransitionType.PATH_ENDED, HeroStateType.WAIT_NEXT_STATE);
            wanderAroundTemple.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            wanderAroundTemple.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            wanderAroundTemple.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
            wanderAroundTemple.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            fsm.AddState(wanderAroundTemple);

            FollowTarget followTarget = new FollowTarget(this);
            followTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
            followTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WAIT_NEXT_STATE);
            followTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            followTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            followTarget.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
            followTarget.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
            followTarget.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            fsm.AddState(followTarget);

            AttackTarget attackEnemy = new AttackTarget(this);
            attackEnemy.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WANDER_AROUND_TEMPLE);
            attackEnemy.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.AVENGE_ON_ATTACKER, HeroStateType.AVENGE);
            attackEnemy.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            fsm.AddState(attackEnemy);

            Idle idle = new Idle(this);
            idle.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WAIT_NEXT_STATE);
            idle.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            fsm.AddState(idle);

            Avenge avenge = new Avenge(this);
            avenge.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
            avenge.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
            avenge.AddTransition(HeroTransitionType.CANT_REACH_TARGET, HeroStateType.WAIT_NEXT_STATE);
            avenge.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            avenge.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            fsm.AddState(avenge);

            CastSpellTarget castSpell = new CastSpellTarget(this);
            castSpell.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.WANDER_AROUND_TEMPLE);
            castSpell.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            fsm.AddState(castSpell);

            #endregion
        }

        /// <summary>
        /// 수동적 방어 모드 초기화
        /// 방어모드 FSM 과 무엇이 다른건 마지막 상태인 idle 상태
        /// </summary>
        protected void InitPassiveDefenseReplayFsm()
        {
            #region Init State

            // REPLAY graph: every lost-target, freeze or game-over edge leads back to IDLE, and
            // REACHED_TARGET from FOLLOW_TARGET also ends in IDLE. ATTACK_TARGET is entered only
            // through REPLAY_ATTACK, which all four states map, so reaching a target never starts
            // an attack by itself. No find, wander or avenge state is added.
            Idle idle = new Idle(this);
            idle.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.IDLE);
            idle.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            idle.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
            idle.AddTransition(HeroTransitionType.REPLAY_ATTACK, HeroStateType.ATTACK_TARGET);
            idle.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            fsm.AddState(idle);

            FollowTarget followTarget = new FollowTarget(this);
            followTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.IDLE);
            followTarget.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.IDLE);
            followTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            followTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            followTarget.AddTransition(HeroTransitionType.REPLAY_ATTACK, HeroStateType.ATTACK_TARGET);
            followTarget.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            followTarget.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
            fsm.AddState(followTarget);

            AttackTarget attackEnemy = new AttackTarget(this);
            attackEnemy.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            attackEnemy.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
            attackEnemy.AddTransition(HeroTransitionType.REPLAY_ATTACK, HeroStateType.ATTACK_TARGET);
            fsm.AddState(attackEnemy);

            CastSpellTarget castSpell = new CastSpellTarget(this);
            castSpell.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.IDLE);
            castSpell.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            castSpell.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
            castSpell.AddTransition(HeroTransitionType.REPLAY_ATTACK, HeroStateType.ATTACK_TARGET);
            fsm.AddState(castSpell);

            #endregion
        }


        /// <summary>
        /// TEST mode, local player's hero. The FIND_TARGET loop of the attack graph without skill
        /// or avenge edges, plus MOVE_TO_POINT reachable from FIND_TARGET, FOLLOW_TARGET and
        /// ATTACK_TARGET. IDLE only has LOST_TARGET, and MOVE_TO_POINT leaves only on FOUND_TARGET,
        /// FREEZE or GAMEOVER; it has no REACHED_TARGET edge.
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

            AttackTarget attackEnemy = new AttackTarget(this);
            attackEnemy.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
            attackEnemy.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.MOVE_TO_POINT, HeroStateType.MOVE_TO_POINT);
            fsm.AddState(attackEnemy);

            MoveToPoint moveToPoint = new MoveToPoint(this);
            moveToPoint.AddTransition(HeroTransitionType.FOUND_TARGET, HeroStateType.FOLLOW_TARGET);
            moveToPoint.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            moveToPoint.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            fsm.AddState(moveToPoint);
        }

        /// <summary>
        /// 수동적 방어 모드 초기화
        /// 방어모드 FSM 과 무엇이 다른건 마지막 상태인 idle 상태
        /// </summary>
        protected void InitPassiveDefenseTestFsm()
        {
            #region Init State

            // TEST mode, other heroes: the attack test loop without MOVE_TO_POINT. IDLE leaves
            // only on LOST_TARGET and FIND_TARGET has no FREEZE edge.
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

            AttackTarget attackEnemy = new AttackTarget(this);
            attackEnemy.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.FIND_TARGET);
            attackEnemy.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            fsm.AddState(attackEnemy);

            #endregion
        }

        /// <summary>
        /// HADES_MISSION, local player's hero. SEARCH_TARGET stands in for both finding and
        /// following: it goes straight to ATTACK_TARGET on REACHED_TARGET. MOVE_TO_POINT is
        /// reachable from the search and attack states and from itself, and returns to searching on
        /// REACHED_TARGET. The cast state is stored in a local named avenge but is a
        /// CastSpellTarget, and it also handles FREEZE.
        /// </summary>
        protected void InitHadesModeHeroFsm()
        {
            Idle idle = new Idle(this);
            idle.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.SEARCH_TARGET);
            idle.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            fsm.AddState(idle);

            SearchTarget searchTarget = new SearchTarget(this);
            searchTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
            searchTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            searchTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            searchTarget.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            searchTarget.AddTransition(HeroTransitionType.MOVE_TO_POINT, HeroStateType.MOVE_TO_POINT);
            fsm.AddState(searchTarget);

            AttackTarget attackEnemy = new AttackTarget(this);
            attackEnemy.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.SEARCH_TARGET);
            attackEnemy.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            attackEnemy.AddTransition(HeroTransitionType.MOVE_TO_POINT, HeroStateType.MOVE_TO_POINT);
            fsm.AddState(attackEnemy);

            MoveToPoint moveToPoint = new MoveToPoint(this);
            moveToPoint.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.SEARCH_TARGET);
            moveToPoint.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            moveToPoint.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            moveToPoint.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            moveToPoint.AddTransition(HeroTransitionType.MOVE_TO_POINT, HeroStateType.MOVE_TO_POINT);
            fsm.AddState(moveToPoint);

            CastSpellTarget avenge = new CastSpellTarget(this);
            avenge.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.SEARCH_TARGET);
            avenge.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            avenge.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            fsm.AddState(avenge);
        }

        /// <summary>
        /// HADES_MISSION, other heroes: the same search, attack and cast cycle without
        /// MOVE_TO_POINT, and here IDLE can also start a cast through TRIGGER_SKILL.
        /// </summary>
        protected void InitHadesFsm()
        {
            Idle idle = new Idle(this);
            idle.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.SEARCH_TARGET);
            idle.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            idle.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            fsm.AddState(idle);

            SearchTarget searchTarget = new SearchTarget(this);
            searchTarget.AddTransition(HeroTransitionType.REACHED_TARGET, HeroStateType.ATTACK_TARGET);
            searchTarget.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            searchTarget.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            searchTarget.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            fsm.AddState(searchTarget);

            AttackTarget attackEnemy = new AttackTarget(this);
            attackEnemy.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.SEARCH_TARGET);
            attackEnemy.AddTransition(HeroTransitionType.FREEZE, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            attackEnemy.AddTransition(HeroTransitionType.TRIGGER_SKILL, HeroStateType.CAST_SPELL_TARGET);
            fsm.AddState(attackEnemy);

            CastSpellTarget castSpell = new CastSpellTarget(this);
            castSpell.AddTransition(HeroTransitionType.LOST_TARGET, HeroStateType.SEARCH_TARGET);
            castSpell.AddTransition(HeroTransitionType.GAMEOVER, HeroStateType.IDLE);
            fsm.AddState(castSpell);
        }

        /// <summary>
        /// Runs the current state's Act once per frame from UpdateMono. Nothing happens for UI
        /// heroes, while fsm is null (before Init and after OnDestroy), or when no state is
        /// current.
        /// </summary>
        private void UpdateFsm()
        {
            if (fsm != null && _isUiHero == false)
            {
                if (fsm.currentState != null)
                {
                    fsm.currentState.Act();
                }
            }
        }

        #endregion

        #region Init

        /// <summary>
        /// 히어로 초기화   영웅 정보, 모델링 , UI 형식으로 사용할건지 체크
        /// </summary>
        /// <param name="highPolygon"></param>
        public void Init(BaseHeroObject baseHeroObj, bool highPolygon = true, bool isUiHero = false)
        {
            baseHeroObject = baseHeroObj;
            _highPolygon = highPolygon;
            // Cleared on each Init, so a re-initialised hero starts able to attack.
            isFreeze = false;
            _isUiHero = isUiHero;

            // -------------------------------------------------------

            if (_heroModelTransform == null)
            {
                // Created only on the first Init; later calls reuse the existing model child.
                GameObject temHeroObj = new GameObject();
                temHeroObj.transform.parent = transform;
                temHeroObj.layer = LayerMask.NameToLayer("Hero");
                temHeroObj.transform.localPosition = Vector3.zero;
				temHeroObj.transform.localScale = Vector3.one;
                temHeroObj.transform.localRotation = Quaternion.identity;
                _heroModelTransform = temHeroObj.transform;
            }

            if (Main.instance.gameMode == Main.GameModeType.BUILD)
            {
                if (baseHeroObject is HeroObject)
                {
                    var heroObj = baseHeroObject as HeroObject;
                    var beforeHeroObj = baseHeroObj as HeroObject;
                    if (beforeHeroObj.sleepStartTime != 0)
                    {
                        heroObj.sleepStartTime = beforeHeroObj.sleepStartTime;
                    }
                }
            }

            // Only scene heroes outside HADES_MISSION that are HeroObject instances get an info
            // bar; ShowHeroInfo, HideHeroInfo, DestroyHeroUi and Destruct all test it for null.
            if (!isUiHero && Main.instance.gameMode != Main.GameModeType.HADES_MISSION && baseHeroObject is HeroObject)
            {
                uiHeroInfo = NguiController.instance.CreateUIHeroInfo(baseHeroObject as HeroObject);
            }

            baseHeroObject.CalculateHpDamageSpeed();

            // Order matters: InitMaterial sets the template materials that InitCreator's
            // CreateEquip and colour passes clone, and Instantiate on a null template throws.
            InitMaterial();

            InitCreator();

            // A UI hero stops here with visuals only: no handlers, skills or fsm. Members that
            // forward without a null check, such as hp, isAlive or targetDirection, throw on such
            // a hero.
            if (isUiHero)
            {
                if (baseHeroObj.state == HeroState.SLEEPING)
                {
                    Sleep();
                }

                return;
            }
            
            
            InitFindTargetHandler();
            InitMoveHandler();
            InitAttackHandler();
            InitDestructionHandler();
            baseHeroObject.InitTranscendEffect();

            // Decides _isAttacker: in the five attack-type modes a hero is the attacker when it is
            // the local player's own; in REPLAY the value is left as it is; in every other mode,
            // such as DEFENSE, BUILD or TEST, the attacker is a hero that is not the local
            // player's. A local hero in DEFENSE therefore gets false.
            switch (Main.instance.gameMode)
            {
                case Main.GameModeType.ATTACK:
                case Main.GameModeType.ATTACK_MISSION:
                case Main.GameModeType.TRAINING:
                case Main.GameModeType.GUILD_ATTACK:
                case Main.GameModeType.HADES_MISSION:
                    _isAttacker = baseHeroObject.isMine;
                    break;

                case Main.GameModeType.REPLAY:
                    break;

                default:
                    _isAttacker = !baseHeroObject.isMine;
                    break;
            }

            // Skills are created only in these seven modes; BUILD, REPLAY and TEST heroes get none
            // here.
            if (Main.instance.gameMode == Main.GameModeType.ATTACK ||
                Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION ||
                Main.instance.gameMode == Main.GameModeType.TRAINING ||
                Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
                Main.instance.gameMode == Main.GameModeType.DEFENSE ||
                Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION ||
                Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
            {
                InitSkill();
            }

            // A fresh machine on every Init; the branches below only add states and edges to it.
            fsm = new Fsm<HeroTransitionType, HeroStateType>();

            if (Main.instance.gameMode == Main.GameModeType.BUILD)
            {
                InitBuildModeFsm();
            }
            else if (Main.instance.gameMode == Main.GameModeType.ATTACK ||
                Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK_MISSION ||
                Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
				Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.TRAINING)
            {
                // Heroes whose owner's enemy is the local player's data get the passive defence
                // graph; all others, the local player's own heroes included, get the attack graph.
                if (baseHeroObject.playerData.enemyPlayerData == Main.instance.myPlayerDataManager.playerData)
                    InitPassiveDefenseFsm();

                else
                    InitAttackModeFsm();
            }
            else if (Main.instance.gameMode == Main.GameModeType.DEFENSE || Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION)
            {
                InitDefenseModeFsm();
            }
            else if (Main.instance.gameMode == Main.GameModeType.REPLAY)
            {
                InitPassiveDefenseReplayFsm();
            }
            else if (Main.instance.gameMode == Main.GameModeType.TEST)
            {
                // TEST and HADES_MISSION compare the hero's own playerData with the local
                // player's, not the enemy's as the attack modes do.
                if (baseHeroObject.playerData == Main.instance.myPlayerDataManager.playerData)
                {
                    InitAttackTestFsm();
                }

                else
                {
                    InitPassiveDefenseTestFsm();
                }
            }
            else if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
            {
                if (baseHeroObject.playerData == Main.instance.myPlayerDataManager.playerData)
                {
                    InitHadesModeHeroFsm();
                }
                else
                {
                    InitHadesFsm();
                }
            
            }
        }

        /// <summary>
        /// Coroutine that calls CheckSkills once at start and then every half second until it
        /// returns Terminate. A hero with no skill executor finishes immediately.
        /// </summary>
        public IEnumerator SkillCheckerUpdate()
        {
            if (baseHeroObject.skillExecutor == null)
                yield break;

            while (baseHeroObject.skillExecutor.CheckSkills() != SkillExecutorState.Terminate)
                    yield return new WaitForSeconds(0.5F);
        }

        private void InitFindTargetHandler()
        {

            if (baseHeroObject.heroProductTable.isGroundHero)
            {
                findTargetHandler = FindTargetHandler.Create(baseHeroObject, FindTargetHandlerType.GROUND);
            }
            else
            {
                findTargetHandler = FindTargetHandler.Create(baseHeroObject, FindTargetHandlerType.AIR);
            }
           
        }
        /// <summary>
        /// Hades heroes always get HadesMoveHandler, flying or not, and keep the model at ground
        /// level. Other heroes get HeroMoveHandler; flying ones first have the model child lifted 2
        /// units and moved to the Air layer. The handler is a component added to this GameObject,
        /// so each extra call adds another.
        /// </summary>
        private void InitMoveHandler()
        {
            if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
            {
                var hero = gameObject.AddComponent<HadesMoveHandler>();
                hero.Init(baseHeroObject);
                moveHandler = hero as ICompMovable;
            }
            else if (baseHeroObject.heroProductTable.isGroundHero)
            {
                var hero = gameObject.AddComponent<HeroMoveHandler>();
                hero.Init(baseHeroObject);
                moveHandler = hero as ICompMovable;
            }
            else
            {
                _heroModelTransform.transform.localPosition = new Vector3(0.0f, 2.0f, 0.0f);
                _heroModelTransform.gameObject.layer = LayerMask.NameToLayer("Air");

                var hero = gameObject.AddComponent<HeroMoveHandler>();
                hero.Init(baseHeroObject);
                moveHandler = hero as ICompMovable;
            }
        }

        /// <summary>
        /// Replaces any existing handler, which is destroyed as an AttackHandler component, then
        /// picks splash attack when splashDamageRange is above zero and single attack otherwise: a
        /// range of 1.5 gives SPLASH_ATTACK, 0 gives SINGLE_ATTACK.
        /// </summary>
        public void InitAttackHandler()
        {
            if (attackHandler != null)
            {
                Destroy(attackHandler as AttackHandler);
            }

            if (baseHeroObject.heroProductTable.splashDamageRange > 0)
            {
                attackHandler = AttackHandler.Create(AttackHandlerType.SPLASH_ATTACK, baseHeroObject);
            }
            else
            {
                attackHandler = AttackHandler.Create(AttackHandlerType.SINGLE_ATTACK, baseHeroObject);
            }
        }

        /// <summary>
        /// Same replacement as InitAttackHandler but with the type given by the caller; a later
        /// InitAttackHandler call returns it to the type derived from splashDamageRange.
        /// </summary>
        public void ChangeAttackHandler(AttackHandlerType typeToChange)
        {
            if (attackHandler != null)
            {
                Destroy(attackHandler as AttackHandler);
            }

            attackHandler = AttackHandler.Create(typeToChange, baseHeroObject);
        }

        /// <summary>
        /// Every hero uses the GHOST destruction type; hp, isAlive and the other IDestructible
        /// members read and write through this handler.
        /// </summary>
        private void InitDestructionHandler()
        {
            destructionHandler = DestructionHandler.Create(DestructionHandlerType.GHOST, baseHeroObject);
        }

        public void InitMaterial()
        {
            // Outline materials need both the global switch and a high-polygon hero; either one
            // false selects the plain set. Each static is loaded only while still null, so the
            // first hero pays the load and later ones reuse the same asset.
            if (INI.OutLine && _highPolygon)
            {
                if (_materialNormalSkin_OutLine == null)
                {
                    _materialNormalSkin_OutLine = ResourceManager.instance.LoadResource<Material>("hero/material/NormalSkin_Outline");
                }

                _materialSkin = _materialNormalSkin_OutLine;

                if (_materialNormalFace_OutLine == null)
                {
                    _materialNormalFace_OutLine = ResourceManager.instance.LoadResource<Material>("hero/material/NormalFace_Outline");
                }

                _materialFace = _materialNormalFace_OutLine;

                if (_materialNormal_OutLine == null)
                {
                    _materialNormal_OutLine = ResourceManager.instance.LoadResource<Material>("hero/material/Normal_Outline");
                }

                _materialN = _materialNormal_OutLine;

                if (_materialNormalHair_OutLine == null)
                {
                    _materialNormalHair_OutLine = ResourceManager.instance.LoadResource<Material>("hero/material/Normal_Outline");
                }

                _materialHair = _materialNormalHair_OutLine;
            }

            else
            {
                if (_materialNormalSkin == null)
                {
                    _materialNormalSkin = ResourceManager.instance.LoadResource<Material>("hero/material/NormalSkin");
                }

                _materialSkin = _materialNormalSkin;

                if (_materialNormalFace == null)
                {
                    _materialNormalFace = ResourceManager.instance.LoadResource<Material>("hero/material/NormalFace");
                }

                _materialFace = _materialNormalFace;

                if (_materialNormal == null)
                {
                    _materialNormal = ResourceManager.instance.LoadResource<Material>("hero/material/Normal");
                }

                _materialN = _materialNormal;

                if (_materialNormalHair == null)
                {
                    _materialNormalHair = ResourceManager.instance.LoadResource<Material>("hero/material/Normal");
                }

                _materialHair = _materialNormalHair;
            }
        }

        /// <summary>
        /// Builds the hero from equipmentList through CreateHeroAll, then replaces each slot listed
        /// in slotEquipmentList with its body-type resource table, one ChangeParts per slot, each
        /// of which re-runs ArrangeEquips. RefreshWingVisible runs last because ChangeParts on
        /// BACK2 forces the wing on. A null slotEquipmentList skips both the replacements and the
        /// final wing refresh.
        /// </summary>
        public void InitCreator()
        {
            CreateHeroAll();

            if (baseHeroObject.slotEquipmentList == null)
                return;

            HeroEquipmentResourceTable heroEquipmentResourceTable = null;

            if (baseHeroObject.slotEquipmentList.Count > 0)
            {
                foreach (KeyValuePair<HeroEquipSlotType, HeroEquipmentObject> pair in baseHeroObject.slotEquipmentList)
                {
                    heroEquipmentResourceTable = baseHeroObject.GetEquipmentResourceTableByBodyType(pair.Value.heroEquipmentProductTable);
                    ChangeParts(pair.Key, heroEquipmentResourceTable);
                }
            }

            RefreshWingVisible();
        }


        /// <summary>
        /// Order matters: the rig must exist before ArrangeEquips binds renderers to animatorBones,
        /// and FillParts must load the colour data and underwear materials before ArrangeEquips
        /// applies them.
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
            // The rig prefab named by heroResourceTable.bone is instantiated and reset under the
            // model child. It must contain a child named Bip001, or the Find below yields null and
            // this throws. The bones named Bip001 R Hand and Bip001 Head become transformRHand and
            // transformHead; CreateEffectSleep needs the head.
            GameObject goBone = Instantiate(ResourceManager.instance.LoadResource<GameObject>(baseHeroObject.heroResourceTable.bone), base.transform.position, Quaternion.Euler(0, 0, 0)) as GameObject;
            goBone.layer = LayerMask.NameToLayer("Hero");
            goBone.transform.parent = _heroModelTransform;
            goBone.transform.localPosition = Vector3.zero;
            goBone.transform.localRotation = Quaternion.identity;
			goBone.transform.localScale = Vector3.one;

            // The controller is loaded only when the rig carries an Animator, and root motion is
            // turned off so clips do not move the hero's transform.
            animator = goBone.GetComponent<Animator>();

            if (animator != null)
            {
                animator.runtimeAnimatorController = ResourceManager.instance.LoadResource<RuntimeAnimatorController>(baseHeroObject.heroResourceTable.controller);
				animator.applyRootMotion = false;
            }
            
            animatorBones = goBone.transform.Find("Bip001").gameObject.GetComponentsInChildren<Transform>();

            foreach (Transform transform in animatorBones)
            {
                if (string.Equals(transform.name, "Bip001 R Hand"))
                {
                    transformRHand = transform;
                }

                if (string.Equals(transform.name, "Bip001 Head"))
                {
                    transformHead = transform;
                }
            }
        }

        public void InitCreatorShadow()
        {
            GameObject goShadow = Instantiate(ResourceManager.instance.LoadResource<GameObject>(INI.Shadow)) as GameObject;
            goShadow.layer = LayerMask.NameToLayer("Hero");
            // Parented to the hero root rather than the model child, so it stays on the ground
            // when a flying hero's model is lifted.
            goShadow.transform.parent = base.transform;
            goShadow.transform.localRotation = Quaternion.identity;
            goShadow.transform.localPosition = Vector3.zero;
            goShadow.transform.localScale = Vector3.one;

            _shadowGo = goShadow;
        }


        /// <summary>
        /// 새로생성된 장비를 보기 좋게 정정
        /// </summary>
        public void ArrangeEquips()
        {
            Arrange_EquipsGameObject();
            Arrange_EquipsMaterial();
        }


        /// <summary>
        /// 정정_게임오브젝트
        /// </summary>
        public void Arrange_EquipsGameObject()
        {
            //모든 Renderer의 Bip 관련 정보를 전부 바꿔준다.
            SkinnedMeshRenderer[] renders = GetComponentsInChildren<SkinnedMeshRenderer>();

            // Each part prefab lost its own Bip001 in CreateEquip; pointing every active
            // SkinnedMeshRenderer under the hero at the one rig makes them animate together.
            foreach (SkinnedMeshRenderer skinnedMeshRenderer in renders)
            {
                skinnedMeshRenderer.bones = animatorBones;
            }

            //정정을 시작한다.
            for (int j = 0; j < 22; j++)
            {
                // First pass activates the part of every slot value from 0 to 21 except 1 to 4,
                // which keep whatever active state they have. Absent slots, null entries and
                // entries with no part are skipped.
                if (j == 2 || j == 1 || j == 3 || j == 4)
                    continue;

                if (!goEquipList.ContainsKey((HeroEquipSlotType)j))
                    continue;

                if (goEquipList[(HeroEquipSlotType)j] == null)
                    continue;
                
                if (!goEquipList[(HeroEquipSlotType)j].goParts)
                    continue;
                
                goEquipList[(HeroEquipSlotType)j].goParts.SetActive(true);
            }

            // Activating all parts above shows BACK and BACK2 together; when the hero is found in
            // the local player's data this picks one of them again.
            RefreshWingVisible();

            // Second pass applies each part's HeroEquipResource_Compress rules, in slot order, to
            // the parts just activated. compressPartsID names other slots whose parts switch to
            // their second SkinnedMeshRenderer; deletePartsID names slots whose parts are hidden.
            // Since every ArrangeEquips redoes both passes, a slot listed in deletePartsID stays
            // hidden for as long as the listing part is equipped.
            for (int j = 0; j < 22; j++)
            {
                if (j == 2 || j == 1 || j == 3 || j == 4)
                    continue;

                if (!goEquipList.ContainsKey((HeroEquipSlotType)j))
                    continue;

                if (goEquipList[(HeroEquipSlotType)j] == null)
                    continue;

                if (!goEquipList[(HeroEquipSlotType)j].goParts)
                    continue;

                if (goEquipList[(HeroEquipSlotType)j].goParts)
                {
                    if (goEquipList[(HeroEquipSlotType)j].goParts.GetComponent<HeroEquipResource_Compress>())
                    {
                        HeroEquipResource_Compress infoCompress = goEquipList[(HeroEquipSlotType)j].goParts.GetComponent<HeroEquipResource_Compress>();
                        int[] countPartsID = infoCompress.compressPartsID;
                        int[] removePartsID = infoCompress.deletePartsID;

                        if (countPartsID.Length > 0)
                        {
                            foreach(int partID in countPartsID)
                            {
                                if (!goEquipList.ContainsKey((HeroEquipSlotType)partID) || goEquipList[(HeroEquipSlotType)partID] == null || !goEquipList[(HeroEquipSlotType)partID].goParts)
                                    continue;

                                UnityEngine.Component[] tempSmrs = goEquipList[(HeroEquipSlotType)partID].goParts.GetComponentsInChildren<SkinnedMeshRenderer>();

                                // Only parts with at least two active SkinnedMeshRenderers switch;
                                // a part with one is left as it is.
                                if (tempSmrs.Length > 1)
                                {
                                    ((SkinnedMeshRenderer)tempSmrs[0]).gameObject.SetActive(false);//부분파츠 그림자 안지는걸 막기위해서 꺼주고, 압축되었다고 표시
                                    ((SkinnedMeshRenderer)tempSmrs[1]).gameObject.SetActive(true);//반드시 압축된 파츠는 두번째 리소스로 들어가있어야함
                                }
                            }
                        }

                        if (removePartsID.Length > 0)
                        {
                            for (int k = 0; k < removePartsID.Length; k++)
                            {
                                if (goEquipList.ContainsKey((HeroEquipSlotType)removePartsID[k]) && goEquipList[(HeroEquipSlotType)removePartsID[k]] != null)
                                {
                                    if ((bool)goEquipList[(HeroEquipSlotType)removePartsID[k]].goParts)
                                    {
                                        goEquipList[(HeroEquipSlotType)removePartsID[k]].goParts.SetActive(false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 정정_머테리얼
        /// </summary>
        private void Arrange_EquipsMaterial()
        {
            //모든파츠에 대해서 머리카락 색상부터 넣고시작한다.
            SetHairColor();

            //모든파츠에 대해서 스킨 색상을 넣는다.
            SetSkinColor();
        }


        /// <summary>
        /// 색상_
        /// </summary>
        public void SetHairColor()
        {
            // Rebuilds _colorHair from the three strings and applies it; Arrange_EquipsMaterial
            // calls this before SetSkinColor, which copies _colorHair into the other parts.
            _colorHair = new Color32((byte)Convert.ToInt32(_strArrHaircolorData[0]), (byte)Convert.ToInt32(_strArrHaircolorData[1]), (byte)Convert.ToInt32(_strArrHaircolorData[2]), 255);
            SetHairColor(_colorHair);
        }

        /// <summary>
        /// Recolours only the HAIR part, and only when that part is active, carries
        /// HeroEquipResource_MaterialInfo and has a non-negative haircolorMatID within the first
        /// renderer's material count. The material at that index is replaced by a fresh clone of
        /// _materialHair that keeps the old texture and takes the colour; the old material is
        /// destroyed.
        /// </summary>
        public void SetHairColor(Color32 color)
        {
            if (!goEquipList.ContainsKey(HeroEquipSlotType.HAIR))
                return;

            if (goEquipList[HeroEquipSlotType.HAIR] != null)
            {
                if ((bool)goEquipList[HeroEquipSlotType.HAIR].goParts)
                {
                    if ((bool)goEquipList[HeroEquipSlotType.HAIR].goParts.GetComponent<HeroEquipResource_MaterialInfo>())
                    {
                        if (goEquipList[HeroEquipSlotType.HAIR].goParts.activeSelf == true)
                        {
                            HeroEquipResource_MaterialInfo infoMaterial = goEquipList[HeroEquipSlotType.HAIR].goParts.GetComponent<HeroEquipResource_MaterialInfo>();
                            int haircolorMatID = (int)infoMaterial.haircolorMatID;

                            if (haircolorMatID > -1)
                            {
                                Material[] mats = goEquipList[HeroEquipSlotType.HAIR].goParts.GetComponentInChildren<Renderer>().materials;

                                if (mats.Length > haircolorMatID)
                                {
                                    Texture tex = mats[haircolorMatID].mainTexture;

                                    _matHair = Instantiate(_materialHair) as Material;
                                    _matHair.mainTexture = tex;
                                    _matHair.color = color;
                                    RenriVoUtility.DestroyImmediate(mats[haircolorMatID]);
                                    mats[haircolorMatID] = _matHair;

                                    Renderer renderer = goEquipList[HeroEquipSlotType.HAIR].goParts.GetComponentInChildren<Renderer>();
                                    renderer.materials = mats;

                                    // Reading renderer.materials after assigning can hand back
                                    // other instances than those in mats; any entry of mats the
                                    // renderer did not keep is destroyed here.
                                    for (int i = 0; i < renderer.materials.Length; i++)
                                    {
                                        if (renderer.materials[i] != mats[i])
                                        {
                                            RenriVoUtility.DestroyImmediate(mats[i]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 색상_
        /// </summary>
        public void SetSkinColor()
        {
            // Builds the skin colour, tints the underwear clones, makes the face colour equal to
            // it, then runs the per-slot pass on the six slots below; no other slot is recoloured
            // here.
            _colorSkin = new Color32((byte)Convert.ToInt32(_strArrSkincolorData[0]), (byte)Convert.ToInt32(_strArrSkincolorData[1]), (byte)Convert.ToInt32(_strArrSkincolorData[2]), 255);

            if (_matUpun != null)
            {
                _matUpun.color = _colorSkin;
            }
            if (_matLoun != null)
            {
                _matLoun.color = _colorSkin;
            }

            _colorFace = _colorSkin;

            SetSkinColor(HeroEquipSlotType.UPPER);
            SetSkinColor(HeroEquipSlotType.LOWER);
            SetSkinColor(HeroEquipSlotType.GLOVES);
            SetSkinColor(HeroEquipSlotType.SHOES);
            SetSkinColor(HeroEquipSlotType.FACE);
            SetSkinColor(HeroEquipSlotType.HANDITEM);
        }


        /// <summary>
        /// Works on the first Renderer of an active part with HeroEquipResource_MaterialInfo, one
        /// index at a time, reading the materials array, changing it and assigning it back. The
        /// face index gets _colorFace and the hair index _colorHair; the upun and loun indices have
        /// their material destroyed and replaced by this hero's _matUpun or _matLoun. Only the hair
        /// index is checked against the array length, so the others must fit the renderer's
        /// material count.
        /// </summary>
        public void SetSkinColor(HeroEquipSlotType slotType)
        {
            if (!goEquipList.ContainsKey(slotType))
                return;

            if (goEquipList[slotType]!=null)
            {
                if ((bool)goEquipList[slotType].goParts)
                {
                    if ((bool)goEquipList[slotType].goParts.GetComponent<HeroEquipResource_MaterialInfo>())
                    {
                        if (goEquipList[slotType].goParts.activeSelf == true)
                        {
                            HeroEquipResource_MaterialInfo infoMaterial = goEquipList[slotType].goParts.GetComponent<HeroEquipResource_MaterialInfo>();

                            int facecolorMatID = (int)infoMaterial.facecolorMatID;
                            int haircolorMatID = (int)infoMaterial.haircolorMatID;
                            int upunMatID = (int)infoMaterial.upunMatID;
                            int lounMatID = (int)infoMaterial.lounMatID;

                            if (facecolorMatID > -1)
                            {
                                Material[] mats = goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials;
                                mats[facecolorMatID].color = _colorFace;
                                goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials = mats;
                            }

                            if (haircolorMatID > -1)
                            {
                                Material[] mats = goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials;

                                if (mats.Length > haircolorMatID)
                                {
                                    mats[haircolorMatID].color = _colorHair;
                                }
                                else
                                {
                                }

                                goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials = mats;
                            }

                            if (upunMatID > -1 && _matUpun != null)
                            {
                                Material[] mats = goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials;
                                RenriVoUtility.DestroyImmediate(mats[upunMatID]);
                                mats[upunMatID] = _matUpun;
                                goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials = mats;
                            }

                            if (lounMatID > -1 && _matLoun != null)
                            {
                                Material[] mats = goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials;
                                RenriVoUtility.DestroyImmediate(mats[lounMatID]);
                                mats[lounMatID] = _matLoun;
                                goEquipList[slotType].goParts.GetComponentInChildren<Renderer>().materials = mats;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tints material 0 of BACK2's first renderer in place, only while the part is active; the
        /// array is not assigned back, so the colour rests on that material object itself.
        /// CreateEquip calls it for BACK2 items with a colorTableId.
        /// </summary>
        public void SetBack2Color(Color32 color)
        {
            if (!goEquipList.ContainsKey(HeroEquipSlotType.BACK2))
                return;

            if (goEquipList[HeroEquipSlotType.BACK2] != null)
            {
                if ((bool)goEquipList[HeroEquipSlotType.BACK2].goParts)
                {
                    if (goEquipList[HeroEquipSlotType.BACK2].goParts.activeSelf == true)
                    {
                        Material[] mats = goEquipList[HeroEquipSlotType.BACK2].goParts.GetComponentInChildren<Renderer>().materials;
                        mats[0].color = color;
                    }
                }
            }
        }

        /// <summary>
        /// Creates parts for slot values 0 to 21 in order from baseHeroObject.equipmentList,
        /// skipping slots that are not listed or have a null resourceName. Colour data and
        /// underwear materials are only loaded here; they take effect when ArrangeEquips runs
        /// afterwards.
        /// </summary>
        public void FillParts()
        {
            HeroEquipSlotType slotType = HeroEquipSlotType.FACE;

            for (int j = 0; j < 22; j++)
            {
                slotType = (HeroEquipSlotType)j;

                if (!baseHeroObject.equipmentList.ContainsKey(slotType))
                    continue;

                if (baseHeroObject.equipmentList[slotType].resourceName == null)
                    continue;

                CreateEquip(slotType, baseHeroObject.equipmentList[slotType]);
            }
        }

        /// <summary>
        /// 장비 부품 지우기 slotType은 슬롯에 표시될 SlotType 을 넘겨주면된다.
        /// </summary>
        /// <param name="slotType"></param>
        public void RemoveParts(HeroEquipSlotType slotType)
        {
            // Destroys every material instance on the part's renderers, inactive children
            // included, then the part GameObject, which Unity removes at the end of the frame, and
            // drops the slot. Entries without a part, such as the colour and underwear slots, are
            // kept.
            if (goEquipList.ContainsKey(slotType) && goEquipList[slotType].goParts != null)
            {
                Renderer[] renderers = goEquipList[slotType].goParts.GetComponentsInChildren<Renderer>(true);

                if (renderers.Length > 0)
                {
                    foreach (Renderer render in renderers)
                    {
                        Material[] mats = render.materials;

                        foreach (Material mat in mats)
                        {
                            RenriVoUtility.DestroyImmediate(mat);
                        }
                    }
                }

                Destroy(goEquipList[slotType].goParts);
                goEquipList.Remove(slotType);
            }

            // The BACK2 entry is already gone here, so SetWingVisible takes its no-wing branch and
            // makes BACK active again.
            if (slotType == HeroEquipSlotType.BACK2)
            {
                SetWingVisible(false);
            }
        }


        /// <summary>
        /// 장비 부품 바꾸기 slotType은 슬롯에 표시될 SlotType 을 넘겨주면된다.
        /// heroEquipmentResourceTable 의 경우 직접 만들어서 넘겨줘도 되지만 HeroTable.instance.GetHeroEquipmentResourceTable() 로 받은 값을 넘겨줘도 된다.
        /// </summary>
        /// <param name="slotType"></param>
        /// <param name="heroEquipmentResourceTable"></param>
        public void ChangeParts(HeroEquipSlotType slotType, HeroEquipmentResourceTable equipmentResourceTable)
        {
            // Removing before creating keeps Dictionary.Add in CreateEquip from meeting an
            // existing key. ArrangeEquips then re-runs both passes and recolours every part, not
            // just this slot.
            RemoveParts(slotType);
            CreateEquip(slotType, equipmentResourceTable);
            ArrangeEquips();

            // Forces the wing on and BACK off, whatever preference RefreshWingVisible applied
            // during ArrangeEquips, unless the hero type contains _dragon.
            if (slotType == HeroEquipSlotType.BACK2)
            {
                SetWingVisible(true);
            }
        }


        /// <summary>
        /// 특정 부위를 리프레시 합니다. 선택하면 선택한 부위는 재셋팅됩니다.
        /// </summary>
        /// <param name="slotType"></param>
        public void RefreshParts(HeroEquipSlotType slotType)
        {
            // Puts back the hero's original resource for this slot through the same remove, create
            // and arrange path.
            HeroEquipmentResourceTable heroEquipmentResourceTable = baseHeroObject.GetOriginalResourceTable(slotType);
            ChangeParts(slotType, heroEquipmentResourceTable);
        }


        /// <summary>
        /// Collects resource tables for slot values 0 to 21 in slot order: slots with a live part,
        /// plus HAIRCOLOR, SKINCOLOR and the two underwear slots, which have no part.
        /// </summary>
        public List<HeroEquipmentResourceTable> GetParts()
        {
            List<HeroEquipmentResourceTable> rvalue = new List<HeroEquipmentResourceTable>();
            HeroEquipSlotType slotType = HeroEquipSlotType.FACE;

            for (int j = 0; j < 22; j++)
            {
                slotType = (HeroEquipSlotType)j;

                if (goEquipList.ContainsKey((HeroEquipSlotType)j))
                {
                    if ((bool)goEquipList[(HeroEquipSlotType)j].goParts)
                    {
                        rvalue.Add(goEquipList[(HeroEquipSlotType)j].heroEquipmentResourceTable);
                    }
                    else if (slotType == HeroEquipSlotType.HAIRCOLOR || slotType == HeroEquipSlotType.SKINCOLOR || slotType == HeroEquipSlotType.UPUNDERWEAR || slotType == HeroEquipSlotType.LOWUNDERWEAR)
                    {
                        rvalue.Add(goEquipList[(HeroEquipSlotType)j].heroEquipmentResourceTable);
                    }
                }
            }

            return rvalue;
        }


        /// <summary>
        /// Builds a resource path from an underscore-separated name, using its first three segments
        /// as folders and the full name twice: "hero_a_b_1" gives "hero/a/b/hero_a_b_1/hero_a_b_1".
        /// A name with fewer than three segments makes the indexing throw.
        /// </summary>
        public string GetFullPath(string path)
        {
            string[] splitString = path.Split('_');
            return splitString[0] + "/" + splitString[1] + "/" + splitString[2] + "/" + path + "/" + path;
        }


        /// <summary>
        /// Loads the text asset at the built path plus _Text and splits it on commas; SetHairColor
        /// reads the first three fields. Without the asset the previous strings stay, which for a
        /// fresh hero are the null entries that become black.
        /// </summary>
        public void SetHairColorData(string resourcePath)
        {
            string path = GetFullPath(resourcePath);
            TextAsset textResource = ResourceManager.instance.LoadResource<TextAsset>(path + "_Text");

            //텍스트 리소스 있을때만 실행
            if (textResource != null)
            {
                _strArrHaircolorData = textResource.text.Split(","[0]);
            }
            else
            {
            }
        }


        /// <summary>
        /// Skin counterpart of SetHairColorData, filling the strings SetSkinColor reads.
        /// </summary>
        public void SetSkinColorData(string resourcePath)
        {
            string path = GetFullPath(resourcePath);
            TextAsset textResource = ResourceManager.instance.LoadResource<TextAsset>(path + "_Text");

            //텍스트 리소스 있을때만 실행
            if (textResource != null)
            {
                _strArrSkincolorData = textResource.text.Split(","[0]);
            }
            else
            {
            }
        }


        /// <summary>
        /// Registers a slot that has no part. An existing entry only receives the new table and the
        /// method returns null; otherwise a new entry is added and returned. CreateEquip ignores
        /// the return value.
        /// </summary>
        public GoEquip CreateEquipObj(HeroEquipSlotType slotType, HeroEquipmentResourceTable heroEquipmentResourceTable)
        {
            GoEquip goEquip = null;

            if (goEquipList.ContainsKey(slotType))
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

        /// <summary>
        /// A null table leaves the slot untouched. Visible slots go through prefab loading below;
        /// the underwear slots only load a material; the colour slots only load text data.
        /// </summary>
        public void CreateEquip(HeroEquipSlotType slotType, HeroEquipmentResourceTable heroEquipmentResourceTable)
        {
            if (heroEquipmentResourceTable == null) return;

            string name = heroEquipmentResourceTable.resourceName;
            string fullPath = GetFullPath(name);

            GoEquip goEquip = null;

            switch (slotType)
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
                case HeroEquipSlotType.BACK2:
                    {
                        // Low-polygon heroes append _low before the _Prefab suffix: name
                        // hero_a_b_1 becomes hero/a/b/hero_a_b_1/hero_a_b_1_low_Prefab.
                        if (!_highPolygon)
                        {
                            //로우폴리곤 로딩
                            fullPath += "_low";
                        }

                        goEquip = new GoEquip();

                        GameObject goPrefabParts = ResourceManager.instance.LoadResource<GameObject>(fullPath + "_Prefab");

                        // A missing prefab returns before anything is registered, so the slot
                        // stays absent from goEquipList.
                        if (goPrefabParts == null)
                        {
                            return;
                        }
                        
                        GameObject goParts = Instantiate(goPrefabParts) as GameObject;
                        goParts.transform.parent = _heroModelTransform;
                        goParts.transform.localPosition = Vector3.zero;
                        goParts.transform.localRotation = Quaternion.identity;
                        goParts.transform.localScale = Vector3.one;
                        goParts.layer = LayerMask.NameToLayer("Hero");

                        goEquip.goParts = goParts;
                        goEquip.heroEquipmentResourceTable = heroEquipmentResourceTable;

                        // Records the table in equipmentList only when the slot is new there; an
                        // existing entry keeps its old table.
                        if (!baseHeroObject.equipmentList.ContainsKey(slotType))
                        {
                            baseHeroObject.equipmentList.Add(slotType, heroEquipmentResourceTable);
                        }

                        // Throws if the slot already has an entry, so callers must remove the old
                        // part first.
                        goEquipList.Add(slotType, goEquip);
                        // The part's own Animator and Bip001 are removed so only the hero rig
                        // drives it once Arrange_EquipsGameObject rebinds its bones.
                        Animator anim = goParts.GetComponent<Animator>();

                        if (anim)
                        {
                            Destroy(anim);
                        }

                        Transform trans = goParts.transform.Find("Bip001");

                        if (trans != null)
                        {
                            GameObject goBone = trans.gameObject;

                            if (goBone)
                            {
                                Destroy(goBone);
                            }
                        }

                        //머테리얼정보 리소스를 가져옴
                        HeroEquipResource_MaterialInfo infoMaterial = goParts.GetComponent<HeroEquipResource_MaterialInfo>();

                        //모든 SkinMeshRenderer에 대해서 머테리얼 초기 설정
                        SkinnedMeshRenderer[] renders = goParts.GetComponentsInChildren<SkinnedMeshRenderer>();

                        // Rebuilds each renderer's materials index by index. Indices MaterialInfo
                        // marks as underwear or hair get a _materialN clone with the original
                        // texture; indices in unchangeMatID keep the original material; every
                        // other index, and every index when MaterialInfo is absent, gets a clone
                        // of _materialFace on the FACE slot or of _materialN elsewhere, again with
                        // the original texture. A face-colour index on a non-FACE slot therefore
                        // gets _materialN.
                        foreach (SkinnedMeshRenderer skinnedMeshRenderer in renders)
                        {
                            Material[] matsOrg = skinnedMeshRenderer.materials;
                            Material[] mats = new Material[matsOrg.Length];

                            for (int j = 0; j < matsOrg.Length; j++)
                            {
                                Texture tex = matsOrg[j].mainTexture;

                                if (infoMaterial != null)
                                {
                                    if (infoMaterial.lounMatID == j || infoMaterial.upunMatID == j || infoMaterial.haircolorMatID == j)
                                    {
                                        //기본적으로 내의에 대한 색상 변화,   스킨에 대한 색상 변화,    머리카락에 대한 색상 변화 대상이 아니라면 노멀 머테리얼 적용
                                        mats[j] = Instantiate(_materialN) as Material;
                                        mats[j].mainTexture = tex;
                                        continue;
                                    }
                                    else
                                    {
                                        bool isCanNotForciblyCreateMatObj = false;

                                        foreach (int forceMatObjId in infoMaterial.unchangeMatID)
                                        //강제로 머테리얼 아이디로 머테리얼 오브젝트 생성할수없는 아이디 배열의 값이 하나라도 일치하면 판단
                                        {
                                            if (j == forceMatObjId)
                                            {
                                                //강제 생성 불가하다.
                                                isCanNotForciblyCreateMatObj = true;
                                            }
                                        }

                                        if (isCanNotForciblyCreateMatObj)
                                        //강제 생성 불가라면 그냥 반환
                                        {
                                            mats[j] = matsOrg[j];
                                            continue;
                                        }
                                    }
                                }

                                Material material = null;

                                //반드시 머테리얼 정보가 있다면 머테리얼이 존재하므로, 피부색변화 대상인지 판별한다.
                                if ((int)slotType== (int)HeroEquipSlotType.FACE)
                                {
                                    material = Instantiate(_materialFace) as Material;
                                }
                                else
                                {
                                    material = Instantiate(_materialN) as Material;
                                }

                                material.mainTexture = tex;
                                mats[j] = material;
                            }
                            
                            //매터리얼 교체시 원본 매터리얼 제거
                            for (int i = 0; i < matsOrg.Length; i++)
                            {
                                // Originals replaced by clones are destroyed; originals kept
                                // through unchangeMatID are not.
                                if (mats[i] != matsOrg[i])
                                {
                                    RenriVoUtility.DestroyImmediate(matsOrg[i]);
                                }
                            }

                            skinnedMeshRenderer.materials = mats;
                            // Skinned bounds keep being recomputed while off screen, so an
                            // animating part is not culled by stale bounds.
                            skinnedMeshRenderer.updateWhenOffscreen = true;
                            skinnedMeshRenderer.gameObject.layer = LayerMask.NameToLayer("Hero");

                            //매터리얼 교체시 새로 설정된 매터리얼 제거
                            for (int i = 0; i < matsOrg.Length; i++)
                            {
                                // Same readback check as in SetHairColor: built materials the
                                // renderer did not keep are destroyed.
                                if (mats[i] != skinnedMeshRenderer.materials[i])
                                {
                                    RenriVoUtility.DestroyImmediate(mats[i]);
                                }
                            }
                        }
                        
                        // The animator is reached through goEquipList, so the entry must already
                        // exist, which the Add above guarantees.
                        goEquipList[slotType].colorAnimator = goParts.AddComponent<MaterialColorAnimator>();
                        goEquipList[slotType].colorAnimator.enabled = false;

                        // Only BACK2 items that name a colour table are tinted, with alpha fixed
                        // at 255.
                        if (slotType == HeroEquipSlotType.BACK2 && !string.IsNullOrEmpty(heroEquipmentResourceTable.colorTableId))    //장비의 색상이 정해져 있는경우 색상 변화
                        {
                            HeroEquipColorTable heroEquipColorTable = HeroTable.instance.GetHeroEquipColorTable(heroEquipmentResourceTable.colorTableId);
                            Color32 color32 = new Color32((byte)heroEquipColorTable.red, (byte)heroEquipColorTable.green, (byte)heroEquipColorTable.blue, 255);
                            SetBack2Color(color32);
                        }

                        break;
                    }

                case HeroEquipSlotType.UPUNDERWEAR:
                    {
                        // The _Mat material is read only for its texture, which the _materialSkin
                        // clone takes over. Nothing is registered when it is missing, and _matUpun
                        // then keeps any earlier value.
                        Material material = ResourceManager.instance.LoadResource<Material>(fullPath + "_Mat");

                        if (material != null)
                        {
                            _matUpun = Instantiate(_materialSkin) as Material;
                            _matUpun.mainTexture = material.mainTexture;
                            CreateEquipObj(HeroEquipSlotType.UPUNDERWEAR, heroEquipmentResourceTable);
                        }
                        break;
                    }
                
                case HeroEquipSlotType.LOWUNDERWEAR:
                    {
                        Material material = ResourceManager.instance.LoadResource<Material>(fullPath + "_Mat");

                        if (material != null)
                        {
                            _matLoun = Instantiate(_materialSkin) as Material;
                            _matLoun.mainTexture = material.mainTexture;
                            CreateEquipObj(HeroEquipSlotType.LOWUNDERWEAR, heroEquipmentResourceTable);
                        }
                        break;
                    }
                
                //색상정보 데이터 리소스 생성
                case HeroEquipSlotType.HAIRCOLOR:
                    // Colour slots only store data and register the table; the colour reaches the
                    // parts at the next ArrangeEquips. ChangeParts(HAIRCOLOR, table) therefore
                    // works: RemoveParts finds no part, this loads the new strings, and
                    // ArrangeEquips recolours the hair.
                    SetHairColorData(name);
                    CreateEquipObj(HeroEquipSlotType.HAIRCOLOR, heroEquipmentResourceTable);
                    break;
                
                case HeroEquipSlotType.SKINCOLOR:
                    SetSkinColorData(name);
                    CreateEquipObj(HeroEquipSlotType.SKINCOLOR, heroEquipmentResourceTable);
                    break;
            }
        }

        /// <summary>
        /// 날개 제어
        /// </summary>
        /// <param name="isVisible"></param>
        public void SetWingVisible(bool isVisible)
        {
            // Hero types containing _dragon never show the wing. With BACK2 present, BACK2 takes
            // the requested state and BACK the opposite; without BACK2, BACK is shown. The parts
            // of these entries must be non-null.
            if (baseHeroObject.heroProductTable.heroType.Contains("_dragon"))
            {
                isVisible = false;
            }

            if (goEquipList.ContainsKey(HeroEquipSlotType.BACK2))
            {
                goEquipList[HeroEquipSlotType.BACK2].goParts.SetActive(isVisible);

                if (goEquipList.ContainsKey(HeroEquipSlotType.BACK))
                {
                    goEquipList[HeroEquipSlotType.BACK].goParts.SetActive(!isVisible);
                }
            }

            else
            {
                if (goEquipList.ContainsKey(HeroEquipSlotType.BACK))
                {
                    goEquipList[HeroEquipSlotType.BACK].goParts.SetActive(true);
                }
            }
        }


        /// <summary>
        /// 날개 제어 업데이트
        /// </summary>
        public void RefreshWingVisible()
        {
            // Looks the hero up by id in the local player's hero data and shows the wing only when
            // isWingVisible is set and BACK2 is in slotEquipmentList. Heroes not found there are
            // left unchanged.
            var heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(baseHeroObject.id);

            if (heroObject != null)
            {
                SetWingVisible(heroObject.isWingVisible && heroObject.slotEquipmentList.ContainsKey(HeroEquipSlotType.BACK2));
            }
        }

        #endregion

        #region Active Skill Method

        /// <summary>
        /// Creates the active, passive, defense and executor skills on the hero data, in that
        /// order; Init calls it only for the seven modes listed there.
        /// </summary>
        private void InitSkill()
        {
            // 발동형 스킬생성
            baseHeroObject.CreateActiveSkill();

            // 패시브 스킬생성
            baseHeroObject.CreatePassiveSkill();

            baseHeroObject.CreateDefenseSkill();

            // 수호영웅 난입스킬생성
            baseHeroObject.CreateExecutorSkill();
        }

        /// <summary>
        /// 모든 스킬들을 삭제시킵니다. 스킬 인스턴스가 런타임 동안 남기때문입니다.
        /// </summary>
        public void DestroyAllSkill(bool forceDestruction)
        {
            // The active skill is destroyed with the caller's flag, the passive and defense skills
            // always with true; the executor's skills and the hero's UI objects follow.
            DestroyActiveSkill(forceDestruction);
            DestroyPassiveSkill();
            DestroyDefenseSkill();
            DestroySkillExecutor();
            DestroyHeroUi();
        }

        public void DestroyActiveSkill(bool forceDestruction)
        {
            if (activeSkill != null)
            {
                activeSkill.Destroy(forceDestruction);
            }
        }

        public void DestroyPassiveSkill()
        {
            if (passiveSkill != null)
            {
                passiveSkill.Destroy(true);
            }
        }

        public void DestroySkillExecutor()
        {
            if (baseHeroObject.skillExecutor != null)
            {
                baseHeroObject.skillExecutor.DestroyActiveSkills();
            }
        }

        public void DestroyDefenseSkill()
        {
            if (defenseSkill != null)
            {
                defenseSkill.Destroy(true);
            }
        }

        private void DestroyHeroUi()
        {
            if (uiHeroSkillInfo != null)
            {
                Destroy(uiHeroSkillInfo.gameObject);
            }

            if (uiHeroInfo != null)
            {
                Destroy(uiHeroInfo.gameObject);
            }
        }

        public void DeActivatePassiveSkill()
        {
            if (passiveSkill != null)
            {
                passiveSkill.gameObject.SetActive(false);
            }
        }

        public void UseActiveSkill(Vector3 pos, CompSkillObject skillObject)
        {
            // The argument replaces activeSkill even when null, so a null argument clears the
            // active skill and does nothing else.
            activeSkill = skillObject;

            if (activeSkill == null)
                return;

            UseActiveSkill(pos);
        }

        public void UseActiveSkill(Vector3 pos, int index = -1)
        {
            // Guardian heroes given an index take the skill from that executor slot; all other
            // calls use the current activeSkill, and nothing happens when none results.
            if (index != -1 && baseHeroObject is GuardianHeroObject)
            {
                SkillChecker skillChecker = baseHeroObject.skillExecutor.GetChecker(index);

                if (skillChecker != null)
                {
                    activeSkill = skillChecker.activeSkill;
                }
            }

            if (activeSkill == null)
                return;

            // 길드공격의 경우 몹이 하나라도 살아있지 않으면 스킬을 쓰지 않는다.
            if (activeSkill.skillType == SkillType.DAMAGEAROUNDHERO &&
                Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK)
            {
                // numTargets is counted from the enemy player's deployed, living attack heroes,
                // and the method returns before any marker, transition or record while it is zero.
                int numTargets = 0;
                if (!baseHeroObject.isMine)
                {
                    List<Player.Hero.HeroObject> enemyHeroList = baseHeroObject.playerData.enemyPlayerData.heroData.attackHeroList;
                    for (int i = 0; i < enemyHeroList.Count; i++)
                    {
                        if (enemyHeroList[i].isDeployed && enemyHeroList[i].isAlive)
                        {
                            numTargets++;
                        }
                    }
                }

                if (numTargets == 0)
                {
                    return;
                }
            }

            // A delay of, say, 1.5 spawns the marker at pos and destroys it 1.5 seconds later
            // through Invoke, which finds DestroyGoEffectTargetPoint by name.
            skillDelay = activeSkill.skillCommonTable.delay;

            if (skillDelay != 0)
            {
                _effectTargetPointGo = Instantiate(ResourceManager.instance.targetPointPrefab, pos, Quaternion.identity) as GameObject;
                Invoke("DestroyGoEffectTargetPoint", skillDelay);
            }

            if (activeSkill.useTouchPosition)
            {
                _useSkillPos = pos;
            }
            else
            {
                _useSkillPos = this.transform.position;
            }

            // This method never calls UseSkill; it raises TRIGGER_SKILL, and DoSkill later fires
            // the skill at the stored point. Only states given a TRIGGER_SKILL edge in the
            // Init*Fsm methods map this event; the TEST graphs map it nowhere.
            fsm.PerformTransition(HeroTransitionType.TRIGGER_SKILL, true);

            Vector3 relativePos = pos - this.transform.position;
            this.transform.rotation = Quaternion.LookRotation(relativePos);

            // Skill Voice
            var heroTypeInfo = HeroTable.instance.GetHeroTypeInfoTable(baseHeroObject.heroProductTable.heroType);
            if (heroTypeInfo != null && Settings.instance.sound)
            {
                AudioController.Play(heroTypeInfo.skillVoiceAudioId);
            }

            // Call an event
            if (onSkillUsedEventHandler != null)
                onSkillUsedEventHandler();

            // Record
            if (Main.instance.gameMode != Main.GameModeType.REPLAY)
            {
                // For guardian heroes the recorded index is looked up again from the skill name;
                // other heroes record the index passed in, -1 by default. The position is stored
                // as three separate floats.
                if (baseHeroObject is GuardianHeroObject && baseHeroObject.skillExecutor != null)
                {
                    index = baseHeroObject.skillExecutor.GetSkillIndex(activeSkill.skillCommonTable.name);
                }

                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("x", pos.x);
                parameters.Add("y", pos.y);
                parameters.Add("z", pos.z);
                parameters.Add("index", index);

                ReplayManager.instance.Record(Player.Replay.ReplayCommand.HEROSKILL, this, targetObject, parameters);
            }
        }

        /// <summary>
        /// Only guardian heroes with a valid index and a skill in that slot do anything; every
        /// other call does nothing.
        /// </summary>
        public void UseActiveSkillImmediately(Vector3 pos, int index)
        {
            if (index != -1 && baseHeroObject is GuardianHeroObject)
            {
                SkillChecker skillChecker = baseHeroObject.skillExecutor.GetChecker(index);

                if (skillChecker != null && skillChecker.activeSkill != null)
                {
                    UseActiveSkillImmediately(pos, skillChecker.activeSkill);
                }
            }
        }

        /// <summary>
        /// Unlike UseActiveSkill, the skill fires here at once: no FSM transition, no delay marker,
        /// no turning toward pos and no guild-attack check. The record carries immediately = true
        /// and index -1 unless a guardian's skill index is found by name.
        /// </summary>
        public void UseActiveSkillImmediately(Vector3 pos, CompSkillObject skillObject)
        {
            activeSkill = skillObject;

            if (activeSkill == null)
                return;

            if (activeSkill.useTouchPosition)
            {
                _useSkillPos = pos;
            }

            else
            {
                _useSkillPos = this.transform.position;
            }

            // Skill Voice
            var heroTypeInfo = HeroTable.instance.GetHeroTypeInfoTable(baseHeroObject.heroProductTable.heroType);
            if (heroTypeInfo != null && Settings.instance.sound)
            {
                AudioController.Play(heroTypeInfo.skillVoiceAudioId);
            }

            // Call an event
            if (onSkillUsedEventHandler != null)
                onSkillUsedEventHandler();

            activeSkill.UseSkill(_useSkillPos);

            int index = -1;

            // Record
            if (Main.instance.gameMode != Main.GameModeType.REPLAY)
            {
                if (baseHeroObject is GuardianHeroObject && baseHeroObject.skillExecutor != null)
                {
                    index = baseHeroObject.skillExecutor.GetSkillIndex(activeSkill.skillCommonTable.name);
                }

                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("x", pos.x);
                parameters.Add("y", pos.y);
                parameters.Add("z", pos.z);
                parameters.Add("index", index);
                parameters.Add("immediately", true);

                ReplayManager.instance.Record(Player.Replay.ReplayCommand.HEROSKILL, this, targetObject, parameters);
            }
        }

        /// <summary>
        /// In this class it is called only by name through Invoke in UseActiveSkill, so a rename
        /// must go with that string. The this == null test uses Unity's overloaded comparison,
        /// which is true once the component is destroyed.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void DestroyGoEffectTargetPoint()        //스킬 딜레이 후 스킬 타겟 파괴
        {
            //null检查防止游戏暂停时会出错
            if (this == null)
                return;

            Destroy(_effectTargetPointGo); //스킬 딜레이 후 스킬 타겟 파괴
        }

        /// <summary>
        /// Fires the skill chosen by UseActiveSkill at _useSkillPos after hiding the skill info;
        /// activeSkill must be set.
        /// </summary>
        public void DoSkill()
        {
            HideSkillInfo();
            activeSkill.UseSkill(_useSkillPos);
        }

        public void HideSkillInfo()
        {
            if (uiHeroSkillInfo != null)
                uiHeroSkillInfo.Hide();
        }

        public void ShowSkillInfo()
        {
            if (uiHeroSkillInfo != null)
                uiHeroSkillInfo.Show();
        }

        #endregion

        #region Update Method

        /// <summary>
        /// Per-frame hook of the MonoController base; the hero's per-frame behaviour all lives in
        /// the current FSM state.
        /// </summary>
        protected override void UpdateMono()
        {
            UpdateFsm();
        }

        /// <summary>
        /// Teardown order: the sleep effect goes back to the pool, skills and UI are destroyed with
        /// force, this hero's own material clones are destroyed, then every material instance on
        /// every part renderer. References are cleared last. The shared static templates are left
        /// for other heroes.
        /// </summary>
        void OnDestroy()
        {
            DestroyEffectSleep();
            DestroyAllSkill(true);

            RenriVoUtility.DestroyImmediate(_matUpun);
            _matUpun = null;
            RenriVoUtility.DestroyImmediate(_matLoun);
            _matLoun = null;
            RenriVoUtility.DestroyImmediate(_matHair);
            _matHair = null;
            _strArrHaircolorData = null;
            _strArrSkincolorData = null;

            foreach (var goEquip in goEquipList)
            {
                if (goEquip.Value.goParts != null)
                {
                    Renderer[] renderers = goEquip.Value.goParts.GetComponentsInChildren<Renderer>(true);

                    if (renderers.Length > 0)
                    {
                        for (int i = 0; i < renderers.Length; i++)
                        {
                            Material[] mats = renderers[i].materials;

                            for (int d = 0; d < mats.Length; d++)
                            {
                                RenriVoUtility.DestroyImmediate(mats[d]);
                            }
                        }
                    }
                }
            }

            baseHeroObject = null;
            _shadowGo = null;
            GoEffectSleep = null;
            GoEffectCompleteSleep = null;
            _effectTargetPointGo = null;
            animator = null;
            animatorBones = null;
            compCharacterController = null;
            // After this, any method that reads goEquipList throws.
            goEquipList = null;

            transformRHand = null;
            transformHead = null;
            uiHeroSkillInfo = null;
            uiHeroInfo = null;
            targetObject = null;
            originalTarget = null;
            path = null;
            passiveSkill = null;
            activeSkill = null;
            fsm = null;
        }

        public void ShowHeroInfo()
        {
            if (uiHeroInfo != null)
            {
                uiHeroInfo.Show();
            }
        }

        public void HideHeroInfo()
        {
            if (uiHeroInfo != null)
            {
                uiHeroInfo.Hide();
            }
        }

        /// <summary>
        /// May run before Init, for example when the component is added to an active object, so fsm
        /// and passiveSkill can still be null here. BUILD mode returns at once; otherwise the
        /// passive skill is restarted, every FSM state is reset through InitAllStates and the info
        /// bar is shown.
        /// </summary>
        void OnEnable()
        {
            if (Main.instance.gameMode == Main.GameModeType.BUILD)
            {
                return;
            }

            if (passiveSkill != null)
            {
                passiveSkill.UseSkill();
            }

            if (fsm != null)
            {
                fsm.InitAllStates();
            }

            ShowHeroInfo();
        }

        #endregion

        #region ICompFindTarget Method

        /// <summary>
        /// Forwards to the handler from InitFindTargetHandler; before Init, or on a UI hero, each
        /// call in this region does nothing or returns a default.
        /// </summary>
        public void SearchTarget(Vector3 position, float searchRange, FindTargetCompleteEvent findTargetCompleteEvent)
        {
            if (findTargetHandler != null)
            {
                findTargetHandler.SearchTarget(position, searchRange, findTargetCompleteEvent);
            }
        }

        public int FindPath(RenriVo.AssistantSystem.PathFinder.PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall, int DestinationRadius = -1)
        {
            if (findTargetHandler != null)
            {
                return findTargetHandler.FindPath(findPathCompleteEvent, ignoreWall, DestinationRadius);
            }

            // -1 is returned when there is no handler.
            return -1;
        }

        /// <summary>
        /// 특정 타겟을 셋팅함
        /// </summary>
        public void SetTarget(IDestructible target)
        {
            if (findTargetHandler != null)
            {
                findTargetHandler.SetTarget(target);
            }
        }

        /// <summary>
        /// 특정 타겟을 셋팅하자마자 바로 경로를 찾기 시작
        /// </summary>
        /// <param name="target"></param>
        public void SetTargetAndFindPath(IDestructible target)
        {
            if (findTargetHandler != null)
            {
                findTargetHandler.SetTargetAndFindPath(target);
            }
        }

        /// <summary>
        /// 여기는 타겟 포지션을 직접 입력해서 경로를 찾는 것
        /// </summary>
        /// <param name="targetPosition"></param>
        public void SetTargetByPosition(Vector3 targetPosition)
        {
            if (findTargetHandler != null)
            {
                findTargetHandler.SetTargetByPosition(targetPosition);
            }
        }

        public Vector3 GetTargetPosition()
        {
            if (findTargetHandler != null)
            {
                return findTargetHandler.GetTargetPosition();
            }

            // Vector3.zero is returned without a handler, which cannot be told apart from a real
            // target at the origin.
            return new Vector3(0.0f, 0.0f, 0.0f);
        }

        #endregion

        #region ICompMovable Method

        /// <summary>
        /// Unlike the other movement members this one is not null-checked, so it throws on a UI
        /// hero or before Init.
        /// </summary>
        public Vector3 targetDirection
        {
            set { moveHandler.targetDirection = value; }
            get { return moveHandler.targetDirection; }
        }

        /// <summary>
        /// Each movement call below does nothing without the handler, returning false, -1 or
        /// Vector3.zero where a value is expected.
        /// </summary>
        public void InitMove(RenriVo.AssistantSystem.J.IntVector2 tilePos)
        {
            if (moveHandler != null)
            {
                moveHandler.InitMove(tilePos);
            }
        }

        public void Move()
        {
            if (moveHandler != null)
            {
                moveHandler.Move();
            }
        }

        public void Stop()
        {
            if (moveHandler != null)
            {
                moveHandler.Stop();
            }
        }

        public bool IsReachedDestination()
        {
            if (moveHandler != null)
            {
                return moveHandler.IsReachedDestination();
            }

            return false;
        }

        public void SetSpeed(float speed)
        {
            if (moveHandler != null)
            {
                moveHandler.SetSpeed(speed);
            }
        }

        public float GetSpeed()
        {
            if (moveHandler != null)
            {
                return moveHandler.GetSpeed();
            }

            // -1 marks a missing handler; real speeds come from the handler.
            return -1.0f;
        }

        public bool IsMoving()
        {
            if (moveHandler != null)
            {
                return moveHandler.IsMoving();
            }

            return false;
        }

        public void ForcePath(List<Vector3> path)
        {
            if (moveHandler != null)
            {
                // The caller's list reference is handed on; no copy is made here.
                List<Vector3> tmpPath = path;
                moveHandler.ForcePath(tmpPath);
            }
        }

        public Vector3 GetDestinationNode()
        {
            if (moveHandler != null)
            {
                return moveHandler.GetDestinationNode();
            }

            return Vector3.zero;
        }

        public void SetPath(List<Vector3> path)
        {
            if (moveHandler != null)
            {
                moveHandler.SetPath(path);
            }
        }

        public void CleanUp()
        {
            if (moveHandler != null)
            {
                moveHandler.CleanUp();
            }
        }

        #endregion

        #region IDestructible Method

        /// <summary>
        /// id and typeName fall back to an empty string once OnDestroy has cleared baseHeroObject.
        /// </summary>
        public string id
        {
            get
            {
                return baseHeroObject != null ? baseHeroObject.id : string.Empty;
            }
        }

        public string typeName
        {
            get
            {
                return baseHeroObject != null ? baseHeroObject.heroProductTable.heroType : string.Empty;
            }
        }

        /// <summary>
        /// From here the state properties forward to destructionHandler without a null check, so
        /// they throw on a UI hero or before Init.
        /// </summary>
        public int hp
        {
            set { destructionHandler.hp = value; }
            get { return destructionHandler.hp; }
        }

        public float hpBuffRate
        {
            get { return destructionHandler.hpBuffRate; }
            set { destructionHandler.hpBuffRate = value; }
        }

        public int maxHp
        {
            get { return destructionHandler.maxHp; }
        }

        public float progressHP
        {
            get { return destructionHandler.progressHP; }
        }

        public Vector3 attackablePosition
        {
            get { return destructionHandler.attackablePosition; }
        }

        public bool isAlive
        {
            get { return destructionHandler.isAlive; }
            set { destructionHandler.isAlive = value; }
        }

        public bool isTargetable
        {
            get { return destructionHandler.isTargetable; }
            set { destructionHandler.isTargetable = value; }
        }

        public bool isGroundType
        {
            get { return destructionHandler.isGroundType; }
        }

        public OnTargetDamaged onTargetDamaged
        {
            set { destructionHandler.onTargetDamaged = value; }
            get { return destructionHandler.onTargetDamaged; }
        }

        public Action<int, object> onTargetDamagedReflectSkill
        {
            set { destructionHandler.onTargetDamagedReflectSkill = value; }
            get { return destructionHandler.onTargetDamagedReflectSkill; }
        }

        public Action onTargetDestructed
        {
            set { destructionHandler.onTargetDestructed = value; }
            get { return destructionHandler.onTargetDestructed; }
        }

        /// <summary>
        /// false when there is no handler; otherwise the handler's result.
        /// </summary>
        public bool Damage(int damage, Vector3 attackDirection, object attacker)
        {
            if (destructionHandler != null)
            {
                return destructionHandler.Damage(damage, attackDirection, attacker);
            }

            return false;
        }

        public void Destruct()
        {
            if (destructionHandler != null)
            {
                // GAMEOVER is raised before the handler's Destruct, then the info bar is hidden.
                // fsm is created later in the same Init as destructionHandler, so it exists
                // whenever the handler does, until OnDestroy clears fsm.
                fsm.PerformTransition(HeroTransitionType.GAMEOVER, true);

                destructionHandler.Destruct();

                if (uiHeroInfo != null)
                {
                    uiHeroInfo.Hide();
                }
            }
        }

        public void OnTargeted()
        {
            if (destructionHandler != null)
            {
                destructionHandler.OnTargeted();
            }
        }

        #endregion

        #region ICompAttackable Method

        public bool isAttacker
        {
            set { _isAttacker = value; }
            get { return _isAttacker; }
        }

        /// <summary>
        /// A frozen hero skips the attack entirely; nothing is queued for later.
        /// </summary>
        public void Attack()
        {
            if (isFreeze == true)
            {
                return;
            }

            if (attackHandler != null)
            {
                attackHandler.Attack();
            }
        }

        public void CancelAttack()
        {
            if (attackHandler != null)
            {
                attackHandler.CancelAttack();
            }
        }

        #endregion

        #region ETC Method
        /// <summary>
        /// Fires the Action trigger only while the hero data reports IDLE.
        /// </summary>
        public void PlayAniAction()
        {
            if (baseHeroObject != null)
            {
                if (baseHeroObject.state == HeroState.IDLE)
                {
                    ChangeAnimation("Action", true);
                }
            }
        }

        public void PlayAniUIAction()
        {
            ChangeAnimation("UIActionGet");
        }

        /// <summary>
        /// useState takes precedence over useTrigger. useState plays Base Layer.&lt;name&gt; at
        /// once; useTrigger sets a trigger parameter of that name; the default cross-fades to Base
        /// Layer.&lt;name&gt; with a normalised duration of 0.1. Each path then steps the animator
        /// by Time.deltaTime so the change shows in the same frame. Sleep's call ("CoolTime", true,
        /// true) therefore takes the Play path.
        /// </summary>
        public void ChangeAnimation(string stateName, bool useTrigger = false, bool useState = false)
        {
            if (animator != null)
            {
                if (useState)
                {
                    stateName = "Base Layer." + stateName;
                    //Animator에 Condition이 셋되어있는 경우 다른 일반적인 함수로 셋된 Condition을 끌 수가 없어 무한반복하는 효과가 나타나게 됨..
                    animator.Play(stateName);
                    animator.Update(Time.deltaTime);
                }

                else if (useTrigger)
                {
                    animator.SetTrigger(stateName);
                    animator.Update(Time.deltaTime);
                }

                else
                {
                    stateName = "Base Layer." + stateName;
                    animator.CrossFade(stateName, 0.1f);
                    animator.Update(Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Reads the animator float parameter named eventName, AttackEvent by default, not the
        /// state's normalised time; 0 without an animator.
        /// </summary>
        public float GetCurrentAniNormalizeTime(string eventName = "AttackEvent")
        {
            if (animator != null)
            {
                return animator.GetFloat(eventName);
            }

            return 0.0f;
        }

        /// <summary>
        /// Checks layer 0 only.
        /// </summary>
        public bool IsAnimatorState(string name)
        {
            if (animator != null)
            {
                return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
            }

            return false;
        }

        public float GetAnimatorStateLength()
        {
            if (animator != null)
            {
                return animator.GetCurrentAnimatorStateInfo(0).length;
            }

            return 0.0f;
        }

        /// <summary>
        /// Places a preview hero under a UI parent and moves the whole hierarchy, parts and shadow
        /// included, to the 2DGUI layer.
        /// </summary>
        public void InitForUi(Transform parent, Vector3 localPosition, Quaternion localRotation, Vector3 localScale)
        {
            transform.parent = parent;
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
            transform.localScale = localScale;

            RenriVoUtility.SetLayerRecursively(gameObject, "2DGUI");
        }

        /// <summary>
        /// Turns a preview into a scene hero at its temple: detached, placed at the temple centre,
        /// scaled 1.5, turned 180 degrees about y and moved to the Air layer. Clearing _isUiHero
        /// lets UpdateFsm and Sleep treat it as a scene hero, though a hero initialised as UI still
        /// has no fsm or handlers from Init.
        /// </summary>
        public void SetUIHeroToTempleHero()
        {
            if (baseHeroObject is HeroObject)
            {
                HeroObject temHero = baseHeroObject as HeroObject;

                _isUiHero = false;
                transform.parent = null;
                transform.localPosition = temHero.currentBgHeroTemple.compBgObject.centerPoint;
                transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                transform.rotation = Quaternion.Euler(0, 180, 0);
                RenriVoUtility.SetLayerRecursively(gameObject, "Air");
            }
        }

        /// <summary>
        /// Guardian counterpart of SetUIHeroToTempleHero, reading the guardian temple's centre
        /// point.
        /// </summary>
        public void SetUIGuardianHeroToTempleHero()
        {
            if (baseHeroObject is GuardianHeroObject)
            {
                GuardianHeroObject temHero = baseHeroObject as GuardianHeroObject;

                _isUiHero = false;
                transform.parent = null;
                transform.localPosition = temHero.currentBgGuardianHeroTemple.compBgObject.centerPoint;
                transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                transform.rotation = Quaternion.Euler(0, 180, 0);
                RenriVoUtility.SetLayerRecursively(gameObject, "Air");
            }
        }

        /// <summary>
        /// The cool-time progress bar is made only for scene heroes; the animation then jumps
        /// straight into CoolTime and the sleep effect is attached to the head.
        /// </summary>
        public void Sleep()
        {
            if (_isUiHero == false)
            {
                NguiController.instance.CreateUIProgressBar(UIProgressInfo.ProgressType.COOLTIME, baseHeroObject);
            }

            ChangeAnimation("CoolTime", true, true);
            CreateEffectSleep();
        }

        /// <summary>
        /// Removes the progress bar, cross-fades back to Idle and returns the sleep effect to the
        /// pool.
        /// </summary>
        public void CompleteSleep()
        {
            NguiController.instance.RemoveProgressBar(baseHeroObject);
            ChangeAnimation("Idle");
            DestroyEffectSleep();
        }

        /// <summary>
        /// Only in BUILD mode for scene heroes, and only when none exists yet.
        /// DestroyEffectCompleteSleep does not clear the field, but Unity's overloaded == makes a
        /// destroyed object compare equal to null, so a new effect can be created later.
        /// </summary>
        public void CreateEffectCompleteSleep()
        {
            if (_isUiHero == false && Main.instance.gameMode == Main.GameModeType.BUILD)
            {
                if (GoEffectCompleteSleep == null)
                {
                    GoEffectCompleteSleep = JEffect.instance.Play("Bg_Sleeping_Beauty_hero", transform.position, Quaternion.identity, Vector3.one);
                }
            }
        }

        public void DestroyEffectCompleteSleep()
        {
            if (GoEffectCompleteSleep != null)
            {
                Destroy(GoEffectCompleteSleep);
            }
        }

        private void CreateEffectSleep()
        {
            if (GoEffectSleep == null)
            {
                // transformHead must have been found in the rig, or this throws. The effect is
                // parented to the head and placed 0.3 below it.
                GoEffectSleep = JEffect.instance.Play("HeroSleep", transformHead.position, Quaternion.identity, Vector3.one);
                GoEffectSleep.transform.parent = transformHead;
                GoEffectSleep.transform.localPosition = new Vector3(0, -0.3f, 0);

                // For a UI hero the effect moves to 2DGUI, and any ParticleEmitter gets small
                // particle sizes and slow velocities.
                if (_isUiHero)
                {
                    RenriVoUtility.SetLayerRecursively(GoEffectSleep, "2DGUI");

                    ParticleEmitter particle = GoEffectSleep.GetComponentInChildren<ParticleEmitter>();

                    if (particle != null)
                    {
                        GoEffectSleep.transform.localPosition = new Vector3(0, -0.3f, 0);
                        particle.emitterVelocityScale = 0.1f;
                        particle.minSize = 0.1f;
                        particle.maxSize = 0.1f;
                        particle.localVelocity = new Vector3(0, 0.1f, 0.1f);
                    }
                }
            }
        }

        private void DestroyEffectSleep()
        {
            if (GoEffectSleep != null)
            {
                if (ResourceManager.instance != null)
                {
                    // Reparenting under the pool parent before despawning keeps the effect from
                    // being destroyed along with the head bone when the hero itself is destroyed.
                    GoEffectSleep.transform.parent = ResourceManager.instance.poolObjectsParent;
                }

                if (JPool.instance != null)
                {
                    JPool.instance.Despawn(GoEffectSleep);
                }

                // Clearing the field lets the next Sleep spawn a new effect.
                GoEffectSleep = null;
            }
        }

        #endregion
    }
}
