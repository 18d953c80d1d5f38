using UnityEngine;
using ArmorSdk.Unity;
using UnityEngine.SceneManagement;

namespace Examples {
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Holds the first GameManager created; later copies destroy themselves in Awake.
        /// </summary>
        public static GameManager instance = null;

        /// <summary>
        /// Every callback type is accepted and ignored, so detections have no effect on the game.
        /// </summary>
        private class AirCallbackListener : ArmorSdk.Unity.Api.IAirCallbackListener
        {
            public void OnCallback(ArmorSdk.Unity.Api.EAirCallbackType type, string info)
            {
                switch (type)
                {
                    case ArmorSdk.Unity.Api.EAirCallbackType.AIR_CALLBACK_DETECTED_ROOTING:
                        break;
                    case ArmorSdk.Unity.Api.EAirCallbackType.AIR_CALLBACK_DETECTED_SUSPICIOUS_TOOL:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Keeps one GameManager across scene loads; the first instance initializes the anti-tamper
        /// service.
        /// </summary>
        void Awake()
        {
            if (instance == null)
                instance = this;
            else if (instance != this)
                Destroy(gameObject);
            
            DontDestroyOnLoad(gameObject);
            // InitGame also runs for a duplicate that was just destroyed, but AirInitialize
            // returns early once a callback is registered.
            InitGame();
        }

		private void InitGame()
        {
            //AIR Initialize 사용시, 프로그램 시작시 가장 먼저 호출 해야 합니다.
            ArmorSdk.Unity.Api.AirInitialize(new AirCallbackListener(), 1);
            //AIR의 사용 용도를 설정 할 수 있습니다.
            //AIR_PHASE_RELEASE - 게임 릴리즈시 사용하는 용도, AIR_PHASE_DEBUG - 게임 테스트시 사용하는 용도
            //테스트 용도로 사용할 경우, 게임 배포시 반드시 AIR_PHASE_RELEASE로 설정하여 주십시오.
            ArmorSdk.Unity.Api.AirSetPhase(ArmorSdk.Unity.Api.EAirPhase.AIR_PHASE_RELEASE);
            // The user id is fixed here, so every player reports the same id.
            ArmorSdk.Unity.Api.AirSetUserId("mid_of_line");
            string version = Api.AirSdkVersion();
            // The reserved argument is passed as 0, as the proxy's own comment requires.
            ArmorSdk.Unity.Api.AirCheck(1 , 0);
        }

		private void Update()
        {
            
        }
    }
}
