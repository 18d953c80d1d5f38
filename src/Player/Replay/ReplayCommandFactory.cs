/*
 * Picks the replay command class for an item's log type and constructs it, so the item's metadata
 * is parsed as soon as the command is created. Each listed ReplayCommand value maps to one class.
 * Any other value throws instead of returning null.
 */
namespace Player.Replay
{
    using System;

    public static class ReplayCommandFactory
    {
        public static ReplayCommandBase CreateCommand(ReplayCommandItem item)
        {
            ReplayCommandBase result = null;

            switch (item.logType)  
            {
                case ReplayCommand.DEPLOY:
                    result = new DeployReplayComand(item);
                    break;
                case ReplayCommand.MOVE:
                    result = new MoveReplayComand(item);
                    break;
                case ReplayCommand.ATTACK:
                    result = new AttackReplayComand(item);
                    break;
                case ReplayCommand.DAMAGE:
                    result = new DamageReplayComand(item);
                    break;
                case ReplayCommand.HEROSKILL:
                    result = new HeroSkillReplayComand(item);
                    break;
                case ReplayCommand.DESTRUCT:
                    result = new DestroyReplayComand(item);
                    break;
                case ReplayCommand.DONATION:
                    result = new DonationCommand(item);
                    break;
                case ReplayCommand.LOG:
                    result = new LogReplayCommand(item);
                    break;
                case ReplayCommand.SUMMON:
                    result = new SummonReplayCommand(item);
                    break;
                case ReplayCommand.FOUND:
                    result = new FoundReplayComand(item);
                    break;
                // A log type that no case covers ends here, such as an out-of-range integer cast
                // by ReplayCommandItem.Deserialize.
                default:
                    throw new Exception("Not defined replay command requested.");
            }

            return result;
        }
    }
}
