using UnityEngine;

/// <summary>
/// Marks a string field that holds the resource path of a prefab, loaded when needed instead of
/// being referenced directly. Marker attribute with no members, like MaterialWeakRefAttribute.
/// </summary>
public class GameObjectWeakRefAttribute : PropertyAttribute
{
}
