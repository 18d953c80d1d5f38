/*
 * Defines combat contracts: IDestructible for anything that can be damaged and destroyed,
 * ITargetable and IGarrison, and component interfaces for finding targets, moving, attacking and
 * troop animation. IDestructible extends IRecordable, so every damageable object also exposes an
 * id and a type name. Damage notifications go through the OnTargetDamaged delegate, whose ref int
 * damage lets a handler change the amount it was given. Destruction and reflect-skill notices use
 * plain Action callbacks.
 */
#region USING

using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;
using Beebyte.Obfuscator;
using Player.Component.Utilities;
using Player.Hero;
using UnityEngine;
using RenriVo.AssistantSystem.FSM;
using Player.Bg;
using Player.Common.Interface;

#endregion

namespace Player
{
    namespace Common
    {
        namespace Interface
        {
            /// <summary>
            /// hp is settable alongside a read-only maxHp and an hpBuffRate. Damage returns a bool
            /// and takes the attacker as object, so any kind of attacker can be passed.
            /// </summary>
            public interface IDestructible : IRecordable
            {
                int hp { get; set; }
                float hpBuffRate { get; set; }
                int maxHp { get; }
                bool isAlive { get; set; }
                bool isTargetable { get; set; }
                float progressHP { get; }
                Vector3 attackablePosition { get; }
                bool isGroundType { get; }
                /// <summary>
                /// When several handlers are attached, each receives the same ref variable, so each
                /// one sees the damage as the previous handler left it.
                /// </summary>
                OnTargetDamaged onTargetDamaged { get; set; }
                Action onTargetDestructed { get; set; }
                /// <summary>
                /// Unlike onTargetDamaged, the int here is passed by value, so handlers cannot
                /// change it.
                /// </summary>
                Action<int, object> onTargetDamagedReflectSkill { get; set; }
                bool Damage(int damage, Vector3 attackDirection, object attacker);
                void Destruct();
                void OnTargeted();
            }

            public interface IGarrison
            {
                bool isGarrison { get; set; }
                /// <summary>
                /// The map is keyed first by TroopType, then by an int key with an int value, so
                /// one call describes several troop types at once.
                /// </summary>
                void SetGarrison(Dictionary<Player.Troop.TroopType, Dictionary<int, int>> troopInfo);
                void DeployGarrison();
            }

            public interface IRecordable
            {
                string id { get; }
                string typeName { get; }
            }

            public interface ITargetable
            {
                void InitTarget();
                void AddTarget(IDestructible target);
                void RemoveTarget(IDestructible target);
            }

            // 파괴와 관련된 모든 오브젝트는 IDestructible을 inheritance한다.
            public delegate void OnTargetDamaged(ref int damage, System.Object attacker, System.Object target);
        }
    }
}

namespace Player
{
    namespace Component
    {
        namespace Interface
        {
            /// <summary>
            /// Callback shape for ICompFindTarget.SearchTarget; its bool carries whether a target
            /// was found.
            /// </summary>
            public delegate void FindTargetCompleteEvent(bool isFound);

            /// <summary>
            /// NONE is last rather than first, so default(FindTargetHandlerType) is SLIME, not
            /// NONE.
            /// </summary>
            [Skip]
            public enum FindTargetHandlerType
            {
                SLIME,
                WALLBREAKER,
                GROUND,
                AIR,
                NONE,
            } ;

            public interface ICompAttackable
            {
                bool isAttacker { get; }
                void Attack();
                void CancelAttack();
            }

            /// <summary>
            /// Unlike IDestructible, hp here is a read-only float, and Damage takes only an amount,
            /// with no direction or attacker.
            /// </summary>
            public interface ICompDestructible
            {
                float hp { get; }
                float progressHP { get; }
                Vector3 position { get; }
                bool isGroundTroop { get; }
                bool Damage(int damage);
                void Destruct();
            }

            public interface ICompFindTarget
            {
                void SearchTarget(Vector3 position, float searchRange, FindTargetCompleteEvent findTargetCompleteEvent);
                void SetTarget(IDestructible target);
                void SetTargetAndFindPath(IDestructible target);
                void SetTargetByPosition(Vector3 targetPosition);
                Vector3 GetTargetPosition();
                /// <summary>
                /// A caller that omits DestinationRadius passes -1. The method returns an int, and
                /// completion goes to the PathFinder callback.
                /// </summary>
                int FindPath(RenriVo.AssistantSystem.PathFinder.PathFinder.FindPathFinished findPathCompleteEvent, bool ignoreWall, int DestinationRadius = -1);
            }

            /// <summary>
            /// InitMove takes a tile coordinate, while paths are handed over as Vector3 lists
            /// through SetPath or ForcePath.
            /// </summary>
            public interface ICompMovable
            {
                Vector3 targetDirection { get; set; }
                void InitMove(IntVector2 tilePos);
                void Move();
                void Stop();
                bool IsReachedDestination();
                bool IsMoving();
                void SetSpeed(float speed);
                float GetSpeed();
                void ForcePath(List<Vector3> path);
                Vector3 GetDestinationNode();
                void SetPath(List<Vector3> path);
                void CleanUp();
            }
        }

        /// <summary>
        /// Init receives the owning CompTroopObject. PlayAttack's callback defaults to null, so
        /// callers that need no notice at the end can omit it.
        /// </summary>
        public interface ICompTroopAnimator
        {
            void Init(CompTroopObject compTroopObject);
            void PlayIdle();
            void PlayAttack(NotifyAnimationFinishedDelegate animFinishedCallback = null);
            void CheerUp();

            void SetAnimationSpeed(float speed);
        }

        namespace Utilities
        {
            /// <summary>
            /// Keeps attacker and defender lists side by side, split into destructible objects and
            /// tile objects. As a struct it is copied on assignment, but the copies share the same
            /// list instances.
            /// </summary>
            public struct TrackingData
            {
                public List<IDestructible> compAttackerObjectList;
                public List<IDestructible> compDefenderObjectList;
                public List<CompBgTileObject> compDefenderBgTileObjectList;
                public List<CompBgTileObject> compAttackerBgTileObjectList;
            }
        }
    }
}
