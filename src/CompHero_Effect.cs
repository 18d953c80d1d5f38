/*
 * Empty component class with no fields or behaviour.
 */
using UnityEngine;

namespace Player.Component;

public class CompHero_Effect : MonoBehaviour
{
}
