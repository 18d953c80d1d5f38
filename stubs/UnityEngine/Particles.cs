// Stand-in for the Unity engine (a host program, not rebuilt): particle systems as plain holders of their settings;
// nothing is emitted.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public int maxParticles = 1000;
        public bool enableEmission = true;
        public float startSize = 1f;

        // Nothing is emitted here, so there are no particles to start or clear.
        public void Play(bool withChildren) { }

        public void Clear() { }
    }

    public class ParticleEmitter : Component
    {
        public float emitterVelocityScale;
        public float minSize;
        public float maxSize;
        public Vector3 localVelocity;
    }
}
