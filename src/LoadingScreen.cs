/*
 * Animates a localized loading label by adding one dot each second, cycling from no dots to three
 * dots and back.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour 
{
    private UILabel loadingLabel;
    private string loadingText;
    private string dots = string.Empty;
    private float timer = 0.0f;

	// Use this for initialization
	void Start () 
    {
        loadingLabel = GetComponentInChildren<UILabel>();
        if (loadingLabel != null)
        {
            loadingText = Localization.instance.Get("LOADING");
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        timer += Time.deltaTime;
        // The timer is set back to zero instead of being reduced by one second, so each step lasts
        // slightly over a second.
        if (timer > 1.0f)
        {
            if (dots.Length == 3)
            {
                dots = string.Empty;
            }
            else
            {
                dots += '.';
            }

            if (loadingLabel != null)
            {
                loadingLabel.text = loadingText + dots;
            }

            timer = 0.0f;
        }
	}
}
