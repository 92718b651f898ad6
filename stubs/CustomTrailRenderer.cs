// Stands in for CustomTrailRenderer (the plugin that draws the pooled trails of one material): holds them, draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class CustomTrailRenderer : MonoBehaviour
{
	public List<TrailEffect> trails = new List<TrailEffect>();
	public Material material;

	public static CustomTrailRenderer CreateTrailRenderer(Material material, TrailManager manager)
	{
		GameObject go = new GameObject("Custom Trail Renderer");
		go.transform.parent = manager.transform;
		CustomTrailRenderer output = go.AddComponent<CustomTrailRenderer>();
		output.material = material;
		return output;
	}
}
