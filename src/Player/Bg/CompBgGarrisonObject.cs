/*
 * Shows and removes a garrison marker over a building. Arrange creates the marker only when the
 * owner's IGarrison view reports isGarrison. ShowGarrisonMark creates at most one marker through
 * NguiController.
 */
using UnityEngine;

namespace Player.Bg
{
    public class CompBgGarrisonObject : Bg.Interface.ICompBgGarrison
	{
        BgObject _bgObject;
        Common.Interface.IGarrison _bgGarrisonObject;
        CompBgObject _compBgObject;

        /// <summary>
        /// Null means no marker exists. RemoveGarrisonMark resets it to null so that a later
        /// ShowGarrisonMark can create a new one.
        /// </summary>
        GameObject _garrisonMarkGo = null;

        public CompBgGarrisonObject(BgObject bgObject)
		{
            _bgObject = bgObject;
            _bgGarrisonObject = bgObject as Common.Interface.IGarrison;
            _compBgObject = bgObject.compBgObject;
        }

        public void Arrange()
        {
            if (_bgGarrisonObject.isGarrison == true)
            {
                ShowGarrisonMark();
            }
        }

        public void ShowGarrisonMark()
        {
            if (_garrisonMarkGo == null)
            {
                _garrisonMarkGo = RenriVo.GUI.NguiController.instance.CreateGarrisonEffect(_bgObject);
            }
        }

        public void RemoveGarrisonMark()
        {
            if (_garrisonMarkGo != null)
            {
                Object.Destroy(_garrisonMarkGo);
                _garrisonMarkGo = null;
            }
        }
    }
}
