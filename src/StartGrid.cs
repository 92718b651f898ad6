/*
 * Places cars on a grid of eight slots laid out in the object's local space, draws the slots for
 * debugging and in the editor, and plays race effects in timed waves. CalculatePlayersPos fills
 * gridPositions and is rerun by the gizmo and editor drawing. Start uses it to put each
 * LogicPlayer on the ground at its slot, with the front slots taken when fewer than eight race.
 * PlayStartRaceEffects and PlayFinishRaceEffects reset the wave counter to zero, and Update then
 * fires one wave of finishRaceEffects at each timeBetweenWaves step until every wave has played.
 */
using UnityEngine;

public class StartGrid : DebugRenderObj {
	public const int MaxPlayersInGrid = 8;

	public int				numPlayersPerLine	=	4;
	public float			gridWidth			=	12.0f;
	public float			gridLength			=	24.0f;

	public Transform		finishRaceEffectsParent;
	public ParticleSystem[]	startRaceEffects;
	public ParticleSystem[]	finishRaceEffects;
	public int				numEffectsPerWave	=	2;
	public float			timeBetweenWaves	=	0.25f;

	/// <summary>
	/// World-space slot centres; index 0 is the rearmost slot and 7 the front one, as
	/// CalculatePlayersPos stores them in reverse.
	/// </summary>
	private Vector3[]		gridPositions		=	new Vector3[MaxPlayersInGrid];

	private Vector3 DefaultCarSize {
		get { return new Vector3(2.0f, 1.5f, 4.0f); }
	}

	/// <summary>
	/// Stays at uint.MaxValue until InitEffects runs, and numWaves is 0 until then, so Update plays
	/// nothing before Start.
	/// </summary>
	private uint			currWave			=	uint.MaxValue;
	private Material		trackEditorRenderMat;

	private bool			finishRaceEffectsPlayed;
	private float			effectsTimer;
	private uint			numWaves;

	void Start () {
		CalculatePlayersPos();

		// set the players in the right position
		Object[] players = FindObjectsOfType(typeof(LogicPlayer));
		int numPlayers = GameSetupInfo.Instance.NumPlayers;
		// With 6 racers this is 2, so player indices 0..5 take slots 2..7, the ones nearest the
		// front.
		int firstPlayerUsed = MaxPlayersInGrid - numPlayers;
		for (int i = 0; i < players.Length; i++) {
			LogicPlayer player = players[i] as LogicPlayer;
			int playerPosIndex = firstPlayerUsed + player.playerIndex;
			
			if (player != null) {
				Vector3 groundpos = LogicPlayer.FindGroundPos(gridPositions[playerPosIndex]);
				player.transform.position = groundpos;
				// Every car faces along the grid object's forward direction.
				player.transform.rotation = transform.rotation;
			}
		}

		trackEditorRenderMat = EditorRenderHelper.Instance.RenderMat;

		InitEffects();
	}

	void OnDrawGizmos() {
		CalculatePlayersPos();
		Gizmos.matrix = transform.localToWorldMatrix;
		
		Gizmos.color = new Color(0.1f, 1.0f, 0.8f);
		Gizmos.DrawCube(Vector3.zero, new Vector3(2.0f, 2.0f, 2.0f));
		
		Gizmos.color = Color.white;
		for (int i = 0; i < MaxPlayersInGrid; i++) {
			// Gizmos.matrix holds the object's transform, so world positions are brought back to
			// local space before drawing.
			Vector3 pos = transform.InverseTransformPoint(gridPositions[i]);
			Gizmos.DrawWireCube(pos, DefaultCarSize);
		}

		// now the "finish line"
		float z = 0.5f * gridLength + DefaultCarSize.z * 0.5f + 1.0f;
		// The line lies one unit past the front car: with gridLength 24 it is at z = 12 + 2 + 1 =
		// 15.
		Gizmos.DrawLine(new Vector3(-0.5f * gridWidth, 0.0f, z), new Vector3(0.5f * gridWidth, 0.0f, z));

		Gizmos.matrix = Matrix4x4.identity;
	}

	void Update () {
		// Runs only while a wave is pending; InitEffects and Reset set currWave to numWaves, which
		// stops the waves.
		if (currWave < numWaves) {
			UpdateFinishRaceEffects();
		}	
	}

	public override void DebugRender() {
		if (Track.DebugRenderTrack) {
			float sizeDx = 0.5f * DefaultCarSize.x;
			float sizeDz = 0.5f * DefaultCarSize.z;

			foreach (Vector3 gridPos in gridPositions) {
				Vector3[] corners = new Vector3[4];
				corners[0] = gridPos - sizeDx * transform.right - sizeDz * transform.forward;
				corners[1] = gridPos + sizeDx * transform.right - sizeDz * transform.forward;
				corners[2] = gridPos + sizeDx * transform.right + sizeDz * transform.forward;
				corners[3] = gridPos - sizeDx * transform.right + sizeDz * transform.forward;

				DrawHelper.DrawQuad(corners[0], corners[1], corners[2], corners[3], Color.white);
			}

			// now the "finish line"
			float z = 0.5f * gridLength + DefaultCarSize.z * 0.5f + 1.0f;
			Vector3 p1 = transform.position + z * transform.forward - 0.5f * gridWidth * transform.right;
			Vector3 p2 = transform.position + z * transform.forward + 0.5f * gridWidth * transform.right;
			DrawHelper.DrawLine(p1, p2, Color.white);
		}
	}

