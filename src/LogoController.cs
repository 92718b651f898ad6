using UnityEngine;

/// <summary>
/// Controls the appearance of the Logo on start, while it is active it doesn't 
/// do anything else in the game. 
/// </summary>
public class LogoController : MonoBehaviour 
{
    public enum State
    {
        FadingIn,
        ShowingLogo,
        FadingOut,
        Hidden
    }
    private State state = State.FadingIn;

    public float fadeInTime = 1.0f;
    public float fadeOutTime = 1.0f;
    public float showLogoTime = 3.0f;

    private float timer = 0.0f;
	// Use this for initialization
	void Start () 
    {
	}
	
	// Update is called once per frame
	void Update () 
    {
        timer += Time.deltaTime;

        // Update alpha based on current state
        switch(state)
        {
            case State.FadingIn:
            {
                // alpha from 0.0 to 1.0 in fadeInTime seconds
                float alpha = Mathf.Clamp01(timer / fadeInTime);
                // A new material colour is set every frame, and only alpha varies. The colour
                // stays white.
                renderer.material.color = new Color(1.0f, 1.0f, 1.0f, alpha);
                if (timer >= fadeInTime)
                {
                    timer = 0.0f;
                    state = State.ShowingLogo;
                }
            }
            break;
            
            case State.ShowingLogo:
            {
                renderer.material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                if (timer >= showLogoTime)
                {
                    timer = 0.0f;
                    state = State.FadingOut;
                }
            }
            break;

            case State.FadingOut:
            {
                // alpha from 1.0 to 0.0 in fadeOutTime seconds
                float alpha = 1.0f - Mathf.Clamp01(timer / fadeOutTime);
                renderer.material.color = new Color(1.0f, 1.0f, 1.0f, alpha);
                if (timer >= fadeOutTime)
                {
                    timer = 0.0f;
                    state = State.Hidden;
                }
            }
            break;
        }
	}

    public bool FinishedShowingLogo()
    {
        // Hidden is terminal: once reached, the logo stays invisible.
        return state == State.Hidden;
    }
}
