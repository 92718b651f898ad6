/*
 * Animates a crosshair while its player holds the missile power-up. Every frame, the arrows
 * transform pulses its scale between 1 and maxScale. Separately, the arrows cycle between waiting
 * for rotationWaitTime and turning from 0 to 90 degrees over rotationDuration, then snapping back
 * to 0. Player must be assigned before the first Update, because Update reads it every frame.
 */
using UnityEngine;

// Animate the gui crosshair sprites for target power-ups.
public class AnimatedCrosshair : MonoBehaviour {
    public enum State {
        WaitingToRotate = 0,
        Rotating,
        Count
    }

    public Transform centerDot;
    public Transform arrows;
    public float rotationDuration = 0.5f;
    public float rotationWaitTime = 1f;
    public float maxScale = 1.5f;
    public float scalePeriod = 2f;

    private LogicPlayer player;

    // Animation state
    private State state;

    // Timers for animation state transitions
    private float rotationTimer;
    private float scaleTimer;

    // Funcion interpolator for state transitions
    private TimedFloatInterpolator rotationInterpolator = new TimedFloatInterpolator(InterpolationType.Sine);
    private TimedFloatInterpolator scaleInterpolator = new TimedFloatInterpolator(InterpolationType.Linear);


    public LogicPlayer Player {
        get { return player; }
        set { player = value; }
    }

    void Start() {

    }

    void Update() {
        float dt = Time.deltaTime;
        // Once the player's power-up is no longer a missile, the object deactivates itself. The
        // rest of this frame's animation still runs, and Update stops being called from the next
        // frame.
        if (player.CurrentPowerUpType != PowerUpType.Missile) {
            gameObject.SetActive(false);
        }

        // Subtracting the period, rather than resetting to zero, keeps the leftover time so the
        // pulse phase doesn't drift when a frame overshoots.
        this.scaleTimer += dt;
        if (this.scaleTimer > scalePeriod) {
            this.scaleTimer -= scalePeriod;
        }

        // This is a triangle wave: the factor rises from 0 to 1 over the first half period and
        // falls back to 0 over the second. With scalePeriod 2 and maxScale 1.5, a timer of 0.5 or
        // 1.5 gives factor 0.5 and scale 1.25, and a timer of 1 gives scale 1.5.
        float halfPeriod = 0.5f * this.scalePeriod;
        float scaleFactor = (this.scaleTimer > halfPeriod) ?
            1f - (this.scaleTimer - halfPeriod) / halfPeriod :
            this.scaleTimer / halfPeriod;
        float scale = Mathf.Lerp(1f, this.maxScale, scaleFactor);
        this.arrows.localScale = new Vector3(scale, scale, scale);

        switch (this.state) {
            case State.WaitingToRotate:
                this.rotationTimer += dt;
                if (this.rotationTimer > this.rotationWaitTime) {
                    // The rotation timer is zeroed on leaving either state, so every wait starts
                    // counting from zero.
                    this.rotationTimer = 0f;
                    this.state = State.Rotating;
                    this.rotationInterpolator.Init(0f, 90f, this.rotationDuration);
                }
                break;
            case State.Rotating:
                float rotAngle = this.rotationInterpolator.Update(dt);
                // The angle is applied only while the interpolator is active. After it ends, the
                // arrows are put back at 0 degrees instead of keeping the last value, and the wait
                // cycle restarts.
                if (this.rotationInterpolator.Active) {
                    this.arrows.localEulerAngles = new Vector3(0f, 0f, rotAngle);
                } else {
                    this.arrows.localEulerAngles = new Vector3(0f, 0f, 0f);
                    this.state = State.WaitingToRotate;
                    this.rotationTimer = 0f;
                }
                break;
        }
	}
}
