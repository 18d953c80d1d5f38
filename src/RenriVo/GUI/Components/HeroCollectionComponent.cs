/*
 * Holds only a public HeroGradeComponent reference for a collection entry.
 */
using UnityEngine;
using Player.Hero;

namespace RenriVo.GUI.Components
{
    public class HeroCollectionComponent : MonoBehaviour
    {
        public HeroGradeComponent heroGradeComponent;
    }
}
