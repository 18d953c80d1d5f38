/*
 * Shakes a camera's field of view: DoShake records the current value and enables the component,
 * then Update subtracts the curve's value at the elapsed time until the last key's time passes and
 * the component turns itself off.
 */
using UnityEngine;

namespace RenriVo.AssistantSystem.J
{
public class JCamera_ShakeFOV : MonoBehaviour
{
    public	AnimationCurve ShakeCurve;
    private bool _isShaking = false;
    private float _originalFOV = 0;
    float _startTime = 0;

    public void DoShake()
    {
        // Restarting mid-shake first restores the baseline, so the new shake is not measured from
        // a shaken value.
        if (_isShaking)
            GetComponent<Camera>().fieldOfView = _originalFOV;

        _originalFOV = GetComponent<Camera>().fieldOfView;
        _isShaking = true;
        _startTime = Time.time;
        enabled = true;
    }

	// Update is called once per frame
	void Update ()
	{
	    if (!_isShaking)
	        return;

        if (Time.time - _startTime > ShakeCurve.keys[ShakeCurve.keys.Length - 1].time)
        {
            _isShaking = false;
            enabled = false;
        }
        else
        {
   		    GetComponent<Camera>().fieldOfView = _originalFOV - ShakeCurve.Evaluate(Time.time - _startTime);
        }
	}
}
} // RenriVo.AssistantSystem.J
