/*
 * Drives a reusable text popup. Init activates the object, sets its text, duration and color,
 * resets its position and starts a coroutine. The coroutine sets the label's alpha and the
 * object's scale from two curves, keyed on seconds since start. Once that time reaches the
 * duration, it asks NguiController to deactivate this message. GetPopup returns this instance only
 * while it is inactive, so callers can pick idle ones, and Arrange places a message by its slot
 * index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LocalizationSystem;

namespace RenriVo.GUI;

public class SystemMessage : MonoBehaviour
{
    public AnimationCurve alphaCurve;

    public AnimationCurve scaleCurve;

    public UILabel label;

    private float _duration = 0;

    private float duration
    {
        get { return _duration; }

        set
        {
            // Durations below 0.1 seconds are raised to 0.1, so 0 or -5 both give a 0.1-second
            // popup.
            if( value < 0.1f )
            {
                _duration = 0.1f;
            }
            else
            {
                _duration = value;
            }
        }
    }

    private float _alpha = 0;

    private GameObject _go;
    public GameObject go
    {
        get
        {
            if( _go == null )
            {
                _go = gameObject;
            }

            return _go;
        }
    }

    private Transform _cachedTransform;

    private void Awake()
    {
        _cachedTransform = transform;
    }

    private IEnumerator UpdatePopup( Color color )
    {
        float startTime = Time.time;

        while( true )
        {
            float currentTime = ( Time.time - startTime );

            // Both curves are read in seconds since the coroutine started, so their time axes
            // should cover the duration.
            color.a = alphaCurve.Evaluate( currentTime );
            label.color = color;

            float scale = scaleCurve.Evaluate( currentTime );
            _cachedTransform.localScale = new Vector3( scale, scale, scale );

            if( currentTime >= duration )
            {
                NguiController.instance.DeactiveSystemMessage( this );
            }
            
            yield return null;
        }
    }

    public SystemMessage Init( string text, float duration, Color color = new Color() )
    {
        if( !go.activeSelf )
        {
            go.SetActive( true );
        }

        // A default Color is all four components zero, so omitting the color argument shows white
        // text.
        if( color == new Color() )
        {
            color = Color.white;
        }

        this.duration = duration;
        label.text = text;

        _cachedTransform.localPosition = Vector3.zero;

        StartCoroutine( UpdatePopup( color ) );

        return this;
    }

    public int Arrange( int count = 0 )
    {
        Vector3 pos = _cachedTransform.localPosition;
        // Slots are 50 units apart: count 2 puts the message at y = 100, keeping its current x and
        // z.
        pos.y = ( count * 50 );

        transform.localPosition = pos;

        return ( 1 );
    }

    public SystemMessage GetPopup()
    {
        if( !go.activeSelf )
        {
            return this;
        }

        return ( null );
    }
}
