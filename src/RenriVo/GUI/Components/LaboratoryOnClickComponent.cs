/*
 * Forwards a click on this object to the assigned TroopResearchInfo, passing the troop type set on
 * this component.
 */
using UnityEngine;
using Beebyte.Obfuscator;
using Player.Troop;

namespace RenriVo.GUI.Components
{
    public class LaboratoryOnClickComponent : MonoBehaviour
    {
        public TroopType troopType;
        public TroopResearchInfo target;

        [SkipRename]
        private void OnClick()
        {
            target.OnClickTroopButton(troopType);
        }
    }
}
