/*
 * Lights one panel of a sign at a time and moves the lit panel along panelsInOrder every
 * colorChangePeriod seconds, by swapping the vertex colour arrays on the panels' meshes.
 */
using UnityEngine;

public class IllumCurveSign : MonoBehaviour {

	public Renderer[] panelsInOrder;
	private int currPanel;

	private float timer;
	private MeshFilter[] meshFiltersInOrder;
	private Color[] lightColors, darkColors;

	public float colorChangePeriod = 0.25f;
	public Color illumColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	public Color nonIllumColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);

	private void Start() {

		meshFiltersInOrder = new MeshFilter[panelsInOrder.Length];
		for(int i = 0; i < meshFiltersInOrder.Length; ++i) {
			meshFiltersInOrder[i] = panelsInOrder[i].GetComponent<MeshFilter>();
		}

		// Both colour arrays are sized from the first panel's vertex count and are shared by every
		// panel. Panel 0 starts lit.
		if(meshFiltersInOrder.Length > 0) {
			Mesh firstPanelMesh = (meshFiltersInOrder[0]).mesh;
			int count = firstPanelMesh.vertices.Length;
			lightColors = new Color[count];
			darkColors = new Color[count];
			for(int j = 0; j < count; ++j) {
				lightColors[j] = illumColor;
				darkColors[j] = nonIllumColor;
			}
			meshFiltersInOrder[0].mesh.colors = lightColors;
			for(int i = 1; i < meshFiltersInOrder.Length; ++i) {
				meshFiltersInOrder[i].mesh.colors = darkColors;
			}
		}

	}

	private void Update() {

		timer += Time.deltaTime;
		if(timer >= colorChangePeriod) {
			// Wraps to the first panel after the last one. With 4 panels, panel 3 is followed by
			// panel 0.
			int next = (currPanel + 1) % panelsInOrder.Length;
			ChangeIllumPanel(currPanel, next);
			currPanel = next;
			timer = 0.0f;
		}

	}

	/// <summary>
	/// Only the two panels involved are rewritten at each step. The others keep the dark colours
	/// set in Start.
	/// </summary>
	private void ChangeIllumPanel(int prev, int next) {
		Mesh prevMesh = meshFiltersInOrder[prev].mesh;
		Mesh nextMesh = meshFiltersInOrder[next].mesh;
		prevMesh.colors = darkColors;
		nextMesh.colors = lightColors;
	}

}
