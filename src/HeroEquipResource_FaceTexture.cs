/*
 * Component holding the main face texture, a blink texture and an array of pain textures.
 */
using UnityEngine;

namespace Player.Hero;

public class HeroEquipResource_FaceTexture : MonoBehaviour {
    public Texture texFaceMain;
    public Texture texFaceBlink;
    public Texture[] texFacePain;
}
