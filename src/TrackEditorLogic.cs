/*
 * Runs a Unity track editor as a per-frame state machine: Update dispatches mouse and keyboard
 * input by editor state, either free editing, free camera, test drive, or a dialog that takes all
 * input. In editing, a left click is first tested against the UI-layer gizmos and otherwise picks
 * a scene object, and dragging either applies the active gizmo or pans the orthographic camera.
 * The selected object and the temporary creation object are moved to the Ignore Raycast layer, so
 * picking and ground raycasts pass through them. Each edit to the track node ring regenerates the
 * roadside line splines. Switching to test drive activates a pre-built car placed on the start
 * grid, and returning to editing resets the scene.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * Main script of the track editor. Most things happen here.
 */
public class TrackEditorLogic : MonoBehaviour
{
	/// <summary>
	/// Shared timing constant: the window in seconds after choosing a creation model during which a
	/// button release is not taken as a placement click, and the period of the selection pulse in
	/// ScaleOnSelectionTimer.
	/// </summary>
	public const float MaxTimePressingButtonToConsiderClick = 0.25f;

	/// <summary>
	/// Its parent must carry the UIRoot whose manualHeight is used to convert UI positions into
	/// screen pixels for the click bounds.
	/// </summary>
	public UICamera editorUICamera;
	/// <summary>
	/// The bottom background's top edge and the top background's bottom edge, in UI units, set the
	/// screen band where clicks reach the 3D world.
	/// </summary>
	public Transform topUIBackground, bottomUIBackground;
	/// <summary>
	/// New static objects are parented here, and GetSelectableObject stops climbing the hierarchy
	/// at this transform.
	/// </summary>
	public Transform visualTrackRoot;
	public Transform dynamicObjectsRoot;
	public Transform checkpointsRoot;
	public Transform backgroundRoot;
	public PickUpManager pickUpManager;

	/// <summary>
	/// Drag gizmos; GetGizmoUnderClick reports their GizmoType and UpdateGizmo applies it every
	/// frame while the button is held.
	/// </summary>
	public Gizmo movementGizmo, rotationGizmo, scaleGizmo;
	/// <summary>
	/// Button gizmos; clicking one runs its action at once through OnGizmoButtonClicked instead of
	/// starting a drag.
	/// </summary>
	public Gizmo duplicateGizmo, addNodeGizmo, deleteGizmo, setStartLineGizmo;

	/// <summary>
	/// These objects must carry both a Spline and a SplineMesh, which GetRoadsideLines reads.
	/// </summary>
	public GameObject leftRoadsideLineObj;
	public GameObject rightRoadsideLineObj;

	// Camera
	public Vector2 bounds = new Vector2(200, 200);

	// Movement
	public float snapDistance = 1f;

	// Rotation
	public float pixelsToIncreaseRotation = 10f;
	/// <summary>
	/// Degrees added for each pixelsToIncreaseRotation pixels of horizontal drag.
	/// </summary>
	public float rotationIncrementDegs = 15f;

	// Scale
	public float pixelsToIncreaseScale = 10f;
	/// <summary>
	/// Scale added for each pixelsToIncreaseScale pixels of vertical drag on objects that are not
	/// track nodes.
	/// </summary>
	public float scaleIncrement = 0.1f;

	// Used to share generated thumbnails, etc.
	private TrackSharingInfo shareInfo = new TrackSharingInfo();

	/// PRIVATE
	private CameraManager camManager;
	/// <summary>
	/// Orthographic camera whose orthographicSize sets both zoom and the pixel-to-world factor used
	/// for panning and dragging.
	/// </summary>
	private TrackEditorCamera editorCamera;
	private Track track;
	private AITrack aiTrack;
	private EditorObjectsDataBase objectsDB;
	private TrackEditorUIManager uiManager;
	/// <summary>
	/// Positioned by SetGridPosition behind the finish line node, and asked for player slot 0 when
	/// a test drive starts.
	/// </summary>
	private StartGrid startGrid;

	/// <summary>
	/// Selects which input handler ManageInputs runs each frame.
	/// </summary>
	private TrackEditorState state = TrackEditorState.EditorMode;
	/// <summary>
	/// Editing sub-mode within EditorMode; it decides what a left click or drag does.
	/// </summary>
	private TrackEditorMode mode = TrackEditorMode.Default;

	/// <summary>
	/// Screen-pixel band, measured from the bottom, in which a left press reaches the 3D scene; set
	/// in Start, and the top edge is refreshed by UpdateMouseInputBounds.
	/// </summary>
	private int minYForValidMouseClick = -500;
	private int maxYForValidMouseClick = 500;
	private bool goBackToMenu;
	/// <summary>
	/// Accumulates how long the left button is held and is reset to zero on release.
	/// </summary>
	private float mouseButtonTimer = 0f;
	/// <summary>
	/// Makes the first Update load the track named in GameSetupInfo, or create a blank thumbnail
	/// for a new track.
	/// </summary>
	private bool loadingPending = true;
	private Vector2 mousePos;
	/// <summary>
	/// Set on a press outside the valid band or on a gizmo button click, so the rest of that press
	/// neither selects nor transforms; cleared on release.
	/// </summary>
	private bool ignoreMouseButton = false;

	/// <summary>
	/// Bit masks over physics layers; select and creation rays skip Ignore Raycast and UI, while
	/// gizmo rays hit only UI.
	/// </summary>
	private int selectRaycastMask, creationRaycastMask;
	private GameObject selectedObj = null;
	/// <summary>
	/// Seconds since the last selection change; it drives the pulse of the selection wireframe.
	/// </summary>
	private float selectionTimer = 0.0f;
	private EditorRenderHelper renderHelper;

	private int gizmosRaycastMask;
	private GizmoType currentGizmo = GizmoType.None;
	private Vector2 initialMousePos;
	/// <summary>
	/// Initial position, Y rotation and scale captured on the press that starts a drag; gizmo
	/// updates apply the total mouse offset since that press to these values.
	/// </summary>
	private Vector3 initialObjectPos;
	private float initialObjectRotation;
	private float initialObjectScale = 1f;

	/// <summary>
	/// Preview instance of the creation model that follows the cursor while in Creating mode;
	/// destroyed when the model changes or creation is cancelled.
	/// </summary>
	private GameObject creationTempObj = null;
	private EditorObjectsDataBase.EditorGameObjectInfo creationObjInfo = null;
	/// <summary>
	/// Counts down from MaxTimePressingButtonToConsiderClick after a creation model is chosen;
	/// while it is zero or more a left release is not treated as placement.
	/// </summary>
	private float timeSinceCreationButtonPressed = -1f;

	// Freecam / Test drive stuff
	List<KeyCode> pressedKeys = new List<KeyCode>();
	/// <summary>
	/// Vehicle built once in Start and kept inactive until a test drive starts.
	/// </summary>
	private GameObject testDriveVehicle;
	private Car testDriveCar;
	private LogicPlayer testDrivePlayer;

	/// <summary>
	/// True when TakeThumbnailScreenshot had to activate the free camera, so OnScreenshotTaken
	/// switches it off again.
	/// </summary>
	private bool deactivateFreeCamOnScreenshot;
	/// <summary>
	/// One-shot callback stored until the screenshot arrives, then invoked and cleared.
	/// </summary>
	private TrackEditorLogicDelegate screenshotTakenDelegate = null;

	// Roadside lines
	private Spline leftRoadsideLine;
	/// <summary>
	/// Spline and mesh components read from the roadside line objects the first time lines are
	/// generated.
	/// </summary>
	private Spline rightRoadsideLine;
	private SplineMesh leftRoadsideLineMesh;
	private SplineMesh rightRoadsideLineMesh;

    /// <summary>
    /// Raised at the end of every SelectObject call, including when the selection is cleared.
    /// </summary>
    public event TrackEditorLogicDelegate SelectionChangedEvent;

	#region PublicProperties
	/**
	 * Returns the current track of the editor.
	 */
	public Track LogicTrack { get { return track; } }

	/** Returns the object that holds the list of editor objects available. */
	public EditorObjectsDataBase ObjectsDB { get { return objectsDB; } }

	/** Returns the object containing the editor info required to share tracks online. */
	public TrackSharingInfo ShareInfo	{ get { return shareInfo; } internal set { shareInfo = value; } }