	/// <summary>
	/// Setting currWave to numWaves stops any waves still pending, and clearing the flag lets
	/// PlayFinishRaceEffects run again.
	/// </summary>
	public void Reset() {
		finishRaceEffectsPlayed = false;
		currWave = numWaves;
		effectsTimer = 0.0f;
	}

	public Vector3 GetPlayerPosition(int index) {
		return gridPositions[index];
	}

	public void CalculatePlayersPos() {
		float stepSizeX = gridWidth / numPlayersPerLine;
		// Each slot gets its own depth step rather than each line: 24 units over 8 slots is 3
		// units per slot.
		float stepSizeZ = gridLength / MaxPlayersInGrid;

		for (int i = 0; i < MaxPlayersInGrid; i++) {
			// With 4 per line over a width of 12, columns are at -4.5, -1.5, 1.5 and 4.5; i = 5
			// gives column 1, so x = -1.5, and z = 12 - 15 = -3.
			float x = ((0.5f + (i % numPlayersPerLine)) * stepSizeX) - 0.5f * gridWidth;
			float z = (0.5f * gridLength) - i * stepSizeZ;
			Vector3 pos = new Vector3(x, 0, z);

			gridPositions[MaxPlayersInGrid - i - 1] = transform.TransformPoint(pos);
		}
	}

	public void RenderEditorLines() {
		CalculatePlayersPos();
		// Uses the material cached in Start, so Start must have run first.
		trackEditorRenderMat.SetPass(0);
		GL.Begin(GL.LINES);
		GL.PushMatrix();

		// render "start race cars"
		GL.Color(new Color(1.0f, 1.0f, 1.0f));
		for (int i = 0; i < gridPositions.Length; i++)
			RenderStartPositionLines(gridPositions[i]);
		
		GL.PopMatrix();
		GL.End();
	}

	private void RenderStartPositionLines(Vector3 pos) {
		Vector3 dx = transform.right;
		Vector3 dz = transform.forward;

		// Four edges as vertex pairs, since GL.LINES draws one segment for every two vertices.
		GL.Vertex(pos + -0.5f*DefaultCarSize.x * dx + -0.5f*DefaultCarSize.z * dz);
		GL.Vertex(pos + 0.5f*DefaultCarSize.x * dx + -0.5f*DefaultCarSize.z * dz);
		
		GL.Vertex(pos + 0.5f*DefaultCarSize.x * dx + -0.5f*DefaultCarSize.z * dz);
		GL.Vertex(pos + 0.5f*DefaultCarSize.x * dx + 0.5f*DefaultCarSize.z * dz);
		
		GL.Vertex(pos + 0.5f*DefaultCarSize.x * dx + 0.5f*DefaultCarSize.z * dz);
		GL.Vertex(pos + -0.5f*DefaultCarSize.x * dx + 0.5f*DefaultCarSize.z * dz);
		
		GL.Vertex(pos + -0.5f*DefaultCarSize.x * dx + 0.5f*DefaultCarSize.z * dz);
		GL.Vertex(pos + -0.5f*DefaultCarSize.x * dx + -0.5f*DefaultCarSize.z * dz);
	}

	private void InitEffects() {
		// Integer division: 6 effects at 2 per wave give 3 waves, and there is still one wave when
		// there are fewer effects than one wave holds.
		numWaves = (uint)Mathf.Max(1, finishRaceEffects.Length / numEffectsPerWave);
		currWave = numWaves;
		effectsTimer = 0.0f;

	}

	public void PlayStartRaceEffects() {
		currWave = 0;
		effectsTimer = 0;
	}

	public void PlayFinishRaceEffects() {
		// Finish effects play only once until Reset clears this flag; PlayStartRaceEffects has no
		// such check.
		if (finishRaceEffectsPlayed)
			return;

		currWave = 0;
		finishRaceEffectsPlayed = true;
		effectsTimer = 0;
	}

	private void UpdateFinishRaceEffects() {
		float dt = Time.deltaTime;
		effectsTimer += dt;

		// Wave k fires once the timer reaches k * timeBetweenWaves, so wave 0 fires on the first
		// frame and, at 0.25 s spacing, wave 2 at 0.5 s; no more than one wave fires per frame.
		if (effectsTimer >= (currWave * timeBetweenWaves)) {
			int firstParticleThisWave = (int)(currWave * numEffectsPerWave);
			// Clamped so a last, partial wave stays inside the array.
			int lastParticle = Mathf.Min(finishRaceEffects.Length, firstParticleThisWave + numEffectsPerWave);
			for (int i = firstParticleThisWave; i < lastParticle; i++) {
				// Play(true) also starts the particle system's children.
				finishRaceEffects[i].Play(true);
				if (finishRaceEffects[i].audio != null)
					finishRaceEffects[i].audio.Play();
			}
			
			currWave++;
		}

	}
}
