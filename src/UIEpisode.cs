/*
 * Animates one episode as a cube of six event faces that can open out onto fixed screen slots and
 * fold back again. Init lays out the cube and the screen targets. After that, Update advances each
 * frame the open/close state machine, a scale pulse that runs only while focused, a spin that runs
 * only while Closed, and a Z offset, then writes every face's interpolated transform to its event
 * object. MoveEventsToScreen and MoveEventsToCube start transitions, and UpdateState completes
 * them by polling face 5's interpolator; faces 1 to 5 unfold one after another when opening.
 * Nothing animates until Init has run, and the manager passed there supplies timings, scales and
 * sounds.
 */
using UnityEngine;

public class UIEpisode : MonoBehaviour
{
	public enum EpisodeState
	{
		Closed,
		MovingToScreenPos,
		Unfolding,
		Open,
		Closing
	}
	
	// State
	private EpisodeState state;
	public EpisodeState State { get { return state; } }
	public bool NotClosed { get { return state != EpisodeState.Closed; } }
	public bool Closed { get { return state == EpisodeState.Closed; } }
	public bool Open { get { return state == EpisodeState.Open; } }
	public bool Opening { get { return state == EpisodeState.MovingToScreenPos || state == EpisodeState.Unfolding; } }
	public bool Closing { get { return state == EpisodeState.Closing; } }

	// Focus & Position
	private bool focused = true;
	/// <summary>
	/// Changing focus starts an interpolation of z toward 0 when focused or unfocusedZ when not,
	/// and restarts the beat timer at scaleBeatingOffset. Setting the same value again does
	/// nothing. Before Init the manager is null, so a 0.5 second transition is used.
	/// </summary>
	public bool Focused
	{
		get	   { return focused; }
		set
		{
			if (value != focused)
			{
				focused = value;
				float toZ = 0f;
				if (!focused)
				{
					toZ = unfocusedZ;
				}
				float time = (manager != null) ? manager.transitionsTime : 0.5f;
				zInterpolator.Init(z, toZ, time);
				
				scaleBeatingTimer = scaleBeatingOffset;
			}
		}
	}
	
	// Events
	public UIEpisodeEvent[] events = new UIEpisodeEvent[6];
	
	// Manager
	private EpisodesEventsManager manager;
	
	// Editable Properties
	public float size = 100f;
	public float minRotationSpeed = 90f;
	public float maxRotationSpeed = 180f;
	/// <summary>
	/// Depth added to the episode while unfocused; UpdatePosition adds the current z to the
	/// position it is given.
	/// </summary>
	public float unfocusedZ = 200f;
	/// <summary>
	/// Multiplies the spin speed while unfocused, e.g. 0.25 turns 120 degrees per second into 30.
	/// </summary>
	public float unfocusedRotationFactor = 0.25f;
	public float unfoldingTime = 0.2f;
	public float scaleBeatingPeriod = 2.5f;
	public float scaleBeatingIntensity = 1.25f;
	/// <summary>
	/// Start value of the beat timer after a focus change, so a value closer to scaleBeatingPeriod
	/// makes the first pulse come sooner.
	/// </summary>
	public float scaleBeatingOffset = 0f;
	public float scaleBeatingLength = 0.25f;
	public int index;
	
	// Event Transforms
	private LocalTransform[] eventTransforms = new LocalTransform[6];
	/// <summary>
	/// One interpolator per face. Init creates them, so methods that use them must not run before
	/// Init.
	/// </summary>
	private LocalTransformTimedInterpolator[] eventInterpolators = new LocalTransformTimedInterpolator[6];
	
	// Target Transforms (Cube)
	private LocalTransform[] cubeTransforms = new LocalTransform[6];
	
	// Target Transforms (Screen)
	private LocalTransform[] screenTransforms = new LocalTransform[6];
	
	// Z
	private float z = 0f;
	public float Z { get { return z; } }
	private TimedFloatInterpolator zInterpolator = new TimedFloatInterpolator(InterpolationType.QuadraticOver);
	
	// Rotation
	private Vector3 rotationSpeeds = new Vector3(0f, 0f, 0f);
	
