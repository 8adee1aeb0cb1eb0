// Stand-in for Unity's ParticleSystem and the legacy ParticleEmitter: play state and emission settings only, no particles.
namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        bool playing;
        public bool isPlaying { get { return playing; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (var ps in Targets(withChildren)) ps.playing = true; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (var ps in Targets(withChildren)) ps.playing = false; }

        ParticleSystem[] Targets(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }

    public partial class ParticleEmitter : Component
    {
        public bool emit { get; set; } = true;
        public float minEmission { get; set; }
        public float maxEmission { get; set; }
    }
}