	/**
	 * Gets or sets the current editor state.
	 */
	public TrackEditorState State
	{
		// SetEditorMode checks this value, so setting it to InDialogWnd stops that method from
		// switching states.
		get { return state; }
		internal set {	state = value; }
	}

	/**
	 * Returns the current mode of the editor.
	 */
	public TrackEditorMode Mode { get { return mode; } }

	/**
	 * Returns the currently selected object.
	 */
	public GameObject SelectedObj { get { return selectedObj; } }
	#endregion

	/// <summary>
	/// Finds the scene singletons, sets up cameras and raycast masks, hides every gizmo, converts
	/// the UI panel edges into screen-pixel click bounds, builds the test drive car and draws the
	/// first roadside lines.
	/// </summary>
	void Start()
	{
		camManager = FindObjectOfType(typeof(CameraManager)) as CameraManager;
		editorCamera = camManager.EditorCamera;

		track = FindObjectOfType(typeof(Track)) as Track;
		aiTrack = FindObjectOfType(typeof(AITrack)) as AITrack;
		objectsDB = FindObjectOfType(typeof(EditorObjectsDataBase)) as EditorObjectsDataBase;
		uiManager = FindObjectOfType(typeof(TrackEditorUIManager)) as TrackEditorUIManager;
		startGrid = FindObjectOfType(typeof(StartGrid)) as StartGrid;

		// An empty objects database is added to this game object when none exists in the scene, so
		// ObjectsDB is not null after Start.
		if (objectsDB == null)
			objectsDB = gameObject.AddComponent<EditorObjectsDataBase>();

		// Initial camera set up
		camManager.ShutDownAllCameras(true);

		editorCamera.gameObject.SetActive(true);
		editorUICamera.gameObject.SetActive(true);
		camManager.WantToMoveAllCamsToRenderTarget = true;

		track.EnableEditorElems(true);

		int groundLayerInt = LayerMask.NameToLayer("Ground");
		int ignoreRaycastLayerInt = LayerMask.NameToLayer("Ignore Raycast");
		int uiLayerInt = LayerMask.NameToLayer("UI");
		// Select and creation rays ignore the Ignore Raycast and UI layers, which also excludes
		// the selected object and the creation preview, since both are moved to Ignore Raycast.
		selectRaycastMask = ~(1 << ignoreRaycastLayerInt | 1 << uiLayerInt);
		gizmosRaycastMask = 1 << uiLayerInt;
		creationRaycastMask = ~(1 << ignoreRaycastLayerInt | 1 << uiLayerInt);

		renderHelper = EditorRenderHelper.Instance;

		movementGizmo.gameObject.SetActive(false);
		rotationGizmo.gameObject.SetActive(false);
		scaleGizmo.gameObject.SetActive(false);
		duplicateGizmo.gameObject.SetActive(false);
		addNodeGizmo.gameObject.SetActive(false);
		deleteGizmo.gameObject.SetActive(false);
		setStartLineGizmo.gameObject.SetActive(false);

		// Calculate where the bottom and top UI bounds are in screenspace to invalidate mouse clicks
		// that are not in the 3D world
		float maxY = bottomUIBackground.transform.localPosition.y + 0.5f * bottomUIBackground.transform.localScale.z;
		// Example: manualHeight 720, bottom panel y -300 and scale.z 120 give an edge at -240 UI
		// units, normalized -0.667; on a 1080-pixel screen that is 540 - 360 = 180, so presses
		// below y 180 are ignored.
		UIRoot uiRoot = editorUICamera.transform.parent.GetComponent<UIRoot>();
		float uiManualHeight = uiRoot.manualHeight;
		float normalizedY = maxY / (0.5f * uiManualHeight);
		float screenY = Screen.height;
		minYForValidMouseClick = Screen.height / 2 + (int) (normalizedY * 0.5f * screenY);

		maxY = topUIBackground.transform.localPosition.y - 0.5f * topUIBackground.transform.localScale.z;
		normalizedY = maxY / (0.5f * uiManualHeight);
		maxYForValidMouseClick = Screen.height / 2 + (int) (normalizedY * 0.5f * screenY);

		// Get the car that we'll use to test drive the track
		CreateTestDrivePlayer();

		// The filename is read again in Update, where the load actually happens.
		if (GameSetupInfo.Instance.TrackInfo.filename != string.Empty)
		{
			loadingPending = true;
		}

		GenerateRoadsideLines();

		MusicManager.PlayEditorSong();
	}

	void Update()
	{
		// The load runs in the first frame, after Start has found the track, cameras and UI and
		// generated the initial roadside lines.
		if (loadingPending)
		{
			loadingPending = false;
			if (GameSetupInfo.Instance.TrackInfo.filename.Length > 0)
			{
				LoadFromFile(GameSetupInfo.Instance.TrackInfo.filename);
			}
			else
			{
				// New track
				shareInfo.CreateThumbnailTexture();
			}
		}
		float dt = Time.deltaTime;
		ManageInputs(dt);

		selectionTimer += dt;

		// Handled after input processing, so the scene change comes from the frame after
		// GoBackToMenu was called.
		if (goBackToMenu)
			DoGoBackToMenu();
	}

	public void SetDefaultMode()
	{
		// In Creating mode the preview is dropped and the mode reset; otherwise the selection is
		// cleared.
		if (mode == TrackEditorMode.Creating)	SetCreationModel(null);
		else				SelectObject(null);
	}

	/// <summary>
	/// A track node is duplicated by inserting a new node after it on the ring; any other object
	/// switches to Creating mode with the selected object itself as the model, so the next click
	/// places a copy.
	/// </summary>
	public void DuplicateSelectedObject()
	{
		if (selectedObj == null)
			return;

		TrackNode node = selectedObj.GetComponent<TrackNode>();
		if (node != null)
		{
			GameObject newObj = AddTrackNode(node);
			SelectObject(newObj);
		}
		else if (selectedObj != null)
		{		
			string objPath = string.Empty;
			EditorObject editorObj = selectedObj.GetComponent<EditorObject>();
			if (editorObj != null)
				objPath = editorObj.Path;
			EditorObjectsDataBase.EditorGameObjectInfo objInfo = new EditorObjectsDataBase.EditorGameObjectInfo(selectedObj.name, objPath, selectedObj);
			SetCreationModel(objInfo);
		}
	}

	/// <summary>
	/// Clones the given node and splices the clone into the ring between it and its next node, at
	/// their midpoint; for example, nodes at (0,0,0) and (10,0,4) give (5,0,2). A null argument
	/// inserts before the finish line, after its prev node.
	/// </summary>
	public GameObject AddTrackNode(TrackNode node)
	{
		if (node == null) node = track.finishLine.prev;
		GameObject newObj = Instantiate(node.gameObject) as GameObject;
		newObj.transform.parent = track.transform;
		TrackNode nextNode = node.next;
		// node.next is read before relinking, so the clone is placed between the original
		// neighbours.
		newObj.transform.position = (node.transform.position + nextNode.transform.position) * 0.5f;
		TrackNode newNode = newObj.GetComponent<TrackNode>();
		node.next = newNode;
		newNode.prev = node;
		newNode.next = nextNode;
		nextNode.prev = newNode;

		return newObj;
	}

	public void DeleteSelectedObject()
	{
		if (selectedObj == null)
			return;

		TrackNode node = selectedObj.GetComponent<TrackNode>();
		if (node != null)
		{
			// The node is unlinked before it is destroyed so the ring stays closed. Deleting the
			// finish line node moves the start line, and the grid, to the next node.
			node.prev.next = node.next;
			node.next.prev = node.prev;
			if (track.finishLine == node)
			{
				track.finishLine = node.next;
				SetGridPosition(node.next);
			}
		}
		Destroy(selectedObj);
		selectedObj = null;

		// Hides the gizmos now that nothing is selected.
		ShowGizmosOnSelection();
	}

	public void GoBackToMenu()
	{
		goBackToMenu = true;
	}

	public void SetStartLine()
	{
		// Only track nodes can become the start line; any other selection is ignored.
		TrackNode node = (selectedObj != null) ? selectedObj.GetComponent<TrackNode>() : null;
		if (node == null)
			return;

		track.finishLine = node;
		SetGridPosition(node);
	}

