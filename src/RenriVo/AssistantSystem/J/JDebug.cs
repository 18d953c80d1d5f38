/*
 * Keeps an on-screen text log in a static string and shows it through a persistent GameObject that
 * Init instantiates once from the "JDebug" Resources prefab. Log, LogWarning and LogError append
 * lines with four, two or no leading spaces. Only Log and LogWarning call Init, and only Log trims
 * the buffer. OnGUI paints the whole buffer in a box on every GUI pass, while Update averages FPS
 * only when display and FPS are both switched on.
 */
using UnityEngine;
using System.Diagnostics;


namespace RenriVo.AssistantSystem.J
{
	using GUI = UnityEngine.GUI;

	public class JDebug : MonoBehaviour
	{
		const float CLEAR_TIME = 5f;
		const int   LOG_STRING_LENGTH = 5000;

		static bool _isInit=false;
		static bool _isShow=false;
		static bool _isShowInConsole=false;

		static bool _bShowFPS=true;
		
		
		static string _strLog=string.Empty;
		int		_FPS;
		float	_FPS_Accum=0;
		float	_FPS_Frames=0;
		float	_FPS_Timeleft=0;
		float	_FPS_UpdateInterval=0.5f;
		
		public static bool ShowFPS
		{ 
			get
			{
				return _bShowFPS;
			}
			set
			{
				// Setting the flag also makes sure the debug object exists.
				Init();
				_bShowFPS=value;
			}
		}

		public static void AddLog(string str)
		{
			_strLog+=str+"\n";
		}

		public static void clearLog()
		{
			_strLog=string.Empty;
		}


		static void Init()
		{
			if(_isInit==false)
			{
				_isInit=true;
				
				GameObject	tObject = Object.Instantiate(Resources.Load("JDebug", typeof(GameObject)) as GameObject,new Vector3(0,-100,0), Quaternion.Euler(0, 0, 0)) as GameObject;
				if(tObject)
				{
					tObject.name="JDebug";
				}

				// The console flag is set only in the Windows or macOS editor.
				if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform==RuntimePlatform.OSXEditor)
				{
					_isShowInConsole = true;
				}
			}
		}
		
		// Use this for initialization
		void Awake ()
		{
			// Keeps the log display alive across scene loads.
			DontDestroyOnLoad(transform.gameObject);
		}
		
		
		
		//---------------------------------------------------------------
		// Update is called once per frame
		void Update ()
		{
            if (!_isShow) return;
            
            if(_bShowFPS)
			{
				_FPS_Timeleft -= Time.deltaTime;
				// Each frame adds the time-scaled instant rate. Since _FPS_Timeleft starts at 0,
				// the first frame publishes at once. Example: 30 frames of 1/60 s add 1800 over 30
				// frames, giving 60 FPS.
				_FPS_Accum += Time.timeScale/Time.deltaTime;
				++_FPS_Frames;

				if( _FPS_Timeleft <= 0.0 )
				{
					_FPS = (int)(_FPS_Accum/_FPS_Frames);
					_FPS_Timeleft = _FPS_UpdateInterval;
					_FPS_Accum = 0.0f;
					_FPS_Frames = 0;
				}
				
			}
		}

		void OnGUI2()
		{
            GUI.depth = -100;
            if (GUI.Button(new Rect(0, 0, 100, 40), "Log"))
            {
                _isShow = !_isShow;
            }

            if(_isShow == false) return;
		

		
		if(GUI.Button(new Rect(100,0,100,40), "Clear"))
		{
		    _strLog = "1111111111111";
		}
        
		if(_bShowFPS)
		{
			GUI.Box(new Rect(200,0,1000,20),string.Empty);
			// Sizes are divided by 1024 twice with integer division, so values show as whole
			// megabytes.
			GUI.Label(new Rect(200,0,1000,20), " usedHeapSize : " + (Profiler.usedHeapSize/1024/1024).ToString() + "MB"
			          + " GetMonoHeapSize : " + (Profiler.GetMonoHeapSize()/1024/1024).ToString() + "MB"
			          + " GetMonoUsedSize : " + (Profiler.GetMonoUsedSize()/1024/1024).ToString() + "MB"
			          + " "+_FPS.ToString()+" FPS");

			GUI.Box(new Rect(200,20,1000,20),string.Empty);
            GUI.Label(new Rect(200, 20, 1000, 20), " GetTotalAllocatedMemory : " + (Profiler.GetTotalAllocatedMemory() / 1024 / 1024).ToString() + "MB"
			          + " GetTotalUnusedReservedMemory : " + (Profiler.GetTotalUnusedReservedMemory()/1024/1024 )+ "MB"
			          + " GetTotalReservedMemory : " + (Profiler.GetTotalReservedMemory()/1024/1024)+"MB");
		}
		GUI.Label(new Rect(0,40,Screen.width,Screen.height-30),_strLog);
		}
		
		void OnGUI()
		{
		    GUI.Box(new Rect(0, 0, 1000, 1000), string.Empty);
		    GUI.Label(new Rect(0, 0, 1000, 1000), _strLog);
		}

        /// <summary>
        /// Calls are compiled out wherever UNITY_EDITOR is not defined at the call site.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public static void Log(object p_Log)
        {
            Init();
            
			_strLog += "    "+p_Log + "\n";
			
			if(_strLog.Length > LOG_STRING_LENGTH)
			{
				// Keeps only the newest characters: at length 5030 this takes Substring(30, 5000).
				_strLog = _strLog.Substring(_strLog.Length-LOG_STRING_LENGTH,LOG_STRING_LENGTH);
			}
        }
		
		[Conditional("UNITY_EDITOR")]
        public static void LogWarning(object p_Log)
        {
            Init();
			
			_strLog += "  "+p_Log + "\n";
        }

		[Conditional("UNITY_EDITOR")]
        public static void LogError(object p_Log)
        {
			_strLog += p_Log + "\n";
        }
	}
} // RenriVo.AssistantSystem.J
