using UnityEngine;
using System.Collections.Generic;

// The 8-ball power-up object has forward velocity, with gravity and explosion logic added to the regular logic
public class Ball8 : BasePowerUpObject {
    public float maxLifetime = 10.0f;
    public float speed = 100.0f;
    public float speedToConsiderStopped = 20.0f;
    public float timeStoppedToDisappear = 1.0f;
    public float timeToKeepApplyingForcesToMoveForward = 0.5f;
    public float extraGravity = 20.0f;
    public float initialScale = 0.0f;

    // Parameters for explosion of car collided by this object
    public float explosionForce = 15.0f;
    public float explosionLateralForce = 5.0f;
    public float explosionAngularImpulse = 6.0f;
    public float slipperyCoefForExplosionCar = 0.25f;
    public float explosionEffectDuration = 0.5f;
    public float timeToStartReducingExplosionForce = 0.25f;
    public float timeToReachFullSize = 0.25f;
    public float timeToDestroyAfterExplosion = 2.0f;
    public AudioClip explosionSound;
    public float explosionSoundVolume = 1.0f;
    public ParticleSystem explosionFXParent;

    // SFX for shooting the power-up object on the track
    public AudioClip throwBall8Sound;
    public float throwBall8Volume = 1.0f;
    private float timer = 0.0f;
    private float timeStopped = 0.0f;

    // Reference to opponents that have already collided with it
    private List<Car> ignoreCars = new List<Car>(8);
    private bool autoDestroyTriggered = false;
    private MeshRenderer ballRenderer;
    private SphereCollider ballCollider;

    private Quaternion initialexplosionFXRotation;


    public override PowerUpType Type {
        get { return PowerUpType.Ball8; }
    }

    void Start() {
        // Prepare explosion sound source
        if (explosionSound != null) {
            // AddComponent is used only when no AudioSource exists. The audio property is then
            // read again to pick up the new one.
            if (audio == null) {
                this.gameObject.AddComponent<AudioSource>();
            }
            audio.clip = explosionSound;
            audio.volume = explosionSoundVolume;
            audio.playOnAwake = false;
            audio.loop = false;
        }

        ballRenderer = GetComponentInChildren<MeshRenderer>();
        ballCollider = GetComponentInChildren<SphereCollider>();

        // Apply initial velocity
        rigidbody.velocity = this.transform.forward * speed;

        if (explosionFXParent != null) {
            initialexplosionFXRotation = explosionFXParent.transform.rotation;
        }
    }

    void Update() {
        float dt = Time.deltaTime;
        timer += dt;

        if (!autoDestroyTriggered) {
            // Change size dynamically

            // Modify the ball's scale with time
            float scaleFactor = 1.0f;
            if (timer < timeToReachFullSize) {
                scaleFactor = (timer / timeToReachFullSize);
            }
            transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);

            float vel = this.rigidbody.velocity.magnitude;
            if (vel < speedToConsiderStopped) {
                timeStopped += dt;
            }
            // The timeStopped total never resets, so short slow-downs add up over the ball's life.
            if (timer >= maxLifetime || timeStopped >= timeStoppedToDisappear) {
                AutoDestroy();
            }
        } else {
            // Wait for the sound effect to stop
            if (timer > timeToDestroyAfterExplosion) {
                this.gameObject.SetActive(false);
                Destroy(this.gameObject);
            }
        }
    }

    void FixedUpdate() {
        float dt = Time.fixedDeltaTime;

        if (!autoDestroyTriggered) {
            Vector3 vel = rigidbody.velocity;
            if (timer < this.timeToKeepApplyingForcesToMoveForward && vel.magnitude < speed) {
                // Force needed to make up the speed gap in one physics step, F = Δv·m/dt. It
                // pushes along the current velocity, so a ball with no velocity gets no push.
                float diff = (speed - vel.magnitude) * rigidbody.mass / dt;
                Vector3 force = diff * vel.normalized;

                rigidbody.AddForce(force, ForceMode.Force);
            }
        }

        // Extra downward acceleration applies even after the explosion, but gravity is turned off
        // then.
        rigidbody.AddForce(new Vector3(0, -extraGravity, 0), ForceMode.Acceleration);
    }

    void OnCollisionEnter(Collision collision) {
        if (autoDestroyTriggered) {
            return;
        }

        // Check if it is colliding with a Car
        Collider collider = collision.collider;
        // Car colliders are expected to sit on child objects, with the Car component one level up
        // on the parent.
        Transform transform = collider.transform.parent;
        Car car = (transform != null) ? transform.GetComponent<Car>() : null;
        // Each car is hit only once per ball, and the thrower is never hit.
        if (car == null || car == owner || ignoreCars.IndexOf(car) >= 0) {
            return;
        }

        // For metrics accounting
        MetricsManager.Instance.RecordMetricsEvent(new PowerUpEffectMetrics(car.logicPlayer, Type));

        // Cause a small explosion
        ApplyExplosionToPlayer(car);

        // Ignore this car from now on
        this.ignoreCars.Add(car);
    }

    private void ApplyExplosionToPlayer(Car car) {
        // Calculate apoplied force on player
        var forceDir = -car.transform.forward;
        var force = forceDir * explosionForce * car.mass;

        // The explosion effect has some lateral force too
        var impulse = new Vector3(0, 0, 0);

        var diff = car.transform.position - this.transform.position;
        var dot = Vector3.Dot(diff, this.transform.right);
        // The car is pushed away from the ball's centre line, to whichever side it is on relative
        // to the ball's right axis.
        var lateralSign = (dot >= 0) ? 1.0f : -1.0f;
        var lateralForce = explosionLateralForce * car.mass * lateralSign * this.transform.right;
        force += lateralForce;

        // Randomize right-up-front component of the angular impulse
        var angularSign = Random.Range(0, 2) != 0 ? 1.0f : -1.0f;
        impulse = new Vector3(0, angularSign * 1.0f * this.explosionAngularImpulse, 0);

        // Slippery wheels (to make the power-up effect more noticeable)
        car.SetSlipperyWheels(this.slipperyCoefForExplosionCar, this.explosionEffectDuration);

        // Tell the car to be affected by explosion effect
        car.AffectedByExplosion(force, impulse, explosionEffectDuration, timeToStartReducingExplosionForce);
    }

    private void AutoDestroy() {
        if (explosionFXParent != null) {
            explosionFXParent.Play(true);
        }

        // Straighten it
        this.transform.rotation = Quaternion.identity;
        this.rigidbody.angularVelocity = new Vector3(0, 0, 0);
        this.rigidbody.velocity = new Vector3(0, 0, 0);
        this.rigidbody.useGravity = false;

        if (this.explosionSound != null) {
            audio.Play();
        }
        
        ballRenderer.enabled = false;
        ballCollider.enabled = false;
        autoDestroyTriggered = true;

        // Set timer to 0 (to count  before destroying object)
        timer = 0;
    }
}
