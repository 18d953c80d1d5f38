#region NAMESPACES
#if UNITY_EDITOR
using UnityEditor;
#endif
using System.Collections.Generic;
using UnityEngine;
#endregion

namespace RenriVo.AssistantSystem.J {
    /// <summary>
    /// The converted Texturepacker Xml to a Scriptableobject file,
    /// which is used in the game.
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    public class

    JSpriteDataScriptableObject : ScriptableObject {
	    public string tpXmlAssetPath;
	    public string goDeepName;

	    public int width;
	    public int height;
	    public List<JSprite.JSpriteInfo> listSpriteInfo;
	    public List<JSprite.JSpriteAnimationInfo> listAnimationInfo;
    }
}
