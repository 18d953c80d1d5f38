/*
 * Declares one read-only flag that types inside this assembly implement.
 */
namespace RenriVo.Base;

internal interface ISingletonMonoBehaviour
{
    bool isSingletonObject { get; }
}
