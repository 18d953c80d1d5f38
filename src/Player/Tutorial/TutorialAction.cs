/*
 * Tutorial steps that live on their own GameObjects, which are switched on by TutorialStart and
 * off by TutorialEnd. A step signals that it is done by calling the tutorial controller's
 * TutorialActionComplete. One step starts an attack or defense mission from a configured or
 * injected mission table. Two others wait for a number of hero or troop deployments during ATTACK
 * or ATTACK_MISSION and hook into player-data callbacks only between start and end.
 */
using UnityEngine;
using System.Collections;

namespace Player.Tutorial
{
    public class TutorialAction : MonoBehaviour
    {
        public bool stopTime;

        public virtual void TutorialStart()
        {
            gameObject.SetActive(true);
        }
        public virtual void TutorialEnd()
        {
            gameObject.SetActive(false);
        }

        void Awake()
        {
        }
        void Start()
        {
        }
        void Update()
        {
        }
    }

    public class TutorialActionActivateMission : TutorialAction
    {
        private Player.Mission.MissionInfoTable _missionTable = null;

        public string missionTableId;

        public void Init(Player.Mission.MissionInfoTable missionTable)
        {
            // Only ATTACK and DEFENSE missions are accepted; other types leave any earlier table
            // in place.
            if (missionTable.missionType != Player.Mission.MissionType.ATTACK && missionTable.missionType != Player.Mission.MissionType.DEFENSE)
            {
                return;
            }

            _missionTable = missionTable;
        }

        /// <summary>
        /// Waits one frame first. A configured missionTableId takes priority over a table given to
        /// Init; if the id is set but not found, the coroutine stops without reporting completion.
        /// With no id, it relies on Init having supplied the table.
        /// </summary>
        IEnumerator ActivateMission()
        {
            yield return null;

            if (!string.IsNullOrEmpty(missionTableId))
            {
                _missionTable = Player.Mission.MissionTable.instance.GetMissionInfoTable(missionTableId);

                if (_missionTable == null)
                {
                    yield break;
                }
            }
            else
            {
                yield return null;
            }

            RenriVo.Controller.MainController.BattleController.BattleParam battleParam = new RenriVo.Controller.MainController.BattleController.BattleParam();

            // The battle receives a serialized snapshot of the local player's data, taken at this
            // moment.
            battleParam.playerData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.Serialize();
            battleParam.missionTable = _missionTable;

            // Only ATTACK or DEFENSE types start a controller; a table of any other type set
            // through missionTableId starts nothing but still reports completion.
            if (_missionTable.missionType == Player.Mission.MissionType.ATTACK)
            {
                RenriVo.Controller.Main.instance.attackController.Activate(battleParam);
            }
            else if (_missionTable.missionType == Player.Mission.MissionType.DEFENSE)
            {
                RenriVo.Controller.Main.instance.defenseMissionController.Activate(battleParam);
            }

            // Completion is reported 0.51 seconds after the controller is activated.
            yield return new WaitForSeconds(0.51f);

            RenriVo.Controller.Main.instance.tutorialController.TutorialActionComplete();
        }

        public override void TutorialStart()
        {
            base.TutorialStart();

            StartCoroutine(ActivateMission());
        }
    }

    public class TutorialActionOnDeployHero : TutorialAction
    {
        private int _deployCount;
        private int _currentDeployCount;

        /// <summary>
        /// Resets progress and sets the number of hero deployments needed.
        /// </summary>
        public void Init(int deployCount)
        {
            if(deployCount <= 0)
            {
                _deployCount = 1;
            }

            _currentDeployCount = 0;
            _deployCount = deployCount;
        }

        public override void TutorialStart()
        {
            base.TutorialStart();

            // Subscribes with +=, so other handlers on heroDeployedHandler are kept.
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.heroDeployedHandler += OnDeployHero;
        }

        public override void TutorialEnd()
        {
            base.TutorialEnd();

            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.heroDeployedHandler -= OnDeployHero;
        }

        void OnDeployHero()
        {
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK_MISSION)
            {
                _currentDeployCount++;

                // Example: with a target of 3, the third deployment in an attack mode unsubscribes
                // and completes. TutorialEnd's later -= is then a no-op.
                if (_currentDeployCount >= _deployCount)
                {
                    RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.heroDeployedHandler -= OnDeployHero;
                    RenriVo.Controller.Main.instance.tutorialController.TutorialActionComplete();
                }
            }
        }
    }

    public class TutorialActionOnDeployTroop : TutorialAction
    {
        public int count;
        private int _deployCount;
        private int _currentDeployCount;

        public void Init(int deployCount)
        {
            if (deployCount <= 0)
            {
                _deployCount = 1;
            }

            _currentDeployCount = 0;
            _deployCount = deployCount;
        }

        public override void TutorialStart()
        {
            base.TutorialStart();

            // The target comes from the serialized count field each time the step starts, so
            // progress restarts at zero.
            Init(count);
            // Plain assignment replaces any handler already on troopDeployedDelegate, and
            // TutorialEnd clears it to null.
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.troopDeployedDelegate = OnDeployTroop;
        }

        public override void TutorialEnd()
        {
            base.TutorialEnd();

            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.troopDeployedDelegate = null;
        }

        void OnDeployTroop()
        {
            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK || RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.ATTACK_MISSION)
            {
                _currentDeployCount++;

                // The delegate stays set after the target is reached, so each further deployment
                // in an attack mode calls TutorialActionComplete again until TutorialEnd runs.
                if (_currentDeployCount >= _deployCount)
                {
                    RenriVo.Controller.Main.instance.tutorialController.TutorialActionComplete();
                }
            }
        }
    }

}
