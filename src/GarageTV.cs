/*
 * Animates a TV screen with moving noise and a flickering light: Start copies the screen mesh's
 * original UVs, and every changingPeriod seconds Update picks a new random light intensity and
 * slides the screen's horizontal texture window to a random offset.
 */
using UnityEngine;

public class GarageTV : MonoBehaviour {
	
	public Light tvLight;
	public MeshRenderer screen;

	private float timer;
	private Vector2[] normUVs, uvs;

	public float changingPeriod = 0.05f;

	public float maxLightIntensity = 1.0f;
	public float minLightIntensity = 0.8f;

	public float screenSnowURange = 0.5f;

	private Mesh ScreenMesh {
		get {
			MeshFilter filter = screen.GetComponent<MeshFilter>();
			// In Unity, MeshFilter.mesh gives this object its own mesh instance, so UV edits
			// change only this screen.
			Mesh mesh = filter != null ? filter.mesh : null;
			return mesh;
		}
	}

	private void Start() {

		FillSnowVertsUVNormCoords();

	}

	private void Update() {

		float dt = Time.deltaTime;
		timer += dt;

		if(timer >= changingPeriod) {

			// The timer is reset to zero rather than having the period subtracted, so any time
			// beyond the period is dropped.
			timer = 0;

			if(tvLight != null) {
				float rndIntensity = Random.Range(minLightIntensity, maxLightIntensity);
				tvLight.intensity = rndIntensity;
			}
			GenerateNewSnowScreen();

		}

	}

	private void FillSnowVertsUVNormCoords() {

		if(screen == null) {
			return;
		}

		Mesh mesh = ScreenMesh;
		if(mesh == null) {
			normUVs = new Vector2[0];
			return;
		}

		// normUVs keeps the original coordinates as the fixed source for every later remap. uvs is
		// the buffer written back to the mesh.
		Vector2[] oldUVs = mesh.uv;
		normUVs = new Vector2[oldUVs.Length];
		uvs = new Vector2[oldUVs.Length];

		for(int i = 0; i < normUVs.Length; ++i) {
			normUVs[i] = oldUVs[i];
			uvs[i] = new Vector2(0.5f * oldUVs[i].x, oldUVs[i].y);
		}

	}

	private void GenerateNewSnowScreen() {

		if(screen == null) {
			return;
		}

		Mesh mesh = ScreenMesh;
		if(mesh == null) {
			return;
		}

		// Each vertex's original u is remapped into [uOffset, uOffset + screenSnowURange]. For
		// example, an offset of 0.3 and a range of 0.5 send u 0 to 0.3 and u 1 to 0.8, and u can
		// go above 1.
		float uOffset = Random.Range(0.0f, 1.0f);
		float endU = uOffset + screenSnowURange;
		for(int i = 0; i < uvs.Length; ++i) {
			float newU = Mathf.Lerp(uOffset, endU, normUVs[i].x);
			uvs[i].x = newU;
		}

		mesh.uv = uvs;

	}

}