	// Euler Angles
	private Vector3 eulerAngles = new Vector3(0f, 0f, 0f);
	
	// Unfolding
	private int unfoldFaces = 0;
	
	// Beating
	public enum BeatingState
	{
		Idle,
		BeatingUp,
		BeatingDown
	}
	private BeatingState beatingState = BeatingState.Idle;
	/// <summary>
	/// Seconds counted in the Idle beat state; a pulse begins when this reaches scaleBeatingPeriod.
	/// </summary>
	private float scaleBeatingTimer = 0f;
	private TimedFloatInterpolator scaleBeatingInterpolator = new TimedFloatInterpolator(InterpolationType.Sine);
	
	// Initialization
    private bool initialized = false;
	
	// Update is called once per frame
	void Update ()
	{
        // Init sets up the transforms and interpolators this loop reads, so nothing runs before
        // it.
        if (!initialized)
        {
            return;
        }
		float dt = Time.deltaTime;
		
		// State is updated before rotation, so a switch to Closed in this frame already spins in
		// this frame.
		UpdateState(dt);
		UpdateScaleBeating(dt);
		UpdateRotation(dt);
		
		// Z
		if (zInterpolator.Active)
		{
			z = zInterpolator.Update(dt);
		}
		
		// Events Local Transforms		
		for (int i = 0; i < 6; ++i)
		{
			if (eventInterpolators[i].Active)
			{
				eventTransforms[i] = eventInterpolators[i].Update(dt);
			}
			
			// Every face is written each frame, even with an idle interpolator, so eventTransforms
			// alone decides where events sit and any other write to their transforms is
			// overwritten.
			eventTransforms[i].Apply(events[i].transform);
		}
	}
	
	void Start()
	{
		// Spin speeds are chosen once here, independently of Init.
		InitRotationSpeeds();
	}
	
	// Initialization
	public void Init(EpisodesEventsManager manager, Transform[] screenPositions)
	{
		// A second call is ignored, so the screen targets cannot be captured again later.
		if (initialized)
		{
			return;
		}
		
		this.manager = manager;
		
        // Episode position and Rotation
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = new Vector3(1f, 1f, 1f);
		
		// Events Target Transforms (Screen)
		for (int i = 0; i < 6; ++i)
		{
			// Each event is moved onto its screen anchor and the resulting transform is recorded
			// as its open-state target; screenPositions must hold at least six entries.
			Transform screenPos = screenPositions[i];
            events[i].transform.position = screenPos.position;
            events[i].transform.rotation = screenPos.rotation;
            events[i].transform.localScale = screenPos.localScale;
            screenTransforms[i].Init(events[i].transform);
		}
		
		// Events Target Transforms (Cube)
		cubeTransforms[0].position = new Vector3(0, 0, -size);
		cubeTransforms[0].eulerAngles = new Vector3(0, 0, 0);
		cubeTransforms[0].scale = new Vector3(1, 1, 1);
		cubeTransforms[1].position = new Vector3(0, -size, 0);
		cubeTransforms[1].eulerAngles = new Vector3(-90, 0, 0);
		cubeTransforms[1].scale = new Vector3(1, 1, 1);
		cubeTransforms[2].position = new Vector3(0, size, 0);
		cubeTransforms[2].eulerAngles = new Vector3(90, 0, 0);
		cubeTransforms[2].scale = new Vector3(1, 1, 1);
		cubeTransforms[3].position = new Vector3(-size, 0, 0);
		cubeTransforms[3].eulerAngles = new Vector3(0, -90, 0);
		cubeTransforms[3].scale = new Vector3(1, 1, 1);
		cubeTransforms[4].position = new Vector3(size, 0, 0);
		cubeTransforms[4].eulerAngles = new Vector3(0, 90, 0);
		cubeTransforms[4].scale = new Vector3(1, 1, 1);
		cubeTransforms[5].position = new Vector3(0, 0, size);
		cubeTransforms[5].eulerAngles = new Vector3(0, 180, 0);
		cubeTransforms[5].scale = new Vector3(1, 1, 1);
		
		// Event Transforms
		for (int i = 0; i < 6; ++i)
		{
			// Faces start on the cube, matching the Closed state set below.
			eventTransforms[i] = cubeTransforms[i];
			eventInterpolators[i] = new LocalTransformTimedInterpolator(InterpolationType.Sine);
		}
		
		// Initial State
		state = EpisodeState.Closed;
		
		initialized = true;
	}
	
