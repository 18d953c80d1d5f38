/*
 * One mission reward: its kind, the amount, and an id for kinds that need one.
 */
namespace Player
{
    public class MissionReward
    {
        #region member variables (public)

        public MissionRewardType    type;
        public int                  count;
        public string               id;

        #endregion member variables (public)
    }
}
