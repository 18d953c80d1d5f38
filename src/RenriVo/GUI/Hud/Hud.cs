/*
 * Declares an abstract Unity component base that can only be constructed through its protected
 * parameterless constructor.
 */
using UnityEngine;

namespace RenriVo.GUI.Hud {
    public abstract class Hud : MonoBehaviour {
        protected Hud () {}
    }
}
