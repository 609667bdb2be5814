// Stand-in for the Unity engine's particles (UnityEngine.ParticleSystem, ParticleSystemRenderer), not the real
// engine: nothing is simulated or drawn; the modules keep their settings, and the system counts the particles
// of its bursts while they live.
using System.Collections.Generic;

namespace UnityEngine
{
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        // Module settings, with the engine's defaults.
        private float duration = 5f;
        private bool loop = true;
        private MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f;
        private MinMaxGradient startColor = Color.white;
        private ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
        private MinMaxCurve rateOverTime = 10f;
        private Burst[] bursts = new Burst[0];
        private ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        private float radius = 1f;

        // playOnAwake: a new system plays.
        private bool playing = true;
        private float time;
        private float clock;
        private readonly List<(float death, int count)> alive = new List<(float, int)>();

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public void Play(bool withChildren = true)
        {
            if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>()) if (c != this) c.Play(false);
            if (!playing) time = 0f;
            playing = true;
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>()) if (c != this) c.Stop(false, stopBehavior);
            playing = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) alive.Clear();
        }

        /// <summary>Fires the bursts whose time falls in this frame; a loop starts again after the duration.</summary>
        internal override void EngineTick(float dt)
        {
            clock += dt;
            alive.RemoveAll(p => p.death <= clock);
            if (!playing) return;
            float t0 = time;
            time += dt;
            // Only bursts add particles in this stub: rateOverTime is kept but never emits, while
            // Unity emits that many particles per second.
            Emit(t0, Mathf.Min(time, duration));
            if (time < duration) return;
            if (loop) { time -= duration; Emit(0f, time); }
            else if (alive.Count == 0) playing = false;
        }

        private void Emit(float from, float to)
        {
            foreach (var b in bursts)
                if (b.time >= from && b.time < to)
                    alive.Add((clock + startLifetime.constantMax, b.count));
        }

        public struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
            public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
            public MinMaxCurve gravityModifier { get => ps.gravityModifier; set => ps.gravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.simulationSpace; set => ps.simulationSpace = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
            public void SetBursts(Burst[] bursts) => ps.bursts = (Burst[])bursts.Clone();
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }

            public ParticleSystemShapeType shapeType { get => ps.shapeType; set => ps.shapeType = value; }
            public float radius { get => ps.radius; set => ps.radius = value; }
        }

        /// <summary>A constant or a random value between two constants.</summary>
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;

            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A colour or a random colour between two.</summary>
        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;

            public MinMaxGradient(Color color) { colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Burst
        {
            public float time;
            public short count;

            public Burst(float time, short count) { this.time = time; this.count = count; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode = ParticleSystemRenderMode.Billboard;
        public Mesh mesh;
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Cone = 4,
    }

    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Mesh = 4,
    }
}
