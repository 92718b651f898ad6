/*
 * A collectible coin that spins about its local Y axis while it can be picked up. When a car's
 * trigger collider touches it, a human, non-replay player is credited: the race's coin count and
 * the user's coin stat both go up, a sound plays and a metric is recorded. A pick-up animation
 * then shrinks the coin and pulls it toward the car, after which its renderers are hidden. Once
 * the respawn time taken from the manager runs out, the renderers come back and the coin can be
 * collected again. No coin is collected until a manager has been assigned through Manager.
 */
using UnityEngine;

public enum CoinType
{
    BronzeCoin,
    SilverCoin,
    GoldCoin,
}

public class Coin : MonoBehaviour
{
    private bool isEnabled = true;
    private float timer;
    private CoinManager manager;

    // Rotation
    public float degsPerSecond = 90.0f;

    // Scale/Collect animation
    public float pickUpAnimTime = 0.25f;
    /// <summary>
    /// scaleInterpolator runs from 1 to 0 over pickUpAnimTime, and its Active and Finished flags
    /// drive the whole animation. posInterpolator runs from 0 to 1 in step with it and is used as a
    /// lerp factor toward the car.
    /// </summary>
    private TimedFloatInterpolator scaleInterpolator = new TimedFloatInterpolator(InterpolationType.Quadratic);
    private TimedFloatInterpolator posInterpolator = new TimedFloatInterpolator(InterpolationType.Linear);

    Renderer[] renderers;
    LogicPlayer player;
    Vector3 origLocalPos;
    Vector3 origLocalScale;

    public CoinManager Manager
    {
        get { return manager; }
        set { manager = value; }
    }

    private void Start()
    {
        // Get clilds renderers
        renderers = GetComponentsInChildren<Renderer>(true);

        // Store some values
        origLocalPos = transform.localPosition;
        origLocalScale = transform.localScale;
    }

    private void Update()
    {
        float dt = Time.deltaTime;

        if (!isEnabled)
        {
            if (scaleInterpolator.Active)
            {
                float scale = scaleInterpolator.Update(dt);
                float pos = posInterpolator.Update(dt);

                transform.localScale = scale* origLocalScale;
                // The lerp starts from the coin's current position each frame, so the pull toward
                // the car compounds. When the factor reaches 1, the coin sits exactly on the car.
                transform.position = Vector3.Lerp(transform.position, player.transform.position, pos);

                // The original local transform is restored before hiding, so the coin reappears in
                // its place at full size. Clearing player drops the reference to the car.
                if (scaleInterpolator.Finished)
                {
                    transform.localPosition = origLocalPos;
                    transform.localScale = origLocalScale;
                    player = null;
                    HideRenderer();
                }
            }

            // The countdown also runs while the animation plays. With timeToRespawnCoins 30 and
            // pickUpAnimTime 0.25, the coin is visible again 30 s after pickup, hidden for about
            // 29.75 s.
            timer -= dt;

            if (timer <= 0.0f)
            {
                timer = 0.0f;
                isEnabled = true;

                // Set renderers to active
                foreach (Renderer rend in renderers)
                {
                    rend.enabled = true;
                }
            }
        }
        else
        {
            // Rotate
            Vector3 euler = transform.localEulerAngles;
            // The coin spins only while it can be collected.
            euler.y += degsPerSecond * dt;
            transform.localEulerAngles = euler;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (manager == null || !isEnabled)
        {
            return;
        }

        // The trigger collider must be a child of the car's LogicPlayer object; anything else is
        // ignored. AI cars and cars in replay never collect coins.
        player = other.transform.parent != null ? 
            other.transform.parent.GetComponent<LogicPlayer>() : 
            null;

        // Only the local human player during live play collects. AI cars and replays pass through
        // the coin without effect.
        if (player != null && !player.IsAIPlayer && !player.InReplay)
        {
            // Give the car a coin
            RaceResultsInfo resultsInfo = GameSetupInfo.Instance.Results;
            ++resultsInfo.NumCoinsCollected;

            // Disable
            Disable(manager.timeToRespawnCoins);

            // Play sound
            CarSoundController car = player.GetComponent<CarSoundController>();
            if (car != null)
            {
                car.PlayCoinCollectedSound();
            }

            // Collect metric
            MetricsManager.Instance.RecordMetricsEvent(new CoinAcquiredMetrics(player));

            // Increase number of collected coins
            ++GameSetupInfo.Instance.User.Stats.coinsCollected;
        }
    }

    /// <summary>
    /// Starts the pick-up animation. The renderers stay on until the animation finishes, and the
    /// coin is collectable again after timeToReEnable seconds.
    /// </summary>
    public void Disable(float timeToReEnable)
    {
        // Set timer
        timer = timeToReEnable;
        isEnabled = false;
        scaleInterpolator.Init(1.0f, 0.0f, pickUpAnimTime);
        posInterpolator.Init(0.0f, 1.0f, pickUpAnimTime);
    }

    private void HideRenderer()
    {
        // Set children renderers to inactive
        foreach (Renderer rend in renderers)
        {
            rend.enabled = false;
        }
    }
}
