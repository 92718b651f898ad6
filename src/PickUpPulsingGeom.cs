using UnityEngine;

// A class to pulse colors of a geometry (alpha and color)
[RequireComponent(typeof(Renderer))]
public class PickUpPulsingGeom : MonoBehaviour {
	public Color initialColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	public Color finalColor = new Color(1, 1, 1, 1);
	public float period = 1.0f;
	
	private bool pulsingUp = true;
	private float timer = 0;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		float dt = Time.deltaTime;

		// The timer moves back and forth between 0 and period, so one full pulse cycle takes 2 ×
		// period. A period of 0 would divide by zero at t.
		if(this.pulsingUp) {
			this.timer += dt;
			
			if(this.timer >= this.period) {
				this.pulsingUp = false;
				this.timer = this.period;
			}
		} else {
			this.timer -= dt;
			
			if(this.timer <= 0) {
				this.pulsingUp = true;
				this.timer = 0;
			}
		}
		
		float t = this.timer/this.period;
		Color color = Color.Lerp(this.initialColor, this.finalColor, t);
		// Reading renderer.material gives this renderer its own material instance, so the pulse
		// does not change other objects that share it.
		this.renderer.material.color = color;
	}
}