	// UI updates
	public void UpdatePosition(Vector3 pos)
	{
		// Position
		transform.localPosition = new Vector3(pos.x, pos.y, pos.z + z);
	}
	
	/// <summary>
	/// Folds the faces back onto the cube over manager.transitionsTime, or snaps them there when
	/// immediate. Closing ends when face 5's interpolation finishes, and all events lose focus.
	/// </summary>
	public void MoveEventsToCube(bool immediate)
	{
		// Transition screen to cube
		for (int i = 0; i < 6; ++i)
		{			
			if (!immediate)
			{
				eventInterpolators[i].Init(eventTransforms[i], cubeTransforms[i], manager.transitionsTime);
			}
			else
			{
				eventTransforms[i] = cubeTransforms[i];
			}

			// Not focused
			events[i].Focused = false;
		}
		
		// Immediate mode forces Closed state
		state = immediate ? EpisodeState.Closed : EpisodeState.Closing;
	}

	/// <summary>
	/// Every face heads for face 0's screen slot. Faces 1 to 5 stop size units further along Z at
	/// 0.75 scale, stacked behind face 0, and Unfolding later sends each to its own slot. When
	/// immediate, each face snaps to its own slot and the episode is Open at once.
	/// </summary>
	public void MoveEventsToScreen(bool immediate)
	{
		// Transition cube to screen
		for (int i = 0; i < 6; ++i)
		{
			if (!immediate)
			{
                LocalTransform toTransform = screenTransforms[0];
				if (i > 0)
				{
					// Start from offscreen
					toTransform.position.z += size;
					toTransform.scale = new Vector3(0.75f, 0.75f, 0.75f);
				}
				
				eventInterpolators[i].Init(eventTransforms[i], toTransform, manager.transitionsTime);
			}
			else
			{
				eventTransforms[i] = screenTransforms[i];
			}

			// Not focused
			events[i].Focused = false;
		}
		
		// Immediate mode forces Open state
		state = immediate ? EpisodeState.Open : EpisodeState.MovingToScreenPos;
	}
	
	/// <summary>
	/// Seeds Unity's global random generator from the clock, then picks each axis speed between
	/// minRotationSpeed and maxRotationSpeed. X and Z get a random sign; Y always stays positive.
	/// </summary>
	private void InitRotationSpeeds()
	{
		long binaryDT = System.DateTime.Now.ToBinary();
		UnityEngine.Random.seed = (int)binaryDT;
		rotationSpeeds.x = UnityEngine.Random.Range(minRotationSpeed, maxRotationSpeed);
		rotationSpeeds.y = UnityEngine.Random.Range(minRotationSpeed, maxRotationSpeed);
		rotationSpeeds.z = UnityEngine.Random.Range(minRotationSpeed, maxRotationSpeed);
		
		if (UnityEngine.Random.Range(-1.0f, 1.0f) < 0.0f)
		{
			rotationSpeeds.x = -rotationSpeeds.x;
		}	
		if (UnityEngine.Random.Range(-1.0f, 1.0f) < 0.0f)
		{
			rotationSpeeds.z = -rotationSpeeds.z;
		}
	}
	
