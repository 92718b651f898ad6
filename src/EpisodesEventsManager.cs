/*
 * Lays the episodes out in a horizontal strip and scrolls it so the current episode sits at the
 * origin. A quadratic interpolator eases the scroll position, and a linear one slides the whole
 * strip between zero and hiddenPosition. A third interpolator moves the opened episode between its
 * captured strip transform and the identity. Update advances the scroll and the slide first, then
 * places every episode from those values. The hiding state only becomes Hidden or Visible in an
 * Update that finds the slide finished.
 */
using UnityEngine;

public class EpisodesEventsManager : MonoBehaviour
{
    public Transform[]          eventPositions;
    public UIEpisode[]          episodes;
    
    public AudioClip            selectedSound;
    public AudioClip            unfoldSound;

    // calculus parameters
    public float                transitionsTime = 0.5f;
    public float                shortTransitionsTime = 0.25f;
    public float                focusedEventScale = 1.2f;
    public float                distBetweenEpisodes = 250;

    // for visibility
    public Vector3              hiddenPosition = new Vector3(2000, 0, 0);

    //- privates
    private TimedFloatInterpolator      centerInterpolator = new TimedFloatInterpolator(InterpolationType.QuadraticOver);
    /// <summary>
    /// Offset added to every strip position; it is zero when fully shown and hiddenPosition when
    /// fully hidden.
    /// </summary>
    private Vector3                     hiddenOffset = new Vector3(0, 0, 0);
    private TimedVector3Interpolator    hiddenInterpolator = new TimedVector3Interpolator(InterpolationType.Linear);
    private LocalTransformTimedInterpolator selectedEpisodeInterpolator = new LocalTransformTimedInterpolator(InterpolationType.Linear);

	// calculus members
    private int                 currentEpisode = 0;
    private float               center = 0;
    private HidingState         hidingState = HidingState.Visible;
    /// <summary>
    /// Transform captured from the current episode when it opens; it is the start point for opening
    /// and the end point for closing.
    /// </summary>
    private LocalTransform      selectedEpisodeTrans;
    private AudioSource         audioSource;

    public enum HidingState
    {
        Visible,
        Hidden,
        Hiding,
        Showing
    }

    public HidingState State { get { return hidingState; } }
    /// <summary>
    /// This is true during Hiding, Hidden and Showing, so a strip that is still sliding in counts
    /// as hidden.
    /// </summary>
    public bool IsHidden { get { return hidingState != HidingState.Visible; } }
    public int CurrentEpisode { get { return currentEpisode; } }

    /// <summary>
    /// This is the scroll value that puts the current episode at the origin, for example episode 2
    /// with a spacing of 250 gives 500.
    /// </summary>
    private float IdealCenter {
        get { return currentEpisode * distBetweenEpisodes; }
    }

    void Start()
    {
        InitAudio();

        for (int i=0; i<episodes.Length; i++) {
            episodes[i].Init(this, eventPositions);
            // Only the first episode starts focused, which matches the initial value of
            // currentEpisode.
            episodes[i].Focused = (i == 0);
        }

        // The strip starts off-screen at once, and the next Update turns the Hiding state into
        // Hidden.
        MoveToHiddenPosition(true);
    }

    void Update()
    {
        float       dt = Time.deltaTime;

        // update the center position
        if (!centerInterpolator.Finished) center = centerInterpolator.Update(dt);
        else center = IdealCenter;

        // update the hiding process
        if (!hiddenInterpolator.Finished) {
            hiddenOffset = hiddenInterpolator.Update(dt);
        } else if (hidingState == HidingState.Hiding) {
            hidingState = HidingState.Hidden;
        } else if (hidingState == HidingState.Showing) {
            hidingState = HidingState.Visible;
        }

        // calculate the new position of episodes
        GenerateAndApplyEpisodesPositions();

    }

    public void SelectNextEpisode()
    {
        // The index wraps forward, so with 3 episodes it goes from 2 to 0. The episodes array must
        // be non-empty.
        currentEpisode = (currentEpisode + 1) % episodes.Length;
        // The ease starts from the live center, so retargeting in the middle of a transition does
        // not jump.
        centerInterpolator.Init(center, IdealCenter, transitionsTime);

        for (int i=0; i<episodes.Length; i++) {
            episodes[i].Focused = (i == currentEpisode);
        }
    }

    public void SelectPrevEpisode()
    {
        // The index wraps backward, so from 0 it goes to the last episode.
        currentEpisode = currentEpisode != 0 ? currentEpisode-1 : episodes.Length-1;
        centerInterpolator.Init(center, IdealCenter, transitionsTime);

        for (int i=0; i<episodes.Length; i++) {
            episodes[i].Focused = (i == currentEpisode);
        }
    }

