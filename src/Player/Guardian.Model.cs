/*
 * Declares the phases a skill executor can be in and the contract for a skill condition: it is set
 * up with its hero, a string value and the owning SkillChecker, then updated and queried through a
 * bool.
 */
#region USING

using Beebyte.Obfuscator;
using Player.Common.Interface;
using Player.Component.Utilities;
using Player.Hero;
using RenriVo.AssistantSystem.FSM;
using RenriVo.AssistantSystem.J;

#endregion

namespace Player
{
    namespace Guardian
    {
        [Skip]
        public enum SkillExecutorState
        {
            None,
            Waiting,
            Executing,
            Terminate,
        }

        public interface ISkillCondition
        {
            void Init(Hero.BaseHeroObject baseHeroObject, string value, SkillChecker parent);
            void UpdateCondition();
            bool CheckCondition();
        }
    }
}
