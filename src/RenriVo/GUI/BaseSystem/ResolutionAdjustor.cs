/*
 * Fixes the UIRoot on the same object to one height at start, chosen so the virtual UI width is at
 * least 1080 units, and then removes this component; UpdateResize copies the screen size into two
 * properties.
 */
using UnityEngine;

namespace RenriVo.GUI.BaseSystem
{
    public class ResolutionAdjustor : MonoBehaviour
    {
        private UIRoot _uiRoot;

        private void Awake()
        {
        }

        private void Start()
        {
            int standardHeight = 720;
            // The screen width scaled to a 720-unit height: 1280x720 gives 1280, while 1024x768
            // gives 960.
            float currentWidth = Screen.width * ((float)standardHeight / Screen.height);
            
            if(currentWidth < 1080)
            {
	            // Raises the height so the width reaches 1080: for 960, 1080/960*720 = 810.
	            standardHeight = (int)((1080 / currentWidth) * standardHeight);	
            }
            _uiRoot = GetComponent<UIRoot>();
            _uiRoot.manualHeight = standardHeight;
            // Setting manual, minimum and maximum to one value pins the root to that height.
            _uiRoot.minimumHeight = standardHeight;
            _uiRoot.maximumHeight = standardHeight;
            Destroy(this);
        }
        public int CurrentScreenWidth{get; set;}
		public int CurrentScreenHeight{get; set;}
		
		/// <summary>
		/// Copies the screen size into the properties each frame it changes, looping until the
		/// coroutine is stopped.
		/// </summary>
		System.Collections.IEnumerator UpdateResize()
		{
			CurrentScreenWidth = Screen.width;
			CurrentScreenHeight = Screen.height;
			while (true)
			{
				
				if(Screen.width != CurrentScreenWidth || Screen.height != CurrentScreenHeight)
				{
					CurrentScreenWidth = Screen.width;
					CurrentScreenHeight = Screen.height;
				}
				
				yield return null;
			}
		}
    }
}
