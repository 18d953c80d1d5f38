/*
 * An empty property attribute that marks the window prefab path field.
 */
using UnityEngine;

namespace RenriVo.GUI.BaseSystem;

public class GUIWindowPrefabPathAttribute : PropertyAttribute {
}
