/*
 * Scene singleton that applies the target frame rate and flags low-memory devices in Awake. Start
 * then launches coroutines that run forever: a periodic garbage collection with an asset unload
 * and, when the shared ini enables logs, a counter that updates fps about once a second. The
 * static UpdateCameraViewport reshapes every camera except the one named "Background" to a 16:10
 * viewport. UpdateResize polls the screen size so that change can be reapplied.
 */
using UnityEngine;
using System.Collections;
using RenriVo.AssistantSystem.J;
using RenriVo.Manager;

namespace RenriVo.Base;

public class Kernel : MonoBehaviour {
	#region Member Variables
	/// <summary>
	/// Both constants describe the same 16:10 shape, one as width over height and one as height
	/// over width.
	/// </summary>
	private const float LIMIT_WH_RATIO = 16 / 10.0f;
	private const float LIMIT_HW_RATIO = 10 / 16.0f;
	
	public static Kernel instance;
	
	public int targetFrameRate = 60;
	
	public bool garbageCollect = true;
	public float garbageCollectCycle = 1.0f;
	public bool lowMemory = false;
	
	//FPS Value
	private float _lastTime;
	private int _frameCount;
	
	//Screen Size
	private int _screenWidth;
	private int _screenHeight;
	#endregion
	
	#region MonoBehaviour Functions
	void Awake () {
		instance = this;
		
	    Application.targetFrameRate = instance.targetFrameRate;

        // systemMemorySize is reported in megabytes. 1024 or less marks the device low spec in the
        // shared ini, and 512 or less also sets lowMemory.
        if(SystemInfo.systemMemorySize <= 1024) {
            JWWW.instance.myIni.lowSpec = true;

            if(SystemInfo.systemMemorySize <= 512) {
                lowMemory = true;
            }
        }
	}
	
	void Start () {
	    if(garbageCollect) {
	        StartCoroutine(UpdateGC());
	    }
	    
	    if(JWWW.instance.myIni.displayLogs) {
	        StartCoroutine(UpdateFPS());
	    }
	}
	
	void OnDestroy() {
		instance = null;
	}
	#endregion

	#region Private Functions
	/// <summary>
	/// Each pass forces a full collection, waits for the unused-asset unload to finish, then
	/// sleeps. garbageCollectCycle is read every pass, so a change takes effect on the next wait.
	/// </summary>
	private IEnumerator UpdateGC() {
        while(true) {
            System.GC.Collect();
            yield return ResourceManager.instance.UnloadUnusedAssets();
            yield return new WaitForSeconds(garbageCollectCycle);
        }
	}
	#endregion
	#region FPS Functions
	public int fps { get; private set; }
	
    private IEnumerator UpdateFPS() {
        _lastTime = Time.time;
        _frameCount = 0;
        
        while(true) {
            _frameCount++;
            // Frames are counted until more than a second has passed. _lastTime then advances by
            // exactly 1 rather than jumping to Time.time, so windows stay aligned. At 60 fps fps
            // becomes about 60.
            if(Time.time - _lastTime > 1) {
                _lastTime += 1;
                fps = _frameCount;
                _frameCount = 0;
            }
            
            yield return null;
        }
    }
    #endregion
    
    #region Screen Resize
    /// <summary>
    /// Polls once per frame and recomputes the viewports only when the width or height differs from
    /// the stored values.
    /// </summary>
    private IEnumerator UpdateResize() {
	    _screenWidth = Screen.width;
	    _screenHeight = Screen.height;
	    
	    while(true) {
	        if(Screen.width != _screenWidth || Screen.height != _screenHeight) {
	            _screenWidth = Screen.width;
	            _screenHeight = Screen.height;
	            
	            UpdateCameraViewport();
	        }
	        
	        yield return null;
	    }
    }
    
    public static void UpdateCameraViewport() {
        float whRatio = (float)Screen.width / (float)Screen.height;
        float hwRatio = 1.0f / whRatio;
        float w = 1;
        float h = 1;
        
        // A 1920x1080 screen gives whRatio 1.778, so w = 1.6 / 1.778 = 0.9. That leaves a
        // 1728-pixel-wide rect starting at x 0.05, and 1728/1080 = 1.6.
        if(whRatio > LIMIT_WH_RATIO) {
            w = LIMIT_WH_RATIO / whRatio;
        }
        
        // A 1024x768 screen gives hwRatio 0.75, so h = 0.625 / 0.75 = 0.833. The rect keeps its
        // full width with y = 0.167, which pins it to the top, and 1024/640 = 1.6.
        if(hwRatio > LIMIT_HW_RATIO) {
            h = LIMIT_HW_RATIO / hwRatio;
        }
        
        foreach(Camera eachCamera in Camera.allCameras) {
            if(eachCamera.name == "Background") {
                continue;
            }
            
            // x centres the rect horizontally, and y = 1 - h anchors it to the top edge.
            eachCamera.rect = new Rect((1.0f - w) * 0.5f, 1.0f - h, w, h);
        }
    }
	#endregion
}