	/// <summary>
	/// While opening, open or closing, the cube holds still and eulerAngles tracks the transform,
	/// so the spin resumes from the current angles after closing.
	/// </summary>
	private void UpdateRotation(float dt)
	{
		// When the cube is not closed, there is no rotation of the cube, only of individual events
		if (NotClosed)
		{
			// But eulerAngles are continuously filled as a cached copy of current episode rotation
			eulerAngles = transform.localEulerAngles;
			return;
		}
		
		Vector3 rotSpeed = rotationSpeeds;
		if (!focused)
		{
			rotSpeed *= unfocusedRotationFactor;
		}

		Vector3 eulerDT = rotSpeed*dt;
		eulerAngles += eulerDT;
		
		// Each angle is kept between -180 and 180: e.g. x at 179 with speed 120 and dt 0.05
		// becomes 185, then -175. One correction per frame is enough while a single step stays
		// under 360 degrees.
		if (eulerAngles.x < -180.0f) 
		{
			eulerAngles.x += 360.0f;
		}
		if (eulerAngles.x > 180.0f)
		{
			eulerAngles.x -= 360.0f;
		}

		if (eulerAngles.y < -180.0f) 
		{
			eulerAngles.y += 360.0f;
		}
		if (eulerAngles.y > 180.0f)
		{
			eulerAngles.y -= 360.0f;
		}

		if (eulerAngles.z < -180.0f) 
		{
			eulerAngles.z += 360.0f;
		}
		if (eulerAngles.z > 180.0f)
		{
			eulerAngles.z -= 360.0f;
		}
		
		transform.localEulerAngles = eulerAngles;
	}
	
	/// <summary>
	/// Face 5's interpolator finishing is taken as the end of a move. Unfolding ends once
	/// UpdateUnfolding has started faces 1 to 5 and face 5 has finished, which brings unfoldFaces
	/// to 6.
	/// </summary>
	private void UpdateState(float dt)
	{
		switch (state)
		{
		case EpisodeState.MovingToScreenPos:
			if (eventInterpolators[5].Finished)
			{
				state = EpisodeState.Unfolding;
				unfoldFaces = 0;
			}
			break;
			
		case EpisodeState.Unfolding:
			UpdateUnfolding(dt);
			if (unfoldFaces >= 6)
			{
				state = EpisodeState.Open;
			}
			break;
		
		case EpisodeState.Closing:
			if (eventInterpolators[5].Finished)
			{
				state = EpisodeState.Closed;
			}
			break;
		}
	}
	
	// Locked status
	public void UpdateLockedStatus(int index)
	{
		// Episodes after the current one are fully locked and earlier ones fully unlocked. In the
		// current episode, each event follows the unlocked flag in the career table at [index,
		// event].
		CareerInfo career = GameSetupInfo.Instance.User.CareerProgress;
		bool isCurrent = (index == career.CurrentEpisode);
        bool isLocked = (index > career.CurrentEpisode);
		CareerProgressTable table = GameDatabase.Instance.Career;
		for (int i = 0; i < 6; ++i)
		{
			bool locked = isLocked;
			if (isCurrent)
			{
				locked = !table[index, i].unlocked;
			}
			events[i].SetLocked(locked, isLocked);
		}
	}
	
	// Unfolding
	private void UpdateUnfolding(float dt)
	{
		// unfoldFaces counts the faces started so far. The first call starts face 1, and each
		// later frame starts the next face once the previous one has finished, playing the unfold
		// sound each time.
		if (unfoldFaces >= eventInterpolators.Length)
		{
			return;
		}

		// Initial
		if (unfoldFaces == 0)
		{
			unfoldFaces++;
			StartUnfoldingFace(unfoldFaces);
			manager.PlayUnfoldSound();
		}
		else if (eventInterpolators[unfoldFaces].Finished)
		{
			unfoldFaces++;
			StartUnfoldingFace(unfoldFaces);
			manager.PlayUnfoldSound();
		}
	}
	
	/// <summary>
	/// Starts the face on the previous face's slot, pushed back size units and flipped 180 degrees,
	/// and applies that at once before interpolating to the face's own slot over unfoldingTime.
	/// Face 0 and out-of-range faces are ignored.
	/// </summary>
	private void StartUnfoldingFace(int face)
	{
		if (face == 0 || face >= eventInterpolators.Length)
		{
			return;
		}

		LocalTransform localTransform;
		// Face 3 hinges from face 0 instead of face 2, and flips about X rather than Y.
		if (face != 3)
		{
			localTransform = screenTransforms[face - 1];
			localTransform.position.z += size;
			localTransform.eulerAngles = new Vector3(0, -180, 0);
		}
		else
		{
			localTransform = screenTransforms[0];
			localTransform.position.z += size;
			localTransform.eulerAngles = new Vector3(-180, 0, 0);
		}
		
		// Update transform
		localTransform.Apply(events[face].transform);
		
		// Set interpolator
		eventInterpolators[face].Init(localTransform, screenTransforms[face], unfoldingTime);
	}
	
