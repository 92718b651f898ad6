/*
 * Runs a player's respawn and elimination effects as a small state machine that Update ticks each
 * frame. The constructor subscribes OnRespawn to the player's PlayerRespawned event. It also
 * caches colliders, the fake shadow, and each renderer with a Vehicle shader together with its
 * original material. A respawn moves the car and its colliders to the RespawningCars layer and
 * shows a respawn material for timeWithNoCollisions seconds, blinking in the last second.
 * Elimination fades a shared material out over eliminationTime and then deactivates the player.
 * Both end by restoring the Cars layer and the original materials.
 */
using UnityEngine;


using System.Collections.Generic;





public class RespawnController {



	public struct PairRendererMaterial {

		public MeshRenderer		renderer;

		public Material			material;



		public PairRendererMaterial(MeshRenderer renderer) {

			this.renderer = renderer;

			// Recorded once here; SetRespawnMaterial(false) later restores this material.
			this.material = renderer.sharedMaterial;

		}

	}



	public const float timeWithNoCollisions = 3.0f;

	public const float intermittentTime = 1f;

	public const float intermittentInterval = 0.25f;



	public const float eliminationTime = 5f;



	public enum State {

		Idle = 0,

		Respawning,

		Eliminating,

		Eliminated,



		/// <summary>
		/// Count is not a real state; Update asserts if it ever meets it.
		/// </summary>
		Count,

	}



	private State		state;

	public State		CurrentState { get { return state; } }



	private float		timer;



	private Collider[]	colliders;

	private FakeCarShadow fakeShadow;



	private PairRendererMaterial[]	infoRenderers;



	private Material		respawnMaterial;

	private Material		eliminationMaterial;



	private int carsLayer;

	private int	respawningCarLayer;



	private LogicPlayer player;



	public RespawnController(LogicPlayer logicPlayer) {

		player = logicPlayer;

		DebugUtils.Assert(player != null, "The given player can't be null");



		player.PlayerRespawned += this.OnRespawn;



		carsLayer = LayerMask.NameToLayer("Cars");

		respawningCarLayer = LayerMask.NameToLayer("RespawningCars");



		colliders = player.GetComponentsInChildren<Collider>(true);

		fakeShadow = player.GetComponentInChildren<FakeCarShadow>();



		MeshRenderer[] renderers = player.GetComponentsInChildren<MeshRenderer>(true);

		List<PairRendererMaterial> goodRenderers = new List<PairRendererMaterial>(renderers.Length);

		for (int i = 0; i < renderers.Length; ++i) {

			// Only renderers whose shared material uses a shader with Vehicle in its name are
			// swapped; the others keep their look throughout.
			if (renderers[i].sharedMaterial != null && renderers[i].sharedMaterial.shader.name.Contains("Vehicle")) {

				PairRendererMaterial p = new PairRendererMaterial(renderers[i]);

				goodRenderers.Add(p);



			}

		}



		infoRenderers = goodRenderers.ToArray();



		respawnMaterial = Resources.Load("Cars/RespawnMat") as Material;

		eliminationMaterial = Resources.Load("Cars/EliminationMat") as Material;

	}



	/// <summary>
	/// Forces Idle with the normal layer and materials from any state, cutting a respawn or
	/// elimination short.
	/// </summary>
	public void Reset() {

		//reset state

		state = State.Idle;

		timer = 0;



		//set car layers

		player.gameObject.layer = carsLayer;



		for (int i = 0; i < colliders.Length; ++i) {

			colliders[i].gameObject.layer = carsLayer;

		}



		//set materials

		SetRespawnMaterial(false);

	}



	public void Update() {

		// Reads Time.deltaTime, so this must be called from a per-frame Unity callback.
		float dt = Time.deltaTime;



		switch (state) {

		case State.Idle: break;



		case State.Respawning: UpdateRespawning(dt); break;



		case State.Eliminating: UpdateEliminating(dt); break;



		case State.Eliminated: break;



		

		default:

			DebugUtils.Assert(false, "Invalid state: " + state);

			break;

		}

	}



