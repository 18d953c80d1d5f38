using UnityEngine;

using Player.Common;
using Player.Common.Interface;

using Player.Replay;

namespace RenriVo.Manager;

/// <summary>
/// 전투 매니저에서 애니메이션 145b 프레임 으로 진행하는 시간 값.
/// 주의 전투 매니저 로직이 실제 프레임 타임으로 진행하지 않음.
/// </summary>
public struct ReplayRecordItem
{
    /// <summary>
    /// Counts battle manager frame time, not real time, so replays must step by the same frame
    /// rate.
    /// </summary>
    public float timeStamp;
    public ReplayCommand logType;

    public string entityId;
    public string entityType;
    public string targetId;
    /// <summary>
    /// Typed as object, so readers must cast it according to logType.
    /// </summary>
    public object metadata;
}
