/*
 * Declares an empty PropertyAttribute subclass that carries no data of its own.
 */
using UnityEngine;

namespace RenriVo.AssistantSystem.J;

public class TextureWeakRefAttribute : PropertyAttribute
{
}
