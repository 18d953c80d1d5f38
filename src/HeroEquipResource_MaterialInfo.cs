/*
 * Component holding material IDs; each single-ID field starts at -1 unless it is assigned.
 */
using UnityEngine;

namespace Player.Hero;

public class HeroEquipResource_MaterialInfo : MonoBehaviour {
    public int[] unchangeMatID;

    public int facecolorMatID = -1;
    public int haircolorMatID = -1;
    public int upunMatID = -1;

    public int lounMatID = -1;
}
