/*
 * Component holding two part-ID arrays, compressPartsID and deletePartsID.
 */
using UnityEngine;

namespace Player.Hero;

public class HeroEquipResource_Compress : MonoBehaviour {
    public int[] compressPartsID;
    public int[] deletePartsID;
}
