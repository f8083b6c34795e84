// Stand-in for the Unity engine (UnityEngine): particle systems as play/pause state and module settings; no particle is emitted.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private bool playOnAwake = true;
        private bool emissionEnabled = true;

        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        // The modules are views on their system: a copy still changes the system.
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public bool playOnAwake { get => system.playOnAwake; set => system.playOnAwake = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }

        private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren)) { s.isPlaying = true; s.isPaused = false; }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren)) { s.isPlaying = false; s.isPaused = false; }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren))
                if (s.isPlaying) { s.isPlaying = false; s.isPaused = true; }
        }

        // No particle is ever emitted, so there is none to clear.
        public void Clear(bool withChildren = true)
        {
        }
    }
}
