using UnityEngine;

/// <summary>
/// Marks a string field that holds the path of a game object in the scene hierarchy, found by
/// that path when needed. Marker attribute with no members, like MaterialWeakRefAttribute.
/// </summary>
public class HierarchyWeakRefAttribute : PropertyAttribute
{
}
