// Stand-in for UnityEngine.ParticleSystem (the engine is not rebuilt): it keeps its settings, its
// modules read and write them, and it plays without making any particle.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps its settings in fields that the module structs read and write through their reference
	/// to the system, so a change made through a module copy lands on the system. Play only raises
	/// a flag, and Simulate advances or resets time and clears that flag.
	/// </summary>
	public sealed class ParticleSystem : Component
	{
		[SerializeField] float _duration = 5f;
		[SerializeField] MinMaxCurve _startLifetime = new MinMaxCurve(5f);
		[SerializeField] int _maxParticles = 1000;
		[SerializeField] bool _emissionEnabled = true;
		[SerializeField] MinMaxCurve _rateOverTime = new MinMaxCurve(10f);
		[SerializeField] List<ParticleSystem> _subEmitters = new List<ParticleSystem>();
		bool _playing;

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public SubEmittersModule subEmitters { get { return new SubEmittersModule(this); } }

		public bool isPlaying { get { return _playing; } }
		public float time { get; set; }

		// No particle is ever made.
		public int particleCount { get { return 0; } }

		public void Play()
		{
			_playing = true;
		}

		// Leaves the system paused at the simulated time.
		public void Simulate(float t, bool withChildren, bool restart)
		{
			// withChildren is ignored in this stub, unlike Unity, which also simulates child
			// systems when it is true.
			time = restart ? t : time + t;
			_playing = false;
		}

		// ------------------------------------------------------
		public struct MainModule
		{
			readonly ParticleSystem _system;

			internal MainModule(ParticleSystem system)
			{
				_system = system;
			}

			public float duration { get { return _system._duration; } }
			public MinMaxCurve startLifetime { get { return _system._startLifetime; } }
			public int maxParticles { get { return _system._maxParticles; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem _system;

			internal EmissionModule(ParticleSystem system)
			{
				_system = system;
			}

			public bool enabled
			{
				get { return _system._emissionEnabled; }
				set { _system._emissionEnabled = value; }
			}

			public MinMaxCurve rateOverTime
			{
				get { return _system._rateOverTime; }
				set { _system._rateOverTime = value; }
			}
		}

		public struct SubEmittersModule
		{
			readonly ParticleSystem _system;

			internal SubEmittersModule(ParticleSystem system)
			{
				_system = system;
			}

			public int subEmittersCount { get { return _system._subEmitters.Count; } }

			public ParticleSystem GetSubEmitterSystem(int index)
			{
				return _system._subEmitters[index];
			}
		}

		// A value between two constants; a single constant is kept as both.
		[Serializable]
		public struct MinMaxCurve
		{
			public float constantMin;
			public float constantMax;

			public MinMaxCurve(float constant)
			{
				constantMin = constant;
				constantMax = constant;
			}

			public float Evaluate(float time)
			{
				return constantMax;
			}
		}
	}
}