	public void SwapDirections()
	{
		track.SwapTrackDirection();
		// Reversing the ring swaps each node's prev, so the grid is re-placed behind the finish
		// line in the new direction.
		SetGridPosition(track.finishLine);
	}

	/// <summary>
	/// Puts the grid on the prev side of the node, 5/8 of gridLength away along the line to the
	/// prev node, and turns it to face the node; for example, gridLength 16 puts it 10 units back.
	/// </summary>
	private void SetGridPosition(TrackNode node)
	{
		Vector3 nodeOrigin = node.transform.position;
		Vector3 dir = node.prev.transform.position - nodeOrigin;
		dir.Normalize();
		Vector3 initPos = nodeOrigin + 5f / 8f * startGrid.gridLength * dir;
		startGrid.transform.position = initPos;
		startGrid.transform.LookAt(nodeOrigin);
	}

	public void SetMoveCameraMode()
	{
		SetDefaultMode();
		mode = TrackEditorMode.MovingCamera;
	}

	public void SwapBackgrounds(GameObject newBackgroundPrefab)
	{
		SwapBackgrounds(newBackgroundPrefab, backgroundRoot);
	}

	/// <summary>
	/// The loop can index children by i while calling Destroy because Unity defers the destruction
	/// to the end of the frame, so childCount stays the same during the loop.
	/// </summary>
	public static void SwapBackgrounds(GameObject newBackgroundPrefab, Transform backgroundRoot)
	{
		if (backgroundRoot == null)
			return;

		// Destroy the old ones
		for (int i = 0; i < backgroundRoot.childCount; ++i)
		{
			Destroy(backgroundRoot.GetChild(i).gameObject);
		}

		// Instantiate the new ones
		GameObject newBackground = Instantiate(newBackgroundPrefab) as GameObject;
		newBackground.transform.parent = backgroundRoot;
	}

	/// <summary>
	/// Marks the results as coming from the editor and asks the loading scene to open the menu.
	/// </summary>
	private void DoGoBackToMenu()
	{
		GameSetupInfo setupInfo = GameSetupInfo.Instance;
		setupInfo.Results.FinishReason = RaceFinishReason.BackFromEditor;
		setupInfo.LoadMenuScene = true;
		Application.LoadLevel("loading"); // NOW we go back!
	}

	/// <summary>
	/// Builds a fixed player setup with a red and black Jeep, taking the input type from the
	/// current user when one exists, then links the HUD and the first third-person and top-down
	/// cameras to the new car.
	/// </summary>
	private void CreateTestDrivePlayer()
	{
		UserInfo user = GameSetupInfo.Instance.User;
		PlayerSetupInfo player = new PlayerSetupInfo();
        player.Name = "Player";
        player.InputType = (user != null) ? user.InputType : PlayerSetupInfo.DefaultPlayerInputType;
		player.VehicleInfo.VehicleColor = Color.red;
		player.VehicleInfo.SecondaryColor = Color.black;
		player.VehicleInfo.VehicleName = "Jeep";
		player.VehicleInfo.VehiclePrefab = "Jeep";

		testDriveVehicle = CreateTestDriveVehicleForPlayer(player, 0);
		testDriveCar = testDriveVehicle.GetComponent<Car>();
		testDrivePlayer = testDriveVehicle.GetComponent<LogicPlayer>();
		testDriveVehicle.SetActive(false); // Deactivate it

		EditorGameHUD hud = null;
		// The true argument includes inactive children, so the HUD is found even while its screen
		// is hidden.
		EditorGameHUD[] guis = GetComponentsInChildren<EditorGameHUD>(true);
		DebugUtils.Assert(guis != null && guis.Length == 1, "Error! couldn't find the game HUD!");
		if (guis != null && guis.Length == 1)
		{
			hud = guis[0];
			hud.PlayerCar = testDriveCar;
		}

		camManager.ThirdPersonCameras[0].Target = testDriveVehicle.transform;
		camManager.TopDownCameras[0].target = testDriveVehicle.transform;
	}

	/// <summary>
	/// Instantiates the preloaded car prefab and wires its LogicPlayer to this track and player
	/// index, sets up its inputs, marks its sound as human and applies the two paint colours.
	/// </summary>
	private GameObject CreateTestDriveVehicleForPlayer(PlayerSetupInfo player, int index)
	{
		string carName = player.VehicleInfo.VehiclePrefab;

		GameObject vehicle = Instantiate(CarPreloader.LoadCar(carName)) as GameObject;
		DebugUtils.Assert(vehicle != null, "Error instantiating object from prefab " + carName);

		LogicPlayer playerScript = vehicle.GetComponent<LogicPlayer>();
		Car car = vehicle.GetComponent<Car>();
		DebugUtils.Assert(player != null && car != null, "The prefab should contain a LogicPlayer and a Car scripts");

		// Assign data to the scripts
        playerScript.playerIndex = index;
		playerScript.track = track;
		car.SetupInputs(player);

		CarSoundController carSoundController = vehicle.GetComponent<CarSoundController>();
		carSoundController.IsHuman = true;

		// Change the paintjob
		Color c1 = player.VehicleInfo.VehicleColor;
		Color c2 = player.VehicleInfo.SecondaryColor;
		Paintjob.SetColorToCar(vehicle, c1, c2);
		Paintjob.AdjustCarShadersForInGame(vehicle);

		return vehicle;
	}

	private Ray ScreenPointToRay(Camera cam, Vector2 pos)
	{
		Vector3 posInScreen = new Vector3(pos.x, pos.y);
		Ray ray = cam.ScreenPointToRay(posInScreen);

		return ray;
	}

	/// <summary>
	/// Recomputes only the top click bound, adding the parent panel's local y to the panel's own
	/// edge, so the bound follows the top UI when its container moves.
	/// </summary>
	public void UpdateMouseInputBounds()
	{
		float maxY = topUIBackground.transform.localPosition.y - 0.5f * topUIBackground.transform.localScale.z;
		float topUIParentPos = topUIBackground.transform.parent.localPosition.y;
		maxY += topUIParentPos;
		UIRoot uiRoot = editorUICamera.transform.parent.GetComponent<UIRoot>();
		float uiManualHeight = uiRoot.manualHeight;
		float normalizedY = maxY / (0.5f * uiManualHeight);
		maxYForValidMouseClick = Screen.height / 2 + (int) (normalizedY * 0.5f * Screen.height);
	}

	private void ManageInputs(float dt)
	{
		// The previous position is kept before sampling, so the handlers get this frame's mouse
		// delta for panning.
		Vector2 prevMousePos = mousePos;
		mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

		switch (state)
		{
			case TrackEditorState.EditorMode: ManageInputsEditor(prevMousePos, dt); break;
			case TrackEditorState.FreecamMode: ManageInputsFreecam(dt); break;
			case TrackEditorState.TestDriveMode: ManageInputsTestDrive(dt); break;
			case TrackEditorState.InDialogWnd: break; // No inputs accepted because of a dialog takes focus and consumes all inputs
			default: DebugUtils.Assert(false, "Invalid editor state!: " + state); break;
		}
	}

	private void ManageInputsEditor(Vector2 prevMousePos, float dt)
	{
		// Left button first: a press may select an object or enter MovingCamera before the preview
		// is updated this frame.
		CheckLeftMouseButton(dt, prevMousePos);
		CheckRightMouseButton();
		CheckMiddleMouseButton(prevMousePos);
		UpdateCameraDistance(Input.GetAxis ("Mouse ScrollWheel"));

		if (mode == TrackEditorMode.Creating)
			UpdateTempCreationObj(mousePos);

		// Only counts down while positive, so the value stays at or below zero once the window has
		// passed.
		if (timeSinceCreationButtonPressed > 0f)
		{
			timeSinceCreationButtonPressed -= Time.deltaTime;
		}

		CheckKeysEditor();
	}

	private void ManageInputsFreecam(float dt)
	{
		CheckKeysFreecam();
	}

	private void ManageInputsTestDrive(float dt)
	{
		CheckKeysFreecam();
	}

