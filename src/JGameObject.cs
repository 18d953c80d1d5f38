/*
 * Four small inspector-configured helpers: delayed activation with timed self-destruction, a
 * lookup table built from a serialized name list, prefab copies that exist only while the owner is
 * enabled, and objects switched on or off once each after their own delays. They share no state;
 * each works from its own serialized fields.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class JGameObject_Destroy:MonoBehaviour {

    public float startDelay;
	public float lifeTime;
	public bool autoPlay;
	void Awake()
	{
        // Without autoPlay nothing happens until Init is called.
        if(autoPlay)
            Init( startDelay,lifeTime );
	}

    private void StartDelay() {
        gameObject.SetActive( true );
        if( 0 != lifeTime ) {
            GameObject.Destroy( gameObject,lifeTime );
        }
    }

    /// <summary>
    /// A nonzero delay hides the object and shows it later through StartDelay, which then starts
    /// the lifetime; e.g. delay 1 and lifetime 2 keep it hidden 1 s and destroy it 3 s after Init.
    /// Zero for both does nothing; a zero lifetime never destroys.
    /// </summary>
    public void Init( float p_StartDelay, float p_lifeTime ) {
        this.startDelay = p_StartDelay;
		this.lifeTime = p_lifeTime;
		
        if( 0 != startDelay ) {
            gameObject.SetActive( false );
            // Invoke finds the method by its name string, so StartDelay must keep that exact name.
            Invoke( "StartDelay", p_StartDelay );
        } else if( 0 != lifeTime ) {
		    GameObject.Destroy( gameObject, lifeTime );
		}
	}
}

public class JGameObject_GameObjectList: MonoBehaviour
{
    [Serializable]
    public class CGameObject
    {
        public string name;
        public GameObject go;
    }

    public CGameObject[] gameObjectList;

    /// <summary>
    /// Builds a new dictionary on every call; a repeated name makes Dictionary.Add throw.
    /// </summary>
    public Dictionary<string, GameObject> GetDictionary()
    {
        Dictionary<string, GameObject> result = new Dictionary<string, GameObject>();
        foreach( var item in gameObjectList )
        {
            result.Add( item.name, item.go );
        }
        return result;
    }
}

public class JGameObject_Instantiate: MonoBehaviour 
{
    [Serializable]
    public class CGameObject
    {
        public bool instantiatedAsChild;
        public GameObject go;
        [NonSerialized]
        public GameObject instantiatedGo;
    }

    public List<CGameObject> gameObjectList;

    void OnEnable()
    {
        foreach( var item in gameObjectList )
        {
            // Copies are placed at this object's position and rotation and are left unparented
            // unless instantiatedAsChild is set.
            item.instantiatedGo = ( GameObject )GameObject.Instantiate( item.go, transform.position, transform.rotation );

            if( item.instantiatedAsChild )
            {
                item.instantiatedGo.transform.parent = transform;
            }
        }
    }

    void OnDisable()
    {
        foreach( var item in gameObjectList )
        {
            // Unity's object test is false for copies already destroyed elsewhere, so those are
            // skipped.
            if( item.instantiatedGo )
            {
                GameObject.Destroy( item.instantiatedGo );
            }
        }
    }
}

public class JGameObject_SetActive: MonoBehaviour
{
    [Serializable]
    public class CGameObject
    {
        public GameObject go;
        public float delayTime;
        public bool active = true;
        [NonSerialized]
        public bool isFired = false;
    }

    public bool ignoreTimeScale = false;
    public List<CGameObject> gameObjectList;

    /// <summary>
    /// Elapsed time is measured from Start, in unscaled real time when ignoreTimeScale is set, so
    /// items still fire while time scale is 0.
    /// </summary>
    private float _startTime;
    private int _firedCount;

    // Use this for initialization
    void Start () 
    {
        if (ignoreTimeScale) {
            _startTime = Time.realtimeSinceStartup;
        } else {
            _startTime = Time.time;
        }
        _firedCount = 0;
    }
    
    // Update is called once per frame
    void Update () 
    {
        // Once every item has fired, the list is no longer scanned.
        if( _firedCount == gameObjectList.Count )
        {
            return;
        }

        float deltaTime;
        if (ignoreTimeScale) {
            deltaTime = Time.realtimeSinceStartup - _startTime;
        } else {
            deltaTime = Time.time - _startTime;
        }
        

        foreach( var item in gameObjectList )
        {
            // Each item fires once: with delays 0 and 2, the first toggles on the first frame and
            // the second on the first frame at least 2 s after Start.
            if( false == item.isFired && deltaTime >= item.delayTime )
            {
                item.isFired = true;
                _firedCount++;

                item.go.SetActive( item.active );
            }
        }
    }

    /// <summary>
    /// Both helpers ignore a null or destroyed target.
    /// </summary>
    public void SetActive_True( GameObject go )
    {
        if( go )
        {
            go.SetActive( true );
        }
    }

    public void SetActive_False( GameObject go )
    {
        if( go )
        {
            go.SetActive( false );
        }
    }
}