	private void UpdateRespawning(float dt) {

		timer -= dt;



		UpdateIntermittentVisuals();



		if (timer <= 0)

			FinishedRespawning();

	}



	private void UpdateIntermittentVisuals() {

		if (timer > intermittentTime) {

			SetRespawnMaterial(true);

		}

		else {	//+-- intermittent blinking

			// E.g. timer 0.6 gives index 2, which is even, so the respawn material is on; timer
			// 0.3 gives index 1, so it is off. The material toggles every 0.25 s over the last
			// second.
			int intervalIndex = Mathf.FloorToInt(timer / intermittentInterval);

			bool active = ((intervalIndex % 2) == 0);

			SetRespawnMaterial(active);

		}

	}



	private void FinishedRespawning() {

		player.gameObject.layer = carsLayer;

	

		for (int i = 0; i < colliders.Length; ++i) {

			colliders[i].gameObject.layer = carsLayer;

		}



		SetRespawnMaterial(false);



		state = State.Idle;

	}



	private void SetRespawnMaterial(bool useRespawnMat) {

		for (int i = 0; i < infoRenderers.Length; ++i) {

			// Assigns sharedMaterial, so no material instances are created.
			infoRenderers[i].renderer.sharedMaterial = useRespawnMat ? respawnMaterial : infoRenderers[i].material;

		}



		if (fakeShadow != null) {

			MeshRenderer fakeShadowRenderer = fakeShadow.GetComponent<MeshRenderer>();

			if (fakeShadowRenderer != null) {

				bool on = !useRespawnMat;

				fakeShadow.enabled = on;

				fakeShadowRenderer.enabled = on;

				fakeShadow.transform.renderer.enabled = on;

			}

		}

	}



	public void StartEliminationSequence() {

		state = State.Eliminating;

		timer = eliminationTime;



		player.gameObject.layer = respawningCarLayer;



		for (int i = 0; i < colliders.Length; ++i) {

			colliders[i].gameObject.layer = respawningCarLayer;

		}



		// eliminationMaterial is one loaded asset set on every renderer, so its alpha is reset to
		// 1 here before the fade lowers it.
		Color col = eliminationMaterial.color;

		col.a = 1f;

		eliminationMaterial.color = col;

		for (int i = 0; i < infoRenderers.Length; ++i) {

			infoRenderers[i].renderer.sharedMaterial = eliminationMaterial;

		}



		if (fakeShadow != null) {

			MeshRenderer fakeShadowRenderer = fakeShadow.GetComponent<MeshRenderer>();

			if (fakeShadowRenderer != null) {

				fakeShadow.enabled = false;

				fakeShadowRenderer.enabled = false;

				fakeShadow.transform.renderer.enabled = false;

			}

		}

	}



	private void FinishEliminating() {

		state = State.Eliminated;



		player.gameObject.layer = carsLayer;



		for (int i = 0; i < colliders.Length; ++i) {

			colliders[i].gameObject.layer = carsLayer;

		}



		SetRespawnMaterial(false);



		// Deactivates the player object; Reset does not reactivate it.
		player.gameObject.SetActive(false);

	}



	private void UpdateEliminating(float dt) {

		timer -= dt;



		// E.g. 2 s left of 5 gives alpha 0.4, which reaches 0 as the timer runs out.
		float aux = timer / eliminationTime;

		Color col = eliminationMaterial.color;

		col.a = aux;

		eliminationMaterial.color = col;



		if (timer <= 0)

			FinishEliminating();

	}



	public void OnRespawn(LogicPlayer player) {

		// Ignored while already respawning, eliminating or eliminated, so the no-collision timer
		// is not restarted.
		if (state != State.Idle) return;



		state = State.Respawning;

		timer = timeWithNoCollisions;



		// Uses the event's player argument, which hides the field of the same name.
		player.gameObject.layer = respawningCarLayer;



		for (int i = 0; i < colliders.Length; ++i) {

			colliders[i].gameObject.layer = respawningCarLayer;

		}



		SetRespawnMaterial(true);

	}

}
