/// <summary>
/// Names eight sub-item pick modes, numbered zero to seven, with Disabled as zero.
/// </summary>
public enum AudioPickSubItemMode
{
    Disabled = 0,
    Random = 1,
    RandomNotSameTwice = 2,
    Sequence = 3,
    SequenceWithRandomStart = 4,
    AllSimultaneously = 5,
    TwoSimultaneously = 6,
    StartLoopSequenceWithFirst = 7,
}