    public void FocusEventInCurrentEpisode(int index)
    {
        // Requests are ignored unless the current episode is open or opening.
        if (!episodes[currentEpisode].Open && !episodes[currentEpisode].Opening) return ;

        episodes[currentEpisode].FocusEvent(index);
    }

	public void HideEventInScreen(int index, bool hide)
	{
		if (!episodes[currentEpisode].Open && !episodes[currentEpisode].Opening) return ;

		episodes[currentEpisode].HideEvent(index, hide);
	}

	public void MoveToHiddenPosition()
	{
		MoveToHiddenPosition(false);
	}

	public void MoveToHiddenPosition(bool forceImmediate)
    {
        hiddenInterpolator.Init(hiddenOffset, hiddenPosition, transitionsTime);
        if (forceImmediate) {
            // The timer is moved to the end of the transition, so the sample taken with a zero
            // step is the final offset.
            hiddenInterpolator.Timer = transitionsTime;
            hiddenOffset = hiddenInterpolator.Update(0);
        }
        hidingState = HidingState.Hiding;
    }

	public void MoveToVisiblePosition()
	{
		MoveToVisiblePosition(false);
	}

    public void MoveToVisiblePosition(bool forceImmediate)
    {
        hiddenInterpolator.Init(hiddenOffset, Vector3.zero, transitionsTime);
        if (forceImmediate) {
            hiddenInterpolator.Timer = transitionsTime;
            hiddenOffset = hiddenInterpolator.Update(0);
        }
        hidingState = HidingState.Showing;
    }

    public void OpenCurrentEpisode()
    {
        episodes[currentEpisode].MoveEventsToScreen(false);
        selectedEpisodeTrans.Init(episodes[currentEpisode].transform);
        // The episode is eased from its place in the strip to the identity transform, which
        // GenerateAndApplyEpisodesPositions then applies every frame.
        selectedEpisodeInterpolator.Init(selectedEpisodeTrans, LocalTransform.Identity, transitionsTime);
    }

    public void CloseCurrentEpisode()
    {
        episodes[currentEpisode].MoveEventsToCube(false);
        // This reverses the opening ease, ending at the transform captured by the last
        // OpenCurrentEpisode.
        selectedEpisodeInterpolator.Init(LocalTransform.Identity, selectedEpisodeTrans, transitionsTime);
    }

    public void UpdateEpisodesLockStatus()
	{
        for (int i = 0; i < episodes.Length; i++) {
			episodes[i].UpdateLockedStatus(i);
		}
    }

    //------------------------------------------------------------------------//
    void GenerateAndApplyEpisodesPositions()
    {
        for (int i=0; i<episodes.Length; i++) {
            // Every episode except an open current one is placed on the strip. Episode i gets
            // center - i*spacing, so with a center of 500 and a spacing of 250, episode 3 lands at
            // -250.
            if (i != currentEpisode || !episodes[i].NotClosed) {
                float   offset = center - i*distBetweenEpisodes;
                Vector3 episodeCenter = hiddenOffset + new Vector3(offset, 0, 0);
                episodes[i].UpdatePosition(episodeCenter);
            } else {
                if (episodes[i].Closing) {
                    // While closing, the end of the ease is rebuilt every frame from the live
                    // scroll and the episode's Z, so it follows any scroll that happens during the
                    // close.
                    float offset = i*distBetweenEpisodes - center;
                    Vector3 episodeCenter = new Vector3(offset, 0, episodes[i].Z);
                    selectedEpisodeTrans.position = episodeCenter;
                    selectedEpisodeInterpolator.End = selectedEpisodeTrans;
                }

                LocalTransform interpolatedTrans;
                if (selectedEpisodeInterpolator.Active) {
                    interpolatedTrans = selectedEpisodeInterpolator.Update(Time.deltaTime);
                } else {
                    // When no ease is running, the open episode is held at the identity transform,
                    // and hiddenOffset does not apply to it.
                    interpolatedTrans = LocalTransform.Identity;
                }
                interpolatedTrans.Apply(episodes[i].transform);
            }
        }
    }

    // Audio
    void InitAudio()
    {
        // An existing AudioSource is reused, and one is added only if none is present.
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null) {
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        // With linear rolloff the volume is full inside minDistance, so these large distances keep
        // the clips effectively unattenuated.
        audioSource.minDistance = 10000;
        audioSource.maxDistance = 20000;
        audioSource.rolloffMode = AudioRolloffMode.Linear;
    }

    internal void PlaySelectedSound()
    {
        // A clip that is not assigned is skipped silently.
        if (selectedSound != null) {
            audioSource.PlayOneShot(selectedSound);
        }
    }

    internal void PlayUnfoldSound()
    {
        if (unfoldSound != null) {
            audioSource.PlayOneShot(unfoldSound);
        }
    }
}
