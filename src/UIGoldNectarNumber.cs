/*
 * Shows a floating number above a background object. Init sets the text, color and start position,
 * and each LateUpdate raises the number by up to 6 units and fades it out over 1.5 seconds before
 * destroying it. For example, at 0.75 seconds, time is 0.5, so alpha is 0.5 and the offset is 3.
 */
using UnityEngine;
using Player.Bg;

namespace RenriVo.GUI;

public class UIGoldNectarNumber : MonoBehaviour {

    private float elapsedTime;
	private float time;
	
	private const float moveY = 6f;
	private const float totalTime = 1.5f;

	public UILabel label_number;

    private BgObject _bgObject;
 
	void LateUpdate () 
	{
		elapsedTime += Time.deltaTime;
		time = elapsedTime / totalTime;

		if( time >= 1f ) 
		{
			Destroy( gameObject );
			return;
		}

        // Without a background object the number neither moves nor fades, but it is still
        // destroyed after 1.5 seconds.
        if (_bgObject != null)
        {
            label_number.alpha = 1f - time;
            NguiController.instance.TransformWorldToNGUI(transform, orgPos + new Vector3(0, time * moveY, 0));
        }
	}

    Vector3 orgPos;

	public void Init( BgObject bgObject, string text, Color32 color)
	{
        _bgObject = bgObject;
        
		label_number.color = color;
		label_number.text = text;

        orgPos = _bgObject.compBgObject.hpPos;
	}

    public void Init(BgObject bgObject, string text, Color32 color, Vector3 pos)
    {
        _bgObject = bgObject;
        
        label_number.color = color;
        label_number.text = text;

        orgPos = pos;
    }
}