	// Event Focus
	public void FocusEvent(int index)
	{
		// Only faces whose focus changes are animated, toward their screen slot at
		// manager.focusedEventScale or at 1. An index outside 0 to 5 unfocuses all of them.
		for (int i = 0; i < events.Length; ++i)
		{
            bool isFocused = (i == index);
            if (isFocused != events[i].Focused)
            {
                LocalTransform localTransform = screenTransforms[i];
                float scale = isFocused ? manager.focusedEventScale : 1f;
                localTransform.scale = new Vector3(scale, scale, scale);
                eventInterpolators[i].Init(eventTransforms[i], localTransform, manager.shortTransitionsTime);
            }

			events[i].Focused = isFocused;
        }
    }
	
	// Event Visibility
	public void HideEvent(int index, bool hide)
	{
		// Hiding tips the face to 90 degrees about X and lifts it size units while the event fades
		// out; showing returns it to its slot. The current focus scale is kept either way, and the
		// call is ignored when the event's Visible flag already matches the request.
		bool visible = !hide;
		if (events[index].Visible != visible)
		{
			LocalTransform localTransform = screenTransforms[index];
			LocalTransform toTransform = localTransform;
			if (hide)
			{
				toTransform.eulerAngles.x = 90f;
				toTransform.position.y += size;
			}

			float scale = events[index].Focused ? manager.focusedEventScale : 1f;
			toTransform.scale = new Vector3(scale, scale, scale);
			eventInterpolators[index].Init(eventTransforms[index], toTransform, manager.shortTransitionsTime);
			
			if (hide)
			{
				events[index].HideEpisode(manager.shortTransitionsTime);
			}
			else
			{
				events[index].ShowEpisode(manager.shortTransitionsTime);
			}
		}
	}

	// Beating animation
	private void UpdateScaleBeating(float dt)
	{
		switch (beatingState)
		{
		case BeatingState.Idle:
			UpdateScaleBeatingIdle(dt);
			break;
		
		case BeatingState.BeatingUp:
		case BeatingState.BeatingDown:
			UpdateScaleBeatingUpOrDown(dt);
			break;
		}
	}
	
	/// <summary>
	/// Holds the scale at 1 and counts time only while focused and the manager is not hidden. With
	/// the defaults, a pulse comes after every 2.5 seconds of idle time, growing to 1.25 in 0.25 s
	/// and shrinking back in another 0.25 s.
	/// </summary>
	private void UpdateScaleBeatingIdle(float dt)
	{
		transform.localScale = new Vector3(1f, 1f, 1f);
		
		if (!focused)
		{
			return;
		}
		
		if (manager.IsHidden)
		{
			return;
		}
		
		scaleBeatingTimer += dt;
		if (scaleBeatingTimer >= scaleBeatingPeriod)
		{
			scaleBeatingTimer = 0.0f;
			beatingState = BeatingState.BeatingUp;
			scaleBeatingInterpolator.Init(1.0f, scaleBeatingIntensity, scaleBeatingLength);
		}
	}
	
	/// <summary>
	/// At the top of a pulse it turns around toward 1; at the bottom it returns to Idle, whose
	/// timer was reset when the pulse began.
	/// </summary>
	private void UpdateScaleBeatingUpOrDown(float dt)
	{
		float scale = scaleBeatingInterpolator.Update(dt);
		transform.localScale = new Vector3(scale, scale, scale);
		
		if (scaleBeatingInterpolator.Finished)
		{
			if (beatingState == BeatingState.BeatingUp)
			{
				beatingState = BeatingState.BeatingDown;
				scaleBeatingInterpolator.Init(scaleBeatingIntensity, 1.0f, scaleBeatingLength);
			}
			else
			{
				beatingState = BeatingState.Idle;
			}
		}
	}
}
