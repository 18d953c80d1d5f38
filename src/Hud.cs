/*
 * Empty abstract MonoBehaviour base from which the replay HUDs derive.
 */
using UnityEngine;

public abstract class Hud : MonoBehaviour
{
}
