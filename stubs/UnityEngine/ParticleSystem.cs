// Stand-in for the Unity engine: ParticleSystem. It keeps its settings and the particles given to it or emitted,
// which move and age with the clock while it plays; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace
	{
		Local = 0,
		World = 1,
	}

	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public Vector3 angularVelocity3D { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
			public float size { get; set; }
			public float rotation { get; set; }
			public float angularVelocity { get; set; }
			public Color32 color { get; set; }
			public uint randomSeed { get; set; }
			public float randomValue { get; set; }
		}

		private List<Particle> m_particles = new List<Particle>();
		// The system that owns m_particles (a copied component shares the original's list until it writes).
		private ParticleSystem m_particlesOwner;
		/// <summary>
		/// A new system starts out playing whether or not playOnAwake is set, so playOnAwake has no
		/// effect here; in Unity a system with playOnAwake false stays stopped until Play is
		/// called.
		/// </summary>
		private bool m_playing = true;
		private bool m_paused;
		private float m_time;
		private float m_sampledAt = Time.time;

		public bool playOnAwake { get; set; } = true;
		public bool loop { get; set; } = true;
		public float duration { get; set; } = 5f;
		public float playbackSpeed { get; set; } = 1f;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public float startRotation { get; set; }
		public Color startColor { get; set; } = Color.white;
		public float gravityModifier { get; set; }
		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;
		public int maxParticles { get; set; } = 1000;
		public ParticleSystemSimulationSpace simulationSpace { get; set; } = ParticleSystemSimulationSpace.Local;
		public uint randomSeed { get; set; }

		private List<Particle> Own()
		{
			if( !ReferenceEquals( m_particlesOwner, this ) ) {
				m_particles = new List<Particle>( m_particles );
				m_particlesOwner = this;
			}
			return m_particles;
		}

		// Brings time and particles up to the clock.
		private void Sample()
		{
			float now = Time.time;
			float dt = ( now - m_sampledAt ) * playbackSpeed;
			m_sampledAt = now;
			if( m_playing && !m_paused && dt > 0f ) {
				Advance( dt );
			}
		}

		/// <summary>
		/// Advance only ages and moves the particles already present. Unlike Unity, a playing
		/// system here spawns nothing from emissionRate or enableEmission and never waits out
		/// startDelay, so particles come only from Emit or SetParticles.
		/// </summary>
		private void Advance( float dt )
		{
			m_time += dt;
			if( !loop && m_time >= duration ) {
				m_time = duration;
			}
			else if( loop && duration > 0f && m_time >= duration ) {
				m_time = Mathf.Repeat( m_time, duration );
			}
			List<Particle> list = Own();
			Vector3 gravity = Physics.gravity * gravityModifier;
			for( int i = list.Count - 1; i >= 0; i-- ) {
				Particle p = list[i];
				p.lifetime -= dt;
				if( p.lifetime <= 0f ) {
					list.RemoveAt( i );
					continue;
				}
				p.velocity += gravity * dt;
				p.position += p.velocity * dt;
				p.rotation += p.angularVelocity * dt;
				list[i] = p;
			}
		}

		public float time
		{
			get
			{
				Sample();
				return m_time;
			}
			set
			{
				Sample();
				m_time = value;
			}
		}

		public int particleCount
		{
			get
			{
				Sample();
				return m_particles.Count;
			}
		}

		public bool isPlaying
		{
			get
			{
				Sample();
				return m_playing && !m_paused && ( loop || m_time < duration || m_particles.Count > 0 );
			}
		}

		public bool isPaused { get { return m_paused; } }

		public bool isStopped
		{
			get
			{
				Sample();
				return !m_playing && m_particles.Count == 0;
			}
		}

		private IEnumerable<ParticleSystem> Systems( bool withChildren )
		{
			if( !withChildren || gameObject == null ) {
				return new ParticleSystem[] { this };
			}
			return gameObject.GetComponentsInChildren<ParticleSystem>( true );
		}

		public void Play() { Play( true ); }

		public void Play( bool withChildren )
		{
			foreach( ParticleSystem ps in Systems( withChildren ) ) {
				ps.Sample();
				if( !ps.m_playing ) {
					ps.m_time = 0f;
				}
				ps.m_playing = true;
				ps.m_paused = false;
			}
		}

		public void Stop() { Stop( true ); }

		public void Stop( bool withChildren )
		{
			foreach( ParticleSystem ps in Systems( withChildren ) ) {
				ps.Sample();
				ps.m_playing = false;
				ps.m_paused = false;
				ps.m_time = 0f;
			}
		}

		public void Pause() { Pause( true ); }

		public void Pause( bool withChildren )
		{
			foreach( ParticleSystem ps in Systems( withChildren ) ) {
				ps.Sample();
				ps.m_paused = true;
			}
		}

		public void Clear() { Clear( true ); }

		public void Clear( bool withChildren )
		{
			foreach( ParticleSystem ps in Systems( withChildren ) ) {
				ps.Own().Clear();
			}
		}

		public bool IsAlive() { return IsAlive( true ); }

		public bool IsAlive( bool withChildren )
		{
			foreach( ParticleSystem ps in Systems( withChildren ) ) {
				ps.Sample();
				if( ps.m_particles.Count > 0 || ( ps.m_playing && ( ps.loop || ps.m_time < ps.duration ) ) ) {
					return true;
				}
			}
			return false;
		}

		public void Simulate( float t ) { Simulate( t, true, true ); }

		public void Simulate( float t, bool withChildren ) { Simulate( t, withChildren, true ); }

		public void Simulate( float t, bool withChildren, bool restart )
		{
			foreach( ParticleSystem ps in Systems( withChildren ) ) {
				ps.Sample();
				if( restart ) {
					ps.m_time = 0f;
					ps.Own().Clear();
				}
				ps.Advance( t );
				ps.m_playing = true;
				ps.m_paused = true;
			}
		}

		// count particles at the system's place, moving along its forward axis at the start speed.
		public void Emit( int count )
		{
			Sample();
			List<Particle> list = Own();
			Transform t = transform;
			// Every particle gets the same position and direction, with no random spread, while
			// Unity scatters them by its shape module, which defaults to a cone.
			Vector3 pos = simulationSpace == ParticleSystemSimulationSpace.World && t != null ? t.position : Vector3.zero;
			Vector3 dir = simulationSpace == ParticleSystemSimulationSpace.World && t != null ? t.forward : Vector3.forward;
			for( int i = 0; i < count && list.Count < maxParticles; i++ ) {
				Particle p = new Particle();
				p.position = pos;
				p.velocity = dir * startSpeed;
				p.lifetime = startLifetime;
				p.startLifetime = startLifetime;
				p.size = startSize;
				p.rotation = startRotation;
				p.color = startColor;
				p.randomSeed = (uint)Random.Range( 0, int.MaxValue );
				list.Add( p );
			}
		}

		public void Emit( Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color )
		{
			Sample();
			List<Particle> list = Own();
			if( list.Count >= maxParticles ) {
				return;
			}
			Particle p = new Particle();
			p.position = position;
			p.velocity = velocity;
			p.size = size;
			p.lifetime = lifetime;
			p.startLifetime = lifetime;
			p.color = color;
			list.Add( p );
		}

		public void Emit( Particle particle )
		{
			Sample();
			List<Particle> list = Own();
			if( list.Count < maxParticles ) {
				list.Add( particle );
			}
		}

		public int GetParticles( Particle[] particles )
		{
			Sample();
			int n = Math.Min( particles.Length, m_particles.Count );
			m_particles.CopyTo( 0, particles, 0, n );
			return n;
		}

		public void SetParticles( Particle[] particles, int size )
		{
			Sample();
			List<Particle> list = Own();
			list.Clear();
			int n = Math.Min( Math.Min( size, particles.Length ), maxParticles );
			for( int i = 0; i < n; i++ ) {
				list.Add( particles[i] );
			}
		}
	}
}
