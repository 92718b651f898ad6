/*
 * Records a moving object's path as a chain of pooled points that age, recolour and change width
 * over duration, for a TrailManager to draw. While playing, FixedUpdate adds a point at the head
 * whenever the object has moved far enough from the newest one, and recycles points older than
 * duration. Once stopped and empty the component disables itself, which removes it from the
 * manager until Play enables it again. Each point keeps a side vector u built from its neighbours
 * and preferredNormal.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrailEffect : MonoBehaviour
{
	[System.Serializable]
	public class PairColorTime
	{
		public float t;
		public Color color;
		
		public PairColorTime(float t, Color color) {
			this.t = t;
			this.color = color;
		}
	}
	
	public Vector3 preferredNormal = new Vector3(0.0f, 1.0f, 0.0f);
	public float initialWidth = 0.5f;
	public float finalWidth = 0.5f;
	public float duration = 1.0f;
	public float minDistanceBetweenPoints = 0.1f;
	public Material material;
	public PairColorTime[] colorOverTime = {
		new PairColorTime(0.00f, new Color(1.0f, 1.0f, 1.0f, 0.0f)),
		new PairColorTime(0.25f, new Color(1.0f, 1.0f, 1.0f, 1.0f)),
		new PairColorTime(0.75f, new Color(1.0f, 1.0f, 1.0f, 1.0f)),
		new PairColorTime(1.00f, new Color(1.0f, 1.0f, 1.0f, 0.0f))
	};
	
	private bool initialized = false;
	private TrailManager manager;
	internal Vector3 preferredU;
	internal List<TrailParticle> particles;
	private List<TrailParticle> unusedParticles;
	private bool isPlaying = false;

	// Use this for initialization
	void Start()
	{
		Initialize();
	}
	
	/// <summary>
	/// OnEnable runs before Start, so initialisation happens here the first time and Start then
	/// returns early.
	/// </summary>
	void OnEnable() { 
		if (!initialized) {
			Initialize();
		}
		
		manager.AddTrail(this);
	}
	
	void OnDisable() {
		manager.RemoveTrail(this);
	}
	
	void FixedUpdate() {
		// FixedUpdate already follows game time, so trails freeze and age with it.
		float dt = Time.fixedDeltaTime;

		for (int i = particles.Count - 1; i >= 0; --i) {
			particles[i].Update(dt);
			if (particles[i].time >= duration) {
				RemoveParticle(i);
			}
		}
		
		if (isPlaying) {
			Vector3 pos = transform.position;
			// Index 0 is always the newest point; the list runs from newest to oldest.
			if (particles.Count == 0 || (pos - particles[0].pos).sqrMagnitude > minDistanceBetweenPoints*minDistanceBetweenPoints) {
				AddParticle(pos);
			}
		} else if (particles.Count == 0) {
			this.enabled = false;
		}
	}
	
	public TrailManager Manager {
		get {
			if (manager == null) {
				manager = TrailManager.GetTrailManager();
			}
			return manager;
		}
	}
	
	public bool IsPlaying {
		get { return this.isPlaying; }
	}
	
	public void Play() {
		enabled = true;
		isPlaying = true;
	}
	
	public void Stop() {
		isPlaying = false;
	}

	private void Initialize() {
		if (initialized) {
			return;
		}

		manager = TrailManager.GetTrailManager();
		
		float numFramesPerSec = 1.0f/Time.fixedDeltaTime;
		// Pool size is the most points one duration can hold at one per physics step: duration 1
		// with a 0.02 s step gives 50.
		int maxNumSegments = Mathf.FloorToInt(numFramesPerSec*duration);
		
		particles = new List<TrailParticle>(maxNumSegments);
		unusedParticles = new List<TrailParticle>(maxNumSegments);
		for (int i = 0; i < maxNumSegments; ++i) {
			unusedParticles.Add(new TrailParticle(this));
		}
		
		preferredNormal.Normalize();
		
		Vector3 tempAux = new Vector3(1.0f, 0.0f, 0.0f);
		float dotProd = Vector3.Dot(preferredNormal, tempAux);
		// Falls back to the Y axis when the normal lies along X, where the cross product would
		// vanish. With the default normal (0,1,0), preferredU is (0,0,-1).
		if (1.0f - Mathf.Abs(dotProd) < float.Epsilon) {
			tempAux = new Vector3(0.0f, 1.0f, 0.0f);
		}
		
		preferredU = Vector3.Cross(preferredNormal, tempAux);
		preferredU.Normalize();
		
		initialized = true;
	}
	
	public Color GetParticleColor(float time) {
		Color output = colorOverTime[colorOverTime.Length-1].color;
		
		float t = time/duration;
		for (int i = 1; i < colorOverTime.Length; ++i) {
			if (t < colorOverTime[i].t) {
				// Piecewise linear between keys: with the defaults, t = 0.125 blends halfway from
				// the first key to the second, giving alpha 0.5, and times past the last key keep
				// its colour.
				float tInterp = (t - colorOverTime[i-1].t)/(colorOverTime[i].t - colorOverTime[i-1].t);
				output = Color.Lerp(colorOverTime[i-1].color, colorOverTime[i].color, tInterp);
				break;
			}
		}
		
		return output;
	}
	
	public float GetParticleWidth(float time) {
		float t = time/duration;
		// Mathf.Lerp clamps t, so width stays at finalWidth past duration.
		float output = Mathf.Lerp(initialWidth, finalWidth, t);
		return output;
	}
	
	private TrailParticle AddParticle(Vector3 pos) {
		// With the pool empty no point is added, and the trail stops lengthening until old points
		// are recycled.
		if (unusedParticles.Count == 0) {
			return null;
		}
		
		TrailParticle particle = unusedParticles[unusedParticles.Count-1];
		unusedParticles.RemoveAt(unusedParticles.Count-1);
		
		particle.pos = pos;
		particle.time = 0.0f;
		
		TrailParticle prev = particles.Count > 0 ? particles[0] : null;
		particles.Insert(0, particle);
		if (prev != null) {
			// The former head now has neighbours on both sides, so its u is recomputed, and the
			// new head copies that u.
			prev.prev = particle;
			prev.CalculateU();
		}
		
		particle.next = prev;
		if (prev != null) {
			particle.u = prev.u;
		} else {
			particle.CalculateU();
		}
		
		particle.color = colorOverTime[0].color;
		particle.width = initialWidth;
		
		return particle;
	}
	
	private void RemoveParticle(int index) {
		TrailParticle particle = particles[index];
		particles.RemoveAt(index);
		unusedParticles.Add(particle);
	}

	public class TrailParticle
	{
		private TrailEffect trail;
		public float time;
		public Color color;
		public float width;
		public Vector3 pos;
		public Vector3 u; // a unit length vector, perpendicular to dirVec
		public TrailParticle next;
		public TrailParticle prev;
		
		public TrailParticle(TrailEffect trail) {
			this.trail = trail;
		}
		
		public void Update(float dt) {
			time += dt;
			color = trail.GetParticleColor(time);
			width = trail.GetParticleWidth(time);
		}
		
		public void CalculateU() {
			// dirVec is given by: next{pos} - prev{pos}
			
			Vector3 dirVec = new Vector3(0.0f, 0.0f, 1.0f);
			if (next != null) {
				// next is the older neighbour, so dirVec points back along the trail; adding both
				// segments averages the direction at a middle point, and a lone point uses +Z.
				dirVec = next.pos - pos;
			}
			
			if (prev != null) {
				dirVec += pos - prev.pos;
			}
			
			dirVec.Normalize();

			// Now, we have to calculate the vector u, for the current config
			u = Vector3.Cross(dirVec, trail.preferredNormal);
			
			// Note: if u is a zero vector, we used the default u for the element
			if (u.sqrMagnitude < float.Epsilon) {
				u = trail.preferredU;
			}
			u.Normalize();
		}
	}
}
