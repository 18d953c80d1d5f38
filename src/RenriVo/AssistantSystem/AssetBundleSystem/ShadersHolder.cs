/*
 * Unity asset that keeps a serialized array of Shader references.
 */
using UnityEngine;
using Beebyte.Obfuscator;

namespace RenriVo.AssistantSystem.AssetBundleSystem
{
    [Skip]
    public class ShadersHolder : ScriptableObject{
        public Shader[] Shaders;
    }
}
