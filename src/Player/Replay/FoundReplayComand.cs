using Player.Bg;
using Player.Common.Interface;
using Player.Replay;

namespace Player.Replay
{
    /// <summary>
    /// This class records the discovery of a hidden trap during the replay of a battle
    /// Eventually the result will be recorded to the server in a form of an array of this object.
    /// </summary>
    public class FoundReplayComand : ReplayCommandBase
    {
        #region Properties
        #endregion

        #region Constructors

        /// <summary>
        /// No metadata is needed; the host entity alone identifies the trap to reveal.
        /// </summary>
        public FoundReplayComand(ReplayCommandItem item)
            : base(item)
        {
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Executes this instance (does all concrete work for this object instance)
        /// </summary>
        public override void Execute()
        {
            #region 사전 검사

            // Only a BgObject whose component is a CompBgTrap is affected; the replayed discovery
            // just makes that trap visible.
            IDestructible hostEntity = GetHostEntity() as IDestructible;
            if (hostEntity == null)
                return;

            #endregion
            if (hostEntity is BgObject)
            {
                var temp = hostEntity as BgObject;

                var tempComponent = temp.compBgObject;
                if (tempComponent != null && tempComponent is CompBgTrap)
                {
                    var tempComp = (tempComponent as CompBgTrap);
                    tempComp.SetVisible(true);
                }
            }
        }

        #endregion
    }
}
