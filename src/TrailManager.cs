/*
 * Groups TrailEffect components by material, keeping one CustomTrailRenderer per material that is
 * created on first use, and registers each trail with it at most once. GetTrailManager returns an
 * existing TrailManager from the scene, or creates a new object holding one.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrailManager : MonoBehaviour
{
	private List<CustomTrailRenderer> renderers = new List<CustomTrailRenderer>();

	void Start() { }
	
	public void AddTrail(TrailEffect trail) {
		CustomTrailRenderer trailRenderer = FindOrCreateTrailRenderer(trail.material);
		
		int indexInList = trailRenderer.trails.IndexOf(trail);
		if (indexInList < 0) {
			trailRenderer.trails.Add(trail);
		}
	}
	
	public void RemoveTrail(TrailEffect trail) {
		// Looked up by the trail's current material, so a trail whose material changed since
		// AddTrail is not found; removal never creates a renderer.
		CustomTrailRenderer trailRenderer = FindTrailRenderer(trail.material);
		if (trailRenderer == null) {
			return;
		}
		
		int indexInList = trailRenderer.trails.IndexOf(trail);
		if (indexInList < 0) {
			return;
		}
		
		trailRenderer.trails.RemoveAt(indexInList);
	}
	
	private CustomTrailRenderer FindTrailRenderer(Material mat) {
		CustomTrailRenderer output = null;
		
		// Stops at the first renderer whose material matches.
		for (int i = 0; i < renderers.Count && output == null; i++) {
			if (renderers[i].material == mat) {
				output = renderers[i];
			}
		}
		
		return output;
	}

	private CustomTrailRenderer FindOrCreateTrailRenderer(Material mat) {
		CustomTrailRenderer output = null;
		
		for (int i = 0; i < renderers.Count && output == null; i++) {
			if (renderers[i].material == mat) {
				output = renderers[i];
			}
		}
		
		if (output == null) {
			output = CustomTrailRenderer.CreateTrailRenderer(mat, this);
			renderers.Add(output);
		}
		
		return output;
	}
	
	public static TrailManager GetTrailManager() {
		TrailManager output = FindObjectOfType(typeof (TrailManager)) as TrailManager;
		if (output == null) {
			GameObject newTrailManagerObj = new GameObject("Trail Renderer Manager");
			output = newTrailManagerObj.AddComponent<TrailManager>();
		}
		
		return output;
	}
}