	/// <summary>
	/// On press, decides whether the click reaches the world, then tries the gizmos of the current
	/// selection before picking a new object; while held, it drives the gizmo or pans; on release,
	/// it places any creation object and returns to a resting mode.
	/// </summary>
	private void CheckLeftMouseButton(float dt, Vector2 prevMousePos)
	{
		if (Input.GetMouseButtonDown(0))
		{
			EditorUIMainScreen hudScreen = uiManager.GetScreen(TrackEditorScreenType.HUD) as EditorUIMainScreen;
			ignoreMouseButton = mousePos.y < minYForValidMouseClick ||
				mousePos.y > maxYForValidMouseClick ||
				mode == TrackEditorMode.MovingCamera ||
				hudScreen.objectsHierarchy.OptionsPanelEnabled;

			// Maybe the user wants to modify the selected object
			if (selectedObj != null && !ignoreMouseButton)
			{
				// Also fires button gizmos immediately; they return Button, which does not start a
				// drag.
				currentGizmo = GetGizmoUnderClick(mousePos);
				if (currentGizmo != GizmoType.None && currentGizmo != GizmoType.Button)
				{
					initialObjectPos = selectedObj.transform.position;
					initialObjectRotation = selectedObj.transform.localEulerAngles.y;

					initialObjectScale = selectedObj.transform.localScale.x;
					EditorObject editorObj = selectedObj.GetComponent<EditorObject>();
					if (editorObj != null)
					{
						initialObjectScale = editorObj.Scale;
					}

					initialMousePos = mousePos;
					mode = TrackEditorMode.Transforming;
				}
			}

			// A press on empty ground clears the selection and starts a camera pan for the rest of
			// the drag.
			if (mode != TrackEditorMode.Transforming && mode != TrackEditorMode.Creating
				&& !ignoreMouseButton)
			{
				GameObject obj = FindObjectInPos(mousePos);
				SelectObject(obj);

				if (obj == null) mode = TrackEditorMode.MovingCamera;
			}

			// Setting the previous position to the press point makes the pan delta zero on the
			// press frame.
			prevMousePos = mousePos;
		}

		if (Input.GetMouseButton(0))
		{
			mouseButtonTimer += dt;

			if (currentGizmo != GizmoType.None && !ignoreMouseButton)
			{
				UpdateGizmo();
			}
			else if (mode == TrackEditorMode.MovingCamera)
			{
				MoveCamera(prevMousePos, mousePos);
			}
		}
		else if (Input.GetMouseButtonUp(0))
		{
			OnLeftMouseButtonUnpressed(mousePos);

			ignoreMouseButton = false;
			mouseButtonTimer = 0f;
			currentGizmo = GizmoType.None;
			// After a drag the mode falls back to ObjectSelected if something is still selected,
			// and a pan ends in Default.
			if (mode == TrackEditorMode.Transforming)
				mode = (selectedObj != null ? TrackEditorMode.ObjectSelected : TrackEditorMode.Default);
			if (mode == TrackEditorMode.MovingCamera)
				mode = TrackEditorMode.Default;
		}
	}

	private void CheckRightMouseButton()
	{
		if (Input.GetMouseButtonUp(1))
		{
			SetDefaultMode();
		}
	}

	private void CheckMiddleMouseButton(Vector2 prevMousePos)
	{
		if (Input.GetMouseButton(2))
		{
			MoveCamera(prevMousePos, mousePos);
		}
	}

	/// <summary>
	/// In Creating mode, a release places a copy of the model under the cursor and selects it,
	/// unless the release comes within the click window after the model was chosen.
	/// </summary>
	private void OnLeftMouseButtonUnpressed(Vector2 mousePos)
	{
		if (mode == TrackEditorMode.Creating)
		{
			if (creationObjInfo == null || creationObjInfo.prefab == null)
			{
				mode = TrackEditorMode.Default;
				Debug.LogError("We shouldn't be in creation mode if the creation prefab is null");
				return;
			}

			if (timeSinceCreationButtonPressed >= 0f)
			{
				// We want just a "click". Otherwise we are moving the camera
				return;
			}

			GameObject newObj = InstantiateCreationObject(mousePos);
			SetDefaultMode();
			SelectObject(newObj);
			timeSinceCreationButtonPressed = -1f;
		}
	}

	private void OnGizmoButtonClicked(GizmoCollider gizmo)
	{
		switch (gizmo.gizmoButtonType)
		{
			case GizmoButtonType.Delete: DeleteSelectedObject(); break;
			case GizmoButtonType.Duplicate: DuplicateSelectedObject(); break;
			case GizmoButtonType.SetStartLine: SetStartLine(); break;
			default: Debug.LogWarning("Invalid or unknown gizmo button type: " + gizmo.gizmoButtonType); break;
		}

		// Stops the same press from selecting whatever lies under the gizmo.
		ignoreMouseButton = true;
	}

	/// <summary>
	/// Escape, D and Delete act once per press; D and Delete need ObjectSelected mode with a
	/// selection.
	/// </summary>
	private void CheckKeysEditor()
	{
		// Cancel the current selection or creation
		if (HasJustBeenPressed(KeyCode.Escape))
		{
			SetDefaultMode();
			pressedKeys.Add(KeyCode.Escape);
		}

		if (HasJustBeenPressed(KeyCode.D))
		{
			if (mode == TrackEditorMode.ObjectSelected && selectedObj != null)
			{
				DuplicateSelectedObject();
			}
			pressedKeys.Add(KeyCode.D);
		}

		if (HasJustBeenPressed(KeyCode.Delete))
		{
			if (mode == TrackEditorMode.ObjectSelected && selectedObj != null)
			{
				DeleteSelectedObject();
			}
			pressedKeys.Add(KeyCode.Delete);
		}

		ClearUnpressedKeys();
	}

	/// <summary>
	/// True only on the first frame a key is held, because handled keys stay in pressedKeys until
	/// released.
	/// </summary>
	private bool HasJustBeenPressed(KeyCode key)
	{
		bool justBeenPressed = Input.GetKey(key) && !IsAlreadyPressed(key);
		return justBeenPressed;
	}

	private bool IsAlreadyPressed(KeyCode key)
	{
		bool isPressed = false;
		for (int i = 0; i < pressedKeys.Count; ++i)
		{
			isPressed = isPressed || (pressedKeys[i] == key);
		}
		return isPressed;
	}

