// Stand-in for the Unity engine (a host program, not rebuilt): cameras as plain holders of their settings, with the
// projection between world, viewport and screen points worked out from them. Nothing is drawn; Camera.main is the
// live camera tagged MainCamera.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only Skybox and SolidColor are declared here; Unity's CameraClearFlags also has Depth and
    /// Nothing, and Color as another name for SolidColor.
    /// </summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
    }

    /// <summary>
    /// Unity's TransparencySortMode also has Perspective (1) and CustomAxis (3); this stub has
    /// neither.
    /// </summary>
    public enum TransparencySortMode
    {
        Default,
        Orthographic = 2,
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The near plane distance is fixed at 0.3, which is Unity's default, and in this file only
        /// ScreenPointToRay uses it; Unity exposes nearClipPlane as a settable property of each
        /// camera.
        /// </summary>
        const float NearClipPlane = 0.3f;

        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras) if (c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Object o in EngineLoop.LiveObjects(typeof(Camera))) if (((Camera)o).enabled) list.Add((Camera)o);
                return list.ToArray();
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float depth;
        public Color backgroundColor;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public TransparencySortMode transparencySortMode;

        public int pixelWidth { get { return (int)(Screen.width * rect.width); } }

        public int pixelHeight { get { return (int)(Screen.height * rect.height); } }

        /// <summary>
        /// Here the aspect ratio is private and always derived from the pixel size, giving 1 when
        /// the height is 0; in Unity, scripts can read and set a camera's aspect.
        /// </summary>
        float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

        // Half the view's height at distance 1 (perspective) or in world units (orthographic).
        float HalfHeight(float distance) { return orthographic ? orthographicSize : distance * (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float x = Vector3.Dot(d, t.right), y = Vector3.Dot(d, t.up), z = Vector3.Dot(d, t.forward);
            float h = HalfHeight(z);
            return new Vector3(x / (2f * h * aspect) + 0.5f, y / (2f * h) + 0.5f, z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            float h = HalfHeight(position.z);
            return t.position + t.right * ((position.x - 0.5f) * 2f * h * aspect) + t.up * ((position.y - 0.5f) * 2f * h) + t.forward * position.z;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(Screen.width * rect.x + v.x * pixelWidth, Screen.height * rect.y + v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3((position.x - Screen.width * rect.x) / pixelWidth, (position.y - Screen.height * rect.y) / pixelHeight, position.z));
        }

        // A ray from the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, NearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
    }
}
