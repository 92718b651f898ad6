/*
 * Draws streaking rays as a mesh attached to the camera and drives a radial blur post process,
 * both scaled by the followed car's ground speed. Start finds the car through the camera's
 * ThirdPersonCamera target and subscribes to its boost events, which call Play and Stop. Each
 * Update spawns rays while playing, rescales alpha and blur from speed, ages and culls rays,
 * rebuilds the mesh, then advances the blur fade state.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof (MeshRenderer))]
[RequireComponent(typeof (MeshFilter))]
public class SpeedCameraEffect : MonoBehaviour {
	public enum EffectState {
		NotPlaying,
		FadingIn,
		Playing,
		FadingOut
	};

	/// <summary>
	/// One ray: a quad at a fixed angle around the view centre whose alpha rises, holds and falls
	/// over the effect's totalLifetime.
	/// </summary>
	public class SpeedRay {
		public const int NumVerticesPerRay = 4;
		public const int NumIndicesPerRay = 6;
		
		public float angle;
		public float time;
		public float alpha;
		private SpeedCameraEffect effect;
		
		public SpeedRay(SpeedCameraEffect effect, float angle) {
			this.effect = effect;
			this.angle = angle;
		}
		
		public void Update(float dt) {
			time += dt;
			
			float alphaFactor;
			if (time < effect.maxAlphaIniTime) {
				alphaFactor = time/effect.maxAlphaIniTime;
			} else if (time > effect.maxAlphaEndTime) {
				// With defaults (0.25, 0.75, lifetime 1) a ray at time 0.1 gets factor 0.4, at 0.5
				// factor 1, at 0.875 factor 0.5; the factor then scales maxAlpha, which tracks
				// speed.
				alphaFactor = 1.0f - (time - effect.maxAlphaEndTime)/(effect.totalLifetime - effect.maxAlphaEndTime);
			} else {
				alphaFactor = 1.0f;
			}
			
			alpha = Mathf.Lerp(0.0f, effect.maxAlpha, alphaFactor);
		}
		
		/// <summary>
		/// The quad runs radially from innerCircleRadius to outerCircleRadius along frontVector,
		/// with its width across sideVector, which is perpendicular to it in the XY plane.
		/// </summary>
		public void GenerateVertices(ref Vector3[] vertices, ref Color[] colors, int index) {

			float cosAngle = Mathf.Sin(angle);
			float sinAngle = Mathf.Cos(angle);
			Vector3 sideVector = new Vector3(-sinAngle, cosAngle, 0.0f);
			Vector3 frontVector = new Vector3(cosAngle, sinAngle, -1.0f);
			
			float r0 = effect.innerCircleRadius;
			float r1 = effect.outerCircleRadius;
			// Same half width at both ends, so the quad is a rectangle: with radii 0.5 and 2.5 and
			// 3 degrees it is 1.5 * sin(3°) ≈ 0.078.
			float widthHalf = 0.5f * (r0 + r1) * Mathf.Sin(effect.rayAngSize);
			
			vertices[index + 0] = frontVector * r0 - sideVector * widthHalf;
			vertices[index + 1] = frontVector * r0 + sideVector * widthHalf;
			vertices[index + 2] = frontVector * r1 - sideVector * widthHalf;
			vertices[index + 3] = frontVector * r1 + sideVector * widthHalf;
			
			Color tintColor = effect.tintColor;
			for (int i = 0; i < NumVerticesPerRay; ++i) {
				colors[index + i] = new Color(tintColor.r, tintColor.g, tintColor.b, alpha);
			}
		}
		
		public static void GenerateUVs(ref Vector2[] uvs, int index) {
			uvs[index + 0] = new Vector2(0.0f, 0.0f);
			uvs[index + 1] = new Vector2(1.0f, 0.0f);
			uvs[index + 2] = new Vector2(0.0f, 1.0f);
			uvs[index + 3] = new Vector2(1.0f, 1.0f);
		}

		/// <summary>
		/// Two triangles per quad, (0,1,2) and (1,2,3), offset by vIndex so ray i uses vertices 4i
		/// to 4i+3.
		/// </summary>
		public static void GenerateIndices(ref int[] indices, int index, int vIndex) {
			indices[index + 0] = vIndex + 0;
			indices[index + 1] = vIndex + 1;
			indices[index + 2] = vIndex + 2;
			indices[index + 3] = vIndex + 1;
			indices[index + 4] = vIndex + 2;
			indices[index + 5] = vIndex + 3;
		}
	}
	
	/// <summary>
	/// Blur radii at full strength and at no effect; speed and the fade lerp between these pairs.
	/// </summary>
	private const float FullRadialBlurNoEffectRadius = 0.1f;
	private const float FullRadialBlurMaxEffectRadius = 0.4f;
	
	private const float MinRadialBlurNoEffectRadius = 1.3f;
	private const float MinRadialBlurMaxEffectRadius = 2.0f;
	
	public Material material;
	public Camera targetCamera;
	public Color tintColor = Color.white;
	public float distanceToCamera = 1.0f;
	public float innerCircleRadius = 0.5f;
	public float outerCircleRadius = 2.5f;
	public float rayAngSizeDegs = 3.0f;
	public int maxRays = 24;
	public int rayCreationRate = 60; // (max) rays created per second.
	public float totalLifetime = 1.0f;
	public float maxAlphaAvailable = 1.0f;
	public float maxAlphaIniTime = 0.25f;
	public float maxAlphaEndTime = 0.75f;
	public float minSpeedToShowKmh = 50.0f;
	public float minSpeedForMaxAlphaKmh = 100.0f;
	public float minAngleIncDegs = 90.0f;
	public float maxAngleIncDegs = 180.0f;
	
	public float radialBlurFadeTime = 0.5f;
	public float radialBlurDist = 0.05f;
	public float minSpeedToStartRadialBlurKmh = 200.0f;
	public float speedForMaxRadialBlurKmh = 275.0f;
	private Car car;
	private bool isPlaying = false;
	private float raysGenerationCount; // this only accumulates the fraction, the actual # of rays generated is given by floor(raysGenerationCount)
	private float currAngle;
	private float minAngleInc;
	private float maxAngleInc;
	private float rayAngSize;
	private List<SpeedRay> rays = new List<SpeedRay>();
	private float minSpeedToShow;
	private float minSpeedForMaxAlpha;
	private float maxAlpha = 1.0f;
	private RadialBlurPostProcess radialBlurPostProcess;
	private float radialBlurMinFactor = 1.0f;
	private float radialBlurMaxFactor = 1.0f;
	private float radialBlurNoEffectRadius = MinRadialBlurNoEffectRadius;
	private float radialBlurMaxEffectRadius = MinRadialBlurMaxEffectRadius;
	/// <summary>
	/// Speed-driven radii, recomputed each frame; the effective radii above follow them directly
	/// when idle and blend from them to the full values during a boost.
	/// </summary>
	private float speedRadialBlurNoEffectRadius = MinRadialBlurNoEffectRadius;
	private float speedRadialBlurMaxEffectRadius = MinRadialBlurMaxEffectRadius;
	private float minSpeedToStartRadialBlur;
	private float speedForMaxRadialBlur;
	private EffectState blurEffectState = EffectState.NotPlaying;
	/// <summary>
	/// Seconds into the blur fade, kept between 0 and radialBlurFadeTime; fading out counts down
	/// from wherever fading in stopped.
	/// </summary>
	private float timer;
	
	void Start() {
		
		if (targetCamera == null && transform.parent.camera != null) {
			targetCamera = transform.parent.camera;
		}
		DebugUtils.Assert(targetCamera != null, "You need to have a valid camera here!");
		
		ThirdPersonCamera tpCam = targetCamera.GetComponent<ThirdPersonCamera>();
		if (tpCam != null && tpCam.target != null) {
			// Without a ThirdPersonCamera target there is no car: no boost events arrive, alpha
			// stays at maxAlphaAvailable and the blur radii stay at their minimum-effect values.
			car = tpCam.target.GetComponent<Car>();
		}
		
		if (car != null) {
			car.BoostTriggered += this.OnBoostStarted;
			car.BoostFinished += this.OnBoostFinished;
		}
		
		ConfigureRenderer();
		
		// Includes inactive children; the first match is used, and the blur is skipped entirely
		// when there is none.
		RadialBlurPostProcess[] radPostProcs = targetCamera.GetComponentsInChildren<RadialBlurPostProcess>(true);
		if (radPostProcs != null && radPostProcs.Length > 0) {
			this.radialBlurPostProcess = radPostProcs[0];
		}
		
		this.minAngleInc = Mathf.Deg2Rad * minAngleIncDegs;
		this.maxAngleInc = Mathf.Deg2Rad * maxAngleIncDegs;
		this.rayAngSize = Mathf.Deg2Rad * rayAngSizeDegs;
		
		minSpeedToShow = Utils.KmhToMs(minSpeedToShowKmh);
		minSpeedForMaxAlpha = Utils.KmhToMs(minSpeedForMaxAlphaKmh);
		
		minSpeedToStartRadialBlur = Utils.KmhToMs(minSpeedToStartRadialBlurKmh);
		speedForMaxRadialBlur = Utils.KmhToMs(speedForMaxRadialBlurKmh);
		
		maxAlpha = maxAlphaAvailable;
		
		MoveToCamera(targetCamera);
	}
	
	void Update() {

		float dt = Time.deltaTime;
		
		if (isPlaying) {
			GenerateNewRays(dt);
		}
		
		ModulateAlphaWithSpeed();
		
		// Walks backwards so RemoveAt does not shift unvisited rays; rays keep fading after Stop
		// until their lifetime ends.
		for (int i = rays.Count - 1; i >= 0; --i) {
			rays[i].Update(dt);
			if (rays[i].time >= totalLifetime) {
				rays.RemoveAt(i);
			}
		}
		
		GenerateGeometry();
		
		UpdateRadialBlur(dt);
	}
	
	void OnDestroy() {
		if (car != null) {
			car.BoostTriggered -= this.OnBoostStarted;
			car.BoostFinished -= this.OnBoostFinished;
		}
	}
	
	public bool IsPlaying {
		get { return this.isPlaying; } 
	}
	
	/// <summary>
	/// Starts the blur fade-in unless it is already fading in or fully playing, so repeated boosts
	/// do not restart it.
	/// </summary>
	public void Play() {
		this.isPlaying = true;
		raysGenerationCount = 0.0f;
		
		if (blurEffectState == EffectState.FadingOut || blurEffectState == EffectState.NotPlaying) {
			blurEffectState = EffectState.FadingIn;
		}
	}
	
	public void Stop() {
		this.isPlaying = false;
		raysGenerationCount = 0.0f;
		
		// Set unconditionally; from NotPlaying the timer is 0, so the next update returns straight
		// to NotPlaying.
		blurEffectState = EffectState.FadingOut;
	}
	
	private void MoveToCamera(Camera cam) {
		targetCamera = cam;
		
		if (transform.parent != targetCamera.transform) {
			transform.parent = targetCamera.transform;
		}
		
		transform.localPosition = new Vector3(0.0f, 0.0f, distanceToCamera);
	}

	private void ModulateAlphaWithSpeed() {

		if (car != null) {
			float carSpeed = car.groundSpeed;
			
			// Factor runs from 0 at minSpeedToShow to 1 at minSpeedForMaxAlpha: with defaults 50
			// and 100 km/h, 75 km/h gives 0.5, so maxAlpha is half of maxAlphaAvailable and the
			// factors become 1 ∓ 0.025.
			float speedFactor = Mathf.Clamp01((carSpeed - minSpeedToShow)/(minSpeedForMaxAlpha - minSpeedToShow));
			
			maxAlpha = Mathf.Lerp(0.0f, maxAlphaAvailable, speedFactor);
			
			radialBlurMinFactor = Mathf.Lerp(1.0f, 1.0f - radialBlurDist, speedFactor);
			radialBlurMaxFactor = Mathf.Lerp(1.0f, 1.0f + radialBlurDist, speedFactor);
			
			// A second, higher speed band: halfway between 200 and 275 km/h gives 0.5, so the
			// radii become 0.7 and 1.2.
			speedFactor = Mathf.Clamp01((carSpeed - minSpeedToStartRadialBlur)/(speedForMaxRadialBlur - minSpeedToStartRadialBlur));
			speedRadialBlurNoEffectRadius = Mathf.Lerp(MinRadialBlurNoEffectRadius, FullRadialBlurNoEffectRadius, speedFactor);
			speedRadialBlurMaxEffectRadius = Mathf.Lerp(MinRadialBlurMaxEffectRadius, FullRadialBlurMaxEffectRadius, speedFactor);
		}
	}
	
	private void GenerateNewRays(float dt) {
		// Carries the fractional ray count across frames: at 60 per second and dt 0.016, one frame
		// gives 0.96 and no ray, the next 1.92, one ray and 0.92 left.
		raysGenerationCount += dt * rayCreationRate;
		int numRaysCanGenerate = (int) raysGenerationCount;
		raysGenerationCount -= (float) numRaysCanGenerate;
		
		// Rays over the maxRays cap are dropped, not deferred, because the count was already
		// consumed above.
		for (int i = 0; i < numRaysCanGenerate && rays.Count < maxRays; ++i) {
			SpeedRay ray = new SpeedRay(this, currAngle);
			rays.Add(ray);
			
			// By default each new ray lands 90 to 180 degrees past the last; currAngle wraps past
			// 2π.
			float randAngInc = Random.Range(minAngleInc, maxAngleInc);
			currAngle += randAngInc;
			if (currAngle > 2.0f * Mathf.PI) {
				currAngle -= 2.0f * Mathf.PI;
			}
		}
	}
	
	private void GenerateGeometry() {
		int numRays = rays.Count;
		// With no rays the renderer is hidden and the old mesh is left as it is.
		if (numRays == 0) {
			renderer.enabled = false;
			return;
		}
		renderer.enabled = true;
		
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		Mesh mesh = meshFilter.mesh;
		// Cleared first so assigning a shorter vertex array is not rejected by the old triangle
		// list indexing past it.
		mesh.Clear();
		
		int numVertices = SpeedRay.NumVerticesPerRay * numRays;
		int numIndices = SpeedRay.NumIndicesPerRay * numRays;
		
		Vector3[] newVertices = new Vector3[numVertices];
		Vector2[] newUVs = new Vector2[numVertices];
		Color[] newColors = new Color[numVertices];		
		int[] newIndices = new int[numIndices];

		for (int i = 0; i < numRays; ++i) {
			int vIndex = SpeedRay.NumVerticesPerRay*i;
			int iIndex = SpeedRay.NumIndicesPerRay*i;
			
			SpeedRay.GenerateUVs(ref newUVs, vIndex);
			SpeedRay.GenerateIndices(ref newIndices, iIndex, vIndex);
			rays[i].GenerateVertices(ref newVertices, ref newColors, vIndex);
		}
		
		mesh.vertices = newVertices;
		mesh.uv = newUVs;
		mesh.colors = newColors;
		mesh.triangles = newIndices;
	}
	
	private void ConfigureRenderer() {
		renderer.material = material;
		renderer.castShadows = false;
		renderer.receiveShadows = false;
	}
	
	private void UpdateRadialBlur(float dt) {
		if (radialBlurPostProcess == null) {
			return;
		}
		
		UpdateRadialBlurState(dt);
		
		// Update radial blur params
		if (radialBlurPostProcess.enabled) {
		  radialBlurPostProcess.minFactor = radialBlurMinFactor;
		  radialBlurPostProcess.maxFactor = radialBlurMaxFactor;
		  radialBlurPostProcess.noBlurRadius = radialBlurNoEffectRadius;
		  radialBlurPostProcess.maxBlurRadius = radialBlurMaxEffectRadius;
		}
	}
	
	private void UpdateRadialBlurState(float dt) {
		// Update radial blur states
		switch (blurEffectState) {
		case EffectState.NotPlaying:
			// Idle: blur shows only once speed has moved the radius at least 0.01 below its
			// minimum-effect value, just above minSpeedToStartRadialBlur, and then follows speed
			// directly.
			if (speedRadialBlurNoEffectRadius < (MinRadialBlurNoEffectRadius - 0.01f)) {
				radialBlurPostProcess.enabled = true;
				radialBlurNoEffectRadius = speedRadialBlurNoEffectRadius;
				radialBlurMaxEffectRadius = speedRadialBlurMaxEffectRadius;
			} else {
				radialBlurPostProcess.enabled = false;
			}
			break;
		case EffectState.Playing:
			// Holds the full radii left by the end of the fade-in; speed no longer changes them.
			radialBlurPostProcess.enabled = true;
			break;
		case EffectState.FadingIn: {
			timer += dt;
			if (timer >= radialBlurFadeTime) {
				timer = radialBlurFadeTime;
				blurEffectState = EffectState.Playing;
			}
			radialBlurPostProcess.enabled = true;
			float t = timer/radialBlurFadeTime;
			// t goes from 0 to 1 over radialBlurFadeTime (0.5 s by default), moving from the
			// speed-driven radii to the full ones.
			radialBlurNoEffectRadius = Mathf.Lerp(speedRadialBlurNoEffectRadius, FullRadialBlurNoEffectRadius, t);
			radialBlurMaxEffectRadius = Mathf.Lerp(speedRadialBlurMaxEffectRadius, FullRadialBlurMaxEffectRadius, t);
		} break;
		case EffectState.FadingOut: {
			timer -= dt;
			radialBlurPostProcess.enabled = true;
			if (timer <= 0.0f) {
				timer = 0.0f;
				blurEffectState = EffectState.NotPlaying;
			}
			// Same blend run backwards; a fade-out that starts mid fade-in reverses from that
			// point.
			float t = timer/radialBlurFadeTime;
			radialBlurNoEffectRadius = Mathf.Lerp(speedRadialBlurNoEffectRadius, FullRadialBlurNoEffectRadius, t);
			radialBlurMaxEffectRadius = Mathf.Lerp(speedRadialBlurMaxEffectRadius, FullRadialBlurMaxEffectRadius, t);
		} break;
		default:
			break;
		}
	}

	// --- CarEvents.cs interface --- //
	public void OnBoostStarted(Car car) {
		Play();
	}
	
	public void OnBoostFinished(Car car) {
		Stop();
	}
}