	/// <summary>
	/// Walks backward so that removing an entry does not skip the next one.
	/// </summary>
	private void ClearUnpressedKeys()
	{
		for (int i = pressedKeys.Count - 1; i >= 0; --i)
		{
			if (!Input.GetKey(pressedKeys[i]))
			{
				pressedKeys.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Pans the camera against the mouse movement, so the scene follows the cursor, and clamps x to
	/// plus or minus bounds.x and z to plus or minus bounds.y.
	/// </summary>
	private void MoveCamera(Vector2 prevPos, Vector2 newPos)
	{
		Vector3 worldMov = ConvertScreenMovementToWorld(newPos - prevPos);
		Vector3 newPosCam = editorCamera.transform.position + worldMov;

		// Keep the camera within the allowed bounds
		newPosCam.x = Mathf.Clamp(newPosCam.x, -bounds.x, bounds.x);
		newPosCam.z = Mathf.Clamp(newPosCam.z, -bounds.y, bounds.y);
		
		editorCamera.transform.position = newPosCam;
	}

	/// <summary>
	/// With an orthographic camera, world units per pixel are 2 * orthographicSize / Screen.height;
	/// for example, size 50 on a 1000-pixel screen gives 0.1, so 30 pixels right yields 3 units
	/// along -right.
	/// </summary>
	private Vector3 ConvertScreenMovementToWorld(Vector2 pixelMov)
	{
		Transform camTr = editorCamera.transform;
        Vector3 camUp = camTr.up;
        Vector3 camRight = camTr.right;

		// Compute an unit (in world units) in screen pixels
		float pixelToUnitFactor = 2f * editorCamera.camera.orthographicSize / Screen.height;

		// Get the mouse movement in pixels converted to world units
		float hMov = -pixelMov.x * pixelToUnitFactor;
		float vMov = -pixelMov.y * pixelToUnitFactor;

		// Compute the movement in world coordinates
		Vector3 mov = hMov * camRight + vMov * camUp;
		// Zeroing y keeps the movement on the ground plane even when the camera's up vector has a
		// vertical part.
		mov.y = 0f;

		return mov;
	}

	/// <summary>
	/// Scrolling up lowers orthographicSize and zooms in; for example, wheel 0.1 with sizeInc 2
	/// changes the size by -1, within minSize and maxSize.
	/// </summary>
	public void UpdateCameraDistance(float mouseWheel)
	{
		if (mouseWheel == 0)
			return;

		float sizeInc = -mouseWheel * 5.0f * editorCamera.sizeInc;
		float currentSize = editorCamera.camera.orthographicSize + sizeInc;
		currentSize = Mathf.Clamp(currentSize, editorCamera.minSize, editorCamera.maxSize);		
		editorCamera.camera.orthographicSize = currentSize;
	}

	/// <summary>
	/// Returns to the editor when Escape is released, not when pressed, and clears pressedKeys, so
	/// the same press is not also handled by the editor keys.
	/// </summary>
	private void CheckKeysFreecam()
	{
		// Go back to the editor
		if (pressedKeys.IndexOf(KeyCode.Escape) >= 0)
		{
			if (!Input.GetKey(KeyCode.Escape))
			{
				pressedKeys.Clear();
				SetEditorMode();
			}
		}
		else
		{
			if (Input.GetKey(KeyCode.Escape))
			{
				pressedKeys.Add(KeyCode.Escape);
			}
		}
	}

	public void SetEditorMode()
	{
		// Does nothing when already editing or while a dialog has focus.
		if (state != TrackEditorState.EditorMode
			&& state != TrackEditorState.InDialogWnd)
		{
			Screen.lockCursor = false;
			state = TrackEditorState.EditorMode;
			SetDefaultMode();

			camManager.ShutDownAllCameras(false);
			camManager.EditorCamera.gameObject.SetActive(true);
			// Disabling dynamic objects also resets them, and the test car is hidden and leftover
			// power-up items and skid marks removed, so the next test drive starts from the edited
			// layout.
			EnableDynamicObjects(false);
			testDriveVehicle.SetActive(false);
			ShowGameplayElements(true);

			RemovePowerUpItems();
			SkidmarkManager skidMarks = FindObjectOfType(typeof(SkidmarkManager)) as SkidmarkManager;
			if (skidMarks != null)
				skidMarks.Reset();
			pickUpManager.RespawnPickUps();

			// Let the HUD know
			uiManager.ChangeScreen(TrackEditorScreenType.HUD);
		}
	}

	/// <summary>
	/// Locks the cursor, clears any selection or preview, and shows only the free camera and its
	/// HUD.
	/// </summary>
	public void SetFreecamMode()
	{
		Screen.lockCursor = true;
		SetDefaultMode();

		state = TrackEditorState.FreecamMode;
		camManager.ShutDownAllCameras(false);
		camManager.FreeCamera.gameObject.SetActive(true);

		uiManager.ChangeScreen(TrackEditorScreenType.FreecamHUD);

		// Clearing the keys makes the Escape tracking in CheckKeysFreecam start fresh.
		pressedKeys.Clear();
	}

	/// <summary>
	/// Turns the dynamic objects on, places the test car on the grid and hides the editor-only
	/// elements before play.
	/// </summary>
	public void SetTestDriveMode()
	{
		Screen.lockCursor = true;
		SetDefaultMode();

		state = TrackEditorState.TestDriveMode;
		camManager.ShutDownAllCameras(false);
		camManager.GetPlayerGameCameraObj(0).SetActive(true);
		EnableDynamicObjects(true);

		PrepareTestDriveCar();
		uiManager.ChangeScreen(TrackEditorScreenType.GameHUD);
		ShowGameplayElements(false);
		pickUpManager.PrepareForTestDrive();

		pressedKeys.Clear();
	}

	public void TakeThumbnailScreenshot()
	{
		this.TakeThumbnailScreenshot(false, null);
	}

	/// <summary>
	/// Without force, it only runs when the free camera is active; with force, it activates the
	/// free camera for one capture, and OnScreenshotTaken switches it off again.
	/// </summary>
	public void TakeThumbnailScreenshot(bool force, TrackEditorLogicDelegate screenshotDelegate)
	{
		if (!camManager.FreeCamera.gameObject.activeInHierarchy && !force)
			return;

		// Otherwise, we need to activate the freecam so that "createThumbnail" works.
		ScreenshotHelper screenshotHelper = camManager.FreeCamera.GetComponent<ScreenshotHelper>();
		if (screenshotHelper == null)
			return;

		screenshotTakenDelegate = screenshotDelegate;
		screenshotHelper.TakeScreenshotNextTick(OnScreenshotTaken);

		if (!camManager.FreeCamera.gameObject.activeInHierarchy)
		{
			camManager.FreeCamera.gameObject.SetActive(true);
			deactivateFreeCamOnScreenshot = true;
		}
	}

	/// <summary>
	/// The AI track is rebuilt from the current logic track, so the AIPlayer on the car resets
	/// against the edited layout, and the car is placed at grid slot 0 facing along the grid.
	/// </summary>
	private void PrepareTestDriveCar()
	{
		testDriveVehicle.SetActive(true);
		testDriveCar.ResetCar();
		testDriveCar.ResetBoost();
		testDrivePlayer.State = LogicPlayer.PlayerState.Playing;

		aiTrack.BuildFromLogicTrack(track);
		AIPlayer aiPlayer = testDriveVehicle.GetComponent<AIPlayer>();
		aiPlayer.Reset();

		DebugUtils.Assert(startGrid != null, "Couldn't find the start grid!");
		startGrid.CalculatePlayersPos();
		testDriveVehicle.transform.position = startGrid.GetPlayerPosition(0); 
		testDriveVehicle.transform.rotation = startGrid.transform.rotation;
	}

	/// <summary>
	/// Toggles the track's editor elements together with every TimeAttackCheckpoint object that
	/// FindObjectsOfType returns.
	/// </summary>
	private void ShowGameplayElements(bool show)
	{
		// Checkpoints and nodes
		track.EnableEditorElems(show);

		// TimeAttack checkpoints
		UnityEngine.Object[] timeAttackCheckpoints = FindObjectsOfType(typeof(TimeAttackCheckpoint));
		for (int i = 0; i < timeAttackCheckpoints.Length; ++i)
		{
			TimeAttackCheckpoint checkpoint = timeAttackCheckpoints[i] as TimeAttackCheckpoint;
			if (checkpoint != null) checkpoint.gameObject.SetActive(show);
		}
	}

	/** Remove from the scene the items that give power ups */
	private void RemovePowerUpItems()
	{
		// Returns early when the result of the cast is null.
		BasePowerUpObject[] powerUpObjects = FindObjectsOfType(typeof(BasePowerUpObject)) as BasePowerUpObject[];
		if (powerUpObjects == null) return;

		for (int i = 0; i < powerUpObjects.Length; ++i)
			Destroy(powerUpObjects[i].gameObject);
	}

	/// <summary>
	/// Disabling resets each object, and enabling records its current transform as the start
	/// transform.
	/// </summary>
	private void EnableDynamicObjects(bool enable)
	{
		UnityEngine.Object[] objects = FindObjectsOfType(typeof(DynamicObject));
		foreach (DynamicObject dynamicObj in objects)
		{
			dynamicObj.EnableDynamicObject(enable);
			
			if (!enable)
				dynamicObj.Reset();
			else
				dynamicObj.SetStartTransform();
		}
	}

	/// <summary>
	/// Casts through every collider under the cursor and keeps the nearest hit that belongs to an
	/// EditorObject. Track nodes are given distance 0, so they win over any other hit, and on equal
	/// distances the first hit is kept.
	/// </summary>
	private GameObject FindObjectInPos(Vector2 pos)
	{
		Camera cam = camManager.ActiveCamera;
		if (cam == null) return null;

		Ray ray = ScreenPointToRay(cam, pos);

		RaycastHit[] hits = Physics.RaycastAll(ray, 1000f, selectRaycastMask);
		GameObject resultObj = null;

		if (hits.Length > 0)
		{
			float minRayDist = float.MaxValue;
			for (int i = 0; i < hits.Length; ++i)
			{
				if (hits[i].collider == null)
					continue;

				GameObject candidateObj = GetSelectableObject(hits[i].collider);
				EditorObject editorObject = (candidateObj != null ? candidateObj.GetComponent<EditorObject>() : null);
				if (editorObject != null)
				{
					float colliderRayDist = hits[i].distance;
					// There might be some problems selecting the nodes because they don't have colliders.
					// Make their selection distance cero, so that if an object is found it's being overriden
					// by the found node
					if (editorObject.type == EditorObjectType.TrackNode)
						colliderRayDist = 0f;

					if (colliderRayDist < minRayDist)
					{
						minRayDist = colliderRayDist;
						resultObj = candidateObj;
					}
				}
			}
		}

		return resultObj;
	}

	/// <summary>
	/// Climbs from the hit collider to the first ancestor with an EditorObject, stopping just below
	/// visualTrackRoot or at the scene root; colliders tagged Background return null.
	/// </summary>
	private GameObject GetSelectableObject(Collider collider)
	{
		if (collider == null || collider.gameObject.tag == "Background")
			return null;

		GameObject obj = collider.gameObject;
		while (obj.transform.parent != null && obj.transform.parent != visualTrackRoot)
		{
			EditorObject editorObj = obj.GetComponent<EditorObject>();
			if (editorObj != null)	break;
			obj = obj.transform.parent.gameObject;
		}

		return obj;
	}

	/// <summary>
	/// The previous selection always goes back to the Default layer first. The new one is moved to
	/// Ignore Raycast, so select and ground raycasts pass through it, and selectionTimer restarts
	/// the pulse.
	/// </summary>
	private void SelectObject(GameObject obj)
	{
		UnselectObject();

		selectedObj = obj;
		if (selectedObj != null)
		{
			Utils.SetLayerRecursively(selectedObj, "Ignore Raycast");
			mode = TrackEditorMode.ObjectSelected;
		}
		else
		{
			mode = TrackEditorMode.Default;
		}
		selectionTimer = 0f;

		currentGizmo = GizmoType.None;
		ShowGizmosOnSelection();

        if (SelectionChangedEvent != null)
            SelectionChangedEvent(this);
	}

	private void UnselectObject()
	{
		if (selectedObj == null)
			return;

		// The object is set to Default whatever layer it had before selection.
		Utils.SetLayerRecursively(selectedObj, "Default");
		selectedObj = null;
		mode = TrackEditorMode.Default;
	}

	/// <summary>
	/// Moves all gizmos to the selected object and shows them by the EditorObject's move, rotate
	/// and scale flags. Track nodes show add-node and start-line instead of duplicate, and delete
	/// is shown for any selection.
	/// </summary>
	private void ShowGizmosOnSelection()
	{
		if (selectedObj != null)
		{
			movementGizmo.transform.position = selectedObj.transform.position;
			rotationGizmo.transform.position = selectedObj.transform.position;
			scaleGizmo.transform.position = selectedObj.transform.position;
			duplicateGizmo.transform.position = selectedObj.transform.position;
			addNodeGizmo.transform.position = selectedObj.transform.position;
			deleteGizmo.transform.position = selectedObj.transform.position;
			setStartLineGizmo.transform.position = selectedObj.transform.position;

			EditorObject editorObject = selectedObj.GetComponent<EditorObject>();
			DebugUtils.Assert(editorObject != null, "Selectable objects must have the EditorObject component");
			if (editorObject != null)
			{
				movementGizmo.gameObject.SetActive(editorObject.canMove);
				rotationGizmo.gameObject.SetActive(editorObject.canRotateY);
				scaleGizmo.gameObject.SetActive(editorObject.canScale);

				bool nodeObject = (editorObject.type == EditorObjectType.TrackNode);
				duplicateGizmo.gameObject.SetActive(!nodeObject);
				addNodeGizmo.gameObject.SetActive(nodeObject);
				deleteGizmo.gameObject.SetActive(true);
				setStartLineGizmo.gameObject.SetActive(nodeObject);
			}
		}
		else
		{
			movementGizmo.gameObject.SetActive(false);
			rotationGizmo.gameObject.SetActive(false);
			scaleGizmo.gameObject.SetActive(false);
			duplicateGizmo.gameObject.SetActive(false);
			addNodeGizmo.gameObject.SetActive(false);
			deleteGizmo.gameObject.SetActive(false);
			setStartLineGizmo.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Returns early for a repeat of the same prefab, so the current preview is kept. Null or a
	/// null prefab ends creation. Otherwise it clears the selection, closes the options panel and
	/// spawns a preview at y -1000 until UpdateTempCreationObj moves it under the cursor.
	/// </summary>
	public void SetCreationModel(EditorObjectsDataBase.EditorGameObjectInfo objInfo)
	{
		if ((objInfo == null && creationObjInfo == null)
			|| (objInfo != null && creationObjInfo != null && objInfo.prefab == creationObjInfo.prefab))
			return;

		creationObjInfo = null;
		if (creationTempObj != null) Destroy(creationTempObj);
		creationTempObj = null;
		if (objInfo == null || objInfo.prefab == null)
		{
			mode = TrackEditorMode.Default;
			return;
		}
		
		UnselectObject();

		EditorUIMainScreen hudScreen = uiManager.GetScreen(TrackEditorScreenType.HUD) as EditorUIMainScreen;
		hudScreen.objectsHierarchy.HideOptions();

		/** Creation model is set and instantiated, and mode whitches to creating */
		creationObjInfo = objInfo;
		creationTempObj = Instantiate(creationObjInfo.prefab, new Vector3(0, -1000f, 0), Quaternion.identity) as GameObject;
		creationTempObj.name = "Temp " + objInfo.name;

		// The preview is on Ignore Raycast, so the placement ray hits the ground under it, not the
		// preview itself.
		Utils.SetLayerRecursively(creationTempObj, "Ignore Raycast");
		mode = TrackEditorMode.Creating;

		// DynamicObjects need to be disabled in the editor. Sploppy!
		EditorObject editorObj = creationTempObj.GetComponent<EditorObject>();
		if (editorObj.type == EditorObjectType.DynamicObject)
		{
			DynamicObject dynamicObj = creationTempObj.GetComponentInChildren<DynamicObject>();
			if (dynamicObj != null)
			{
				dynamicObj.EnableDynamicObject(false);
			}
		}

		// Wait for the user to continou clicking or to release the mouse button to change the mode
		timeSinceCreationButtonPressed = MaxTimePressingButtonToConsiderClick;
	}

	/// <summary>
	/// Drops a real instance of the creation model on the ground under the cursor, snapped to
	/// snapDistance, and parents it under the root for its EditorObject type.
	/// </summary>
	private GameObject InstantiateCreationObject(Vector2 mousePos)
	{
		Camera cam = camManager.ActiveCamera;
		if (cam == null) return null;

		Ray ray = ScreenPointToRay(cam, mousePos);

		RaycastHit hit;
		bool hasHit = Physics.Raycast(ray, out hit, 1000f, creationRaycastMask);
		DebugUtils.Assert(hasHit, "Couldn't find a point on the ground for the given mouse position: " + mousePos.x + ", " + mousePos.y);
		if (!hasHit) return null;

		GameObject newObj = Instantiate(creationObjInfo.prefab) as GameObject;
		newObj.name = creationObjInfo.name;
		EditorObject editorObject = newObj.GetComponent<EditorObject>();

		// Keep track of the path under which the object is stored
		editorObject.Path = creationObjInfo.path;

		switch (editorObject.type)
		{
			case EditorObjectType.StaticObject:
				if (visualTrackRoot != null) newObj.transform.parent = visualTrackRoot;
				break;

			case EditorObjectType.DynamicObject:
				if (dynamicObjectsRoot != null) newObj.transform.parent = dynamicObjectsRoot;
				// Deactivate it or it will move while editing
				DynamicObject dynamicObj = newObj.GetComponentInChildren<DynamicObject>();
				if (dynamicObj != null)
				{
					dynamicObj.EnableDynamicObject(false);
				}
				break;

			case EditorObjectType.TrackNode:
				DebugUtils.Assert(false, "Can we instantiate track nodes?!");
				newObj.transform.parent = track.transform;
				break;

			case EditorObjectType.PickUp:
				if (pickUpManager != null) newObj.transform.parent = pickUpManager.transform;
				break;

			case EditorObjectType.Checkpoint:
				if (checkpointsRoot != null) newObj.transform.parent = checkpointsRoot;
				break;

			default:
				DebugUtils.Assert(false, "Unknown or invalid object type!");
				break;
		}

		if (newObj.collider != null) newObj.collider.enabled = true;

		// Set up its initial position so that it's in front of the camera and snaps to positions
		Vector3 nodePos = hit.point;
		Vector3 snappedPos = SnapMovement(nodePos);
		newObj.transform.position = snappedPos;

		// Restore the layer
		Utils.SetLayerRecursively(newObj, "Default");

		return newObj;
	}

	private void UpdateTempCreationObj(Vector2 mousePos)
	{
		if (mode != TrackEditorMode.Creating || creationTempObj == null)
			return;

		Camera cam = camManager.ActiveCamera;
		if (cam == null) return;

		Ray ray = ScreenPointToRay(cam, mousePos);

		RaycastHit hit;
		bool hasHit = Physics.Raycast(ray, out hit, 1000f, creationRaycastMask);
		DebugUtils.Assert(hasHit, "Couldn't find a point on the ground for the given mouse position: " + mousePos.x + ", " + mousePos.y);
		if (!hasHit) return;

		Vector3 nodePos = hit.point;
		Vector3 snappedPos = SnapMovement(nodePos);
		creationTempObj.transform.position = snappedPos;
	}

	/// <summary>
	/// Replaces the child control nodes of both splines with one node per track node on each edge,
	/// starting and ending at the finish line, so a ring of N nodes gives N + 1 control nodes per
	/// side. The loop stops after 1000 segments or at a node without next, and each mesh gets 3
	/// segments per track segment; for example, 8 nodes give 9 control nodes and 24 segments.
	/// </summary>
	public static void GenerateRoadsideLines(Track track, Spline leftRoadsideLine, Spline rightRoadsideLine,
		SplineMesh leftRoadsideLineMesh, SplineMesh rightRoadsideLineMesh)
	{
		// Destroy old roadside lines
		List<GameObject> oldRoadsideControlNodes = new List<GameObject>(leftRoadsideLine.transform.childCount + rightRoadsideLine.transform.childCount);
		for (int i = 0; i < leftRoadsideLine.transform.childCount; ++i)
		{
			oldRoadsideControlNodes.Add(leftRoadsideLine.transform.GetChild(i).gameObject);
		}
		for (int i = 0; i < rightRoadsideLine.transform.childCount; ++i)
		{
			oldRoadsideControlNodes.Add(rightRoadsideLine.transform.GetChild(i).gameObject);
		}

		for (int i = 0; i < oldRoadsideControlNodes.Count; ++i)
		{
			UnityEngine.Object.Destroy(oldRoadsideControlNodes[i]);
		}
		oldRoadsideControlNodes = null;

		// Go around the track creating control nodes for the splines
		TrackNode node = track.finishLine;

		string nodeName = string.Format("0000");
		GameObject leftNodeObject = new GameObject(nodeName);
		GameObject rightNodeObject = new GameObject(nodeName);
		leftNodeObject.transform.parent = leftRoadsideLine.transform;
		rightNodeObject.transform.parent = rightRoadsideLine.transform;

		Vector3 nodePos = node.LeftPos;
		Vector3 rightPos = node.RightPos;
		// The lines are lifted to a height of 0.05.
		nodePos.y = 0.05f;
		rightPos.y = 0.05f;
		leftNodeObject.transform.position = nodePos;
		rightNodeObject.transform.position = rightPos;
		
		leftNodeObject.AddComponent<SplineControlNode>();
		rightNodeObject.AddComponent<SplineControlNode>();

		// Create the rest of the control nodes
		TrackNode crtNode = node;
		int numSegments = 0;
		do
		{
			crtNode = crtNode.next;
			++numSegments;
			
			// The names are zero-padded, so 7 becomes 0007 and they sort in the same order as the
			// ring.
			nodeName = string.Format("{0:0000}", numSegments);

			leftNodeObject = new GameObject(nodeName);
			rightNodeObject = new GameObject(nodeName);
			leftNodeObject.transform.parent = leftRoadsideLine.transform;
			rightNodeObject.transform.parent = rightRoadsideLine.transform;

			nodePos = crtNode.LeftPos;
			rightPos = crtNode.RightPos;
			nodePos.y = 0.05f;
			rightPos.y = 0.05f;
			leftNodeObject.transform.position = nodePos;
			rightNodeObject.transform.position = rightPos;

			leftNodeObject.AddComponent<SplineControlNode>();
			rightNodeObject.AddComponent<SplineControlNode>();
		}
		while (crtNode.next != null && crtNode != node && numSegments < 1000);
		
		// We need at least as many segments as there are nodes
		leftRoadsideLineMesh.segmentCount = 3 * numSegments;
		rightRoadsideLineMesh.segmentCount = 3 * numSegments;
	}

	/// <summary>
	/// Reads the spline components on first use, then rebuilds the lines from the current track.
	/// </summary>
	private void GenerateRoadsideLines()
	{
		if (leftRoadsideLine == null)
			GetRoadsideLines();
		
		GenerateRoadsideLines(track, leftRoadsideLine, rightRoadsideLine, leftRoadsideLineMesh, rightRoadsideLineMesh);
	}

	private void GetRoadsideLines()
	{
		leftRoadsideLine = leftRoadsideLineObj.GetComponent<Spline>();
		leftRoadsideLineMesh = leftRoadsideLineObj.GetComponent<SplineMesh>();
		rightRoadsideLine = rightRoadsideLineObj.GetComponent<Spline>();
		rightRoadsideLineMesh = rightRoadsideLineObj.GetComponent<SplineMesh>();
	}

	public void PostRender()
	{
		RenderSelection();
	}

	/// <summary>
	/// Draws a pulsing white wireframe around the selection: an oriented box from a BoxCollider's
	/// center and size times local scale, or otherwise an axis-aligned box from the collider's
	/// world bounds center and extents.
	/// </summary>
	private void RenderSelection()
	{
		if (selectedObj == null)
			return;

		float selectionScale = ScaleOnSelectionTimer();

		Collider col = selectedObj.collider;
		if (col != null)
		{
			BoxCollider boxCol = col as BoxCollider;
			if (boxCol != null)
			{
				Vector3 pos = selectedObj.transform.TransformPoint(boxCol.center);
				Vector3 scale = new Vector3(
					selectionScale * boxCol.size.x * selectedObj.transform.localScale.x,
					selectionScale * boxCol.size.y * selectedObj.transform.localScale.y,
					selectionScale * boxCol.size.z * selectedObj.transform.localScale.z);

				renderHelper.RenderWireframeCube(selectedObj.transform.rotation, pos, scale, Color.white);
			}
			else
			{
				Vector3 extents = col.bounds.center;
				Vector3 scale = selectionScale * col.bounds.extents;
				renderHelper.RenderWireframeCube(extents, scale, Color.white);

			}
		}
	}

	/// <summary>
	/// Grows from 0.5 to 0.75 during the first 0.25 s after selection, shrinks back to 0.5 by 0.375
	/// s and then holds; for example, at 0.3 s t is 0.4, giving 0.65.
	/// </summary>
	private float ScaleOnSelectionTimer()
	{
		float selectionScale;
		if (selectionTimer >= MaxTimePressingButtonToConsiderClick * 1.5f)
		{
			selectionScale = 0.5f;
		}
		else if (selectionTimer > MaxTimePressingButtonToConsiderClick)
		{
			float t = (selectionTimer - MaxTimePressingButtonToConsiderClick) * (1f / (MaxTimePressingButtonToConsiderClick * 0.5f));
			selectionScale = (1f - t) * 0.75f + t * 0.5f;
		}
		else
		{
			float t = selectionTimer * (1f / MaxTimePressingButtonToConsiderClick);
			selectionScale = (1f - t) * 0.5f + t * 0.75f;
		}

		return selectionScale;
	}

	/// <summary>
	/// Casts only against the UI layer for a GizmoCollider. Button gizmos fire their action here,
	/// and None is returned when nothing is hit or nothing is selected.
	/// </summary>
	private GizmoType GetGizmoUnderClick(Vector2 pos)
	{
		Camera cam = camManager.ActiveCamera;
		if (cam == null || selectedObj == null)
			return GizmoType.None;

		Ray ray = ScreenPointToRay(cam, pos);

		RaycastHit hit;
		bool hasHit = Physics.Raycast(ray, out hit, 1000f, gizmosRaycastMask);
		if (hasHit && hit.collider != null)
		{
			GizmoCollider gizmo = hit.collider.GetComponent<GizmoCollider>();
			if (gizmo != null)
			{
				if (gizmo.gizmoType == GizmoType.Button) OnGizmoButtonClicked(gizmo);
				return gizmo.gizmoType;
			}
		}

		return GizmoType.None;
	}

	private void UpdateGizmo()
	{
		// Movement_Y_Axis drives world z, the vertical screen axis of the editor camera.
		switch (currentGizmo)
		{
			case GizmoType.Movement: UpdateMovement(true, true); break;
			case GizmoType.Movement_X_Axis: UpdateMovement(true, false); break;
			case GizmoType.Movement_Y_Axis: UpdateMovement(false, true); break;
			case GizmoType.Rotation: UpdateRotation(); break;
			case GizmoType.Scale: UpdateScale(); break;
		}
	}

	/// <summary>
	/// Applies the total mouse offset since the press to the initial position, so the object does
	/// not drift. The offset is negated, since ConvertScreenMovementToWorld gives the opposite pan
	/// direction, then snapped, and the object is dropped onto whatever the ground ray hits below.
	/// </summary>
	private void UpdateMovement(bool xAxis, bool yAxis)
	{
		// Get the screen position movement and convert it to world coordinates
        Vector2 mouseMovementInPixels = mousePos - initialMousePos;
		Vector3 mouseMovement = ConvertScreenMovementToWorld(mouseMovementInPixels);
		if (!xAxis) mouseMovement.x = 0f;
		if (!yAxis) mouseMovement.z = 0f;
		
		// Add it to the initial camera position
		mouseMovement = -mouseMovement;
		mouseMovement = SnapMovement(mouseMovement);
		Vector3 editedObjNewPos = initialObjectPos + mouseMovement;

        // Raycast to the ground to place the object correctly
        RaycastHit hit;
        // The ray starts 100 units above the target and points down; the selected object is on
        // Ignore Raycast, so it does not hit itself.
        Ray ray = new Ray(editedObjNewPos + new Vector3(0f, 100f, 0f), new Vector3(0f, -1f, 0f));
        bool hasHit = Physics.Raycast(ray, out hit, 1000f, creationRaycastMask);
        DebugUtils.Assert(hasHit, "Couldn't find a point on the ground for the given mouse position: " + mousePos.x + ", " + mousePos.y);
        if (hasHit)
        {
            editedObjNewPos = hit.point;
        }

        selectedObj.transform.position = editedObjNewPos;

		EditorObject editorObj = selectedObj.GetComponent<EditorObject>();
		// Moving a track node changes the road edges, so the roadside lines are regenerated.
		if (editorObj.type == EditorObjectType.TrackNode)
		{
			GenerateRoadsideLines();
		}

		ShowGizmosOnSelection();
	}

    /// <summary>
    /// Rounds each axis to the nearest multiple of snapDistance; for example, with 0.5, 1.3 becomes
    /// 1.5.
    /// </summary>
    private Vector3 SnapMovement(Vector3 offset)
    {
        // Snap the movement to the nearest calculated position
		Vector3 snappedOffset = offset;
        snappedOffset.x = Mathf.Round(snappedOffset.x/snapDistance) * snapDistance;
        snappedOffset.y = Mathf.Round(snappedOffset.y/snapDistance) * snapDistance;
        snappedOffset.z = Mathf.Round(snappedOffset.z/snapDistance) * snapDistance;

		return snappedOffset;
    }

	private void UpdateRotation()
	{
		// Get the horizontal movement
		Vector2 mouseMovementInPixels = mousePos - initialMousePos;
		
		// Transform it into "rotation steps" by dividing it by the pixelsToIncreaseRotation
		// This way, every pixelsToIncreaseRotation pixels we rotate rotationStepsCount steps
		float rotationStepsCount = Mathf.Floor(mouseMovementInPixels.x / pixelsToIncreaseRotation);
		// Floor counts whole steps toward minus infinity: 25 px at 10 px per step gives 2 steps,
		// 30 degrees, while -5 px already gives -1 step, -15 degrees.
		float rotationDeg = rotationIncrementDegs * rotationStepsCount;
		
		// Do the rotation
		float rotatedAngle = initialObjectRotation + rotationDeg;
		Vector3 newEuler = selectedObj.transform.localEulerAngles;
		newEuler.y = rotatedAngle;
		selectedObj.transform.localEulerAngles = newEuler;

		ShowGizmosOnSelection();
	}

	/// <summary>
	/// Vertical drag is counted in whole steps of pixelsToIncreaseScale pixels. Track nodes get
	/// width equal to the recorded initial scale plus one unit per step, at least 1, and other
	/// objects get scaleIncrement per step, at least 0; for example, 35 px at 10 px per step and
	/// 0.1 adds 0.3.
	/// </summary>
	private void UpdateScale()
	{
		// Get the mouse movement created
		Vector2 mouseMovementInPixels = mousePos - initialMousePos;

		// Divide by incrementPixelCount so the user doesn't have to move so much
		float scaleMov = Mathf.Floor(mouseMovementInPixels.y / pixelsToIncreaseScale);

		// If this is a track node, increase its width. Otherwise we use its scale
		TrackNode node = selectedObj.GetComponent<TrackNode>();
		if (node != null)
		{
			node.width = Mathf.Max(1f, initialObjectScale + scaleMov);
			GenerateRoadsideLines();
		}
		else
		{
			float scaleInc = scaleIncrement * scaleMov;
			float newScale = Mathf.Max(0f, initialObjectScale + scaleInc);
			EditorObject editorObj = selectedObj.GetComponent<EditorObject>();
			if (editorObj != null)
			{
				editorObj.Scale = newScale;
			}

			ShowGizmosOnSelection();
		}
	}

	/// <summary>
	/// Saves through LevelSerializer and shows a localized error dialog with the filename when
	/// saving fails; the callback is passed on to the serializer.
	/// </summary>
	public bool SaveToFile(string filename, SaveTrackFileDelegate finishedSavingCallback)
	{
		LevelSerializer serializer = new LevelSerializer(this);
		bool success = serializer.SaveToFile(filename, finishedSavingCallback);

		if (!success)
		{
			string txt = Localization.instance.Get("Error_Saving_File");
			txt = String.Format(txt, filename);
			uiManager.ShowMessageDialog(txt, null);
		}

		return success;
	}

	/// <summary>
	/// On success, rebuilds the AI track, the start grid and the roadside lines and moves the
	/// camera over the finish line at its current height; on failure, it shows a localized error
	/// dialog.
	/// </summary>
	public bool LoadFromFile(string filename)
	{
		LevelSerializer loader = new LevelSerializer(this);
		bool success = loader.LoadFromFile(filename, false);
		if (success)
		{
			// Rebuild the AI track and generate roadside lines
			aiTrack.BuildFromLogicTrack(track);
			SetGridPosition(track.finishLine);
			GenerateRoadsideLines();

			// Set the camera above the finish line
			Vector3 tmpPos = track.finishLine.transform.position;
			editorCamera.transform.position = new Vector3(tmpPos.x, editorCamera.transform.position.y, tmpPos.z);
		}
		else
		{
			string txt = Localization.instance.Get("Error_Loading_File");
			txt = string.Format(txt, filename);
			uiManager.ShowMessageDialog(txt, null);
		}

		return success;
	}

	#region Screenshots
	/** Called once the screenshot has been taken */
	public void OnScreenshotTaken(Texture2D screenshot)
	{
		// The pixel array is copied as is, so the screenshot and the thumbnail texture need the
		// same dimensions; Apply uploads the change.
		Color[] pixels = screenshot.GetPixels();
		shareInfo.trackThumbnail.SetPixels(pixels);
		shareInfo.trackThumbnail.Apply();
		shareInfo.thumbnailValid = true;

		if (deactivateFreeCamOnScreenshot)
		{
			// The freecam was activated for the sole purpose of taking a screenshot
			// Deactivate it now
			deactivateFreeCamOnScreenshot = false;
			camManager.FreeCamera.gameObject.SetActive(false);
		}

		// Call the thumbnail callback, if it exists
		if (screenshotTakenDelegate != null)
		{
			screenshotTakenDelegate(this);
			screenshotTakenDelegate = null;
		}

		Debug.Log("Screenshot taken!");
	}
	#endregion
}
