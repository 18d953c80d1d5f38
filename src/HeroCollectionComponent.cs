/*
 * Exposes an inspector-assigned array of hero grade objects and holds no logic.
 */
using UnityEngine;

public class HeroCollectionComponent : MonoBehaviour {
    public GameObject[] heroGrades;
}
