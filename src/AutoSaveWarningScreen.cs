/*
 * Runs a timed fade-in, hold and fade-out for two labels and a background material, and advances
 * one step per frame in Update through the State values. Callers poll FinishedShowingLogo to learn
 * when the sequence has reached Hidden, where it then stays.
 */
using UnityEngine;

public class AutoSaveWarningScreen : MonoBehaviour {
    public UILabel warningLabel;
    public UILabel warningTitleLabel;
    public MeshRenderer background;

    public float fadeInTime = 1;
    public float fadeOutTime = 1;
    public float showLogoTime = 3;

    public enum State
    {
        FadingIn,
        ShowingLogo,
        FadingOut,
        Hidden
    }

    State state = State.FadingIn;

    /// <summary>
    /// Counts seconds within the current state and is reset to 0 on every transition, so each
    /// duration is measured from the start of its own state.
    /// </summary>
    float timer = 0;

    void Start()
    {

    }

    void Update()
    {
        timer += Time.deltaTime;

        switch(state)
        {
            case State.FadingIn:

                // For example, with fadeInTime 1 and timer 0.25 the alpha is 0.25. Clamp01 keeps
                // it within 0..1 when a frame overshoots the duration.
                float alphaFadeIn = Mathf.Clamp01(timer / fadeInTime);
                warningLabel.alpha = alphaFadeIn;
                warningTitleLabel.alpha = alphaFadeIn;

                background.material.color = new Color(1, 1, 1, alphaFadeIn);

                if (timer >= fadeInTime)
                {
                    timer = 0;
                    state = State.ShowingLogo;
                    warningLabel.alpha = 1.0f;
                    warningTitleLabel.alpha = 1.0f;
                }

                break;

            case State.ShowingLogo:

                background.material.color = Color.white;

                if ((timer >= showLogoTime) )
                {
                    timer = 0;
                    state = State.FadingOut;
                }

                break;
            case State.FadingOut:

                // Mirrors the fade-in. For example, with fadeOutTime 1 and timer 0.25 the alpha is
                // 0.75, and it reaches 0 at the end.
                float alphaFadeOut = 1.0f - Mathf.Clamp01(timer / fadeOutTime);
                warningLabel.alpha = alphaFadeOut;
                warningTitleLabel.alpha = alphaFadeOut;

                background.material.color = new Color(1, 1, 1, alphaFadeOut);

                if (timer >= fadeOutTime)
                {
                    timer = 0;
                    // Hidden has no case in the switch, so from now on Update only keeps adding to
                    // timer and the alphas stay at 0.
                    state = State.Hidden;
                }

                break;
        }
    }

    public bool FinishedShowingLogo()
    {
        return state == State.Hidden;
    }
}
