using UnityEngine;

/// <summary>
/// Has no fields or callbacks, so attaching it adds no behaviour.
/// </summary>
public class CompHero_Effect : MonoBehaviour
{
}
