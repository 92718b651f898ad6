/*
 * Tests the track editor in a scene built by hand. BuildEditorScene creates the editor logic, its
 * UI, cameras, gizmo and a three-node ring track, and registers the editor-object and car
 * templates in PlayerLoop.Assets; each test then runs frames so the editor starts. Helpers place
 * objects the way the editor does, save and wait for the save callback, or share through the track
 * info screen's button. GameSetupInfo.Instance.TrackInfo.filename is set before each build: empty
 * starts a new track, and a saved file's name loads that file, as the round-trip test shows. The
 * tests cover publishing across two visits, the save and load round trip, refusal of a damaged
 * file, start-line handover on delete, snapping, file names and failed saves.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class TrackEditorTests : SceneTest
{
	/// <summary>
	/// Creates a new GameObject with the given name, puts it under parent unless parent is null,
	/// and returns the new component of type T added to it.
	/// </summary>
	private static T Add<T>(string name, GameObject parent) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.parent = parent.transform;
		}
		return go.AddComponent<T>();
	}

	// What the editor scene holds, and the editor objects and test drive car it loads from Resources.
	private static TrackEditorLogic BuildEditorScene()
	{
		// The material the editor camera draws the editor lines in after it renders, as the scene's track hands it over.
		EditorRenderHelper.Instance.RenderMat = new Material(Shader.Find("VertexLit"));
		// The parent stays inactive, so every template under it stays inactive while it is stored
		// in the asset table.
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		foreach (string path in EditorObjectsList.objects)
		{
			// Each path from EditorObjectsList.objects gets one template under the key
			// "TrackEditor/" plus the path. A lookup of that key then finds an EditorObject
			// template.
			PlayerLoop.Assets["TrackEditor/" + path] = Add<EditorObject>(path, prefabs).gameObject;
		}
		GameObject car = new GameObject("Jeep");
		car.SetActive(false);
		car.AddComponent<Car>();
		car.AddComponent<LogicPlayer>();
		car.AddComponent<CarSoundController>();
		PlayerLoop.Assets["Cars/Jeep"] = car;

		TrackEditorLogic logic = Add<TrackEditorLogic>("Editor", null);
		GameObject hud = new GameObject("Game HUD");
		hud.SetActive(false);
		hud.transform.parent = logic.transform;
		hud.AddComponent<EditorGameHUD>();

		// The cameras object is switched on only after all three camera children and the
		// CameraManager are in place, so they become active together.
		GameObject cameras = new GameObject("Cameras");
		cameras.SetActive(false);
		Add<TrackEditorCamera>("Editor Camera", cameras);
		Add<ThirdPersonCamera>("Third Person Camera", cameras).gameObject.AddComponent<Camera>();
		Add<TopDownCamera>("Top Down Camera", cameras).gameObject.AddComponent<Camera>();
		cameras.AddComponent<CameraManager>();
		cameras.SetActive(true);

		UIRoot uiRoot = Add<UIRoot>("UI Root", null);
		logic.editorUICamera = Add<UICamera>("UI Camera", uiRoot.gameObject);
		logic.topUIBackground = Add<Transform>("Top", uiRoot.gameObject);
		logic.bottomUIBackground = Add<Transform>("Bottom", uiRoot.gameObject);
		TrackEditorUIManager uiManager = Add<TrackEditorUIManager>("UI Manager", uiRoot.gameObject);
		TEMessageDialogScreen messageDialog = Add<TEMessageDialogScreen>("Message Dialog", uiManager.gameObject);
		messageDialog.okButton = Add<UIButton>("OK", messageDialog.gameObject);
		messageDialog.msgLabel = Add<UILabel>("Message", messageDialog.gameObject);
		GameObject gizmo = new GameObject("Gizmo");
		gizmo.SetActive(false);
		// One inactive Gizmo stands in for all seven gizmo fields of the editor.
		logic.movementGizmo = logic.rotationGizmo = logic.scaleGizmo = logic.duplicateGizmo = logic.addNodeGizmo =
			logic.deleteGizmo = logic.setStartLineGizmo = gizmo.AddComponent<Gizmo>();
		logic.leftRoadsideLineObj = Add<SplineMesh>("Left Line", null).gameObject;
		logic.leftRoadsideLineObj.AddComponent<Spline>();
		logic.rightRoadsideLineObj = Add<SplineMesh>("Right Line", null).gameObject;
		logic.rightRoadsideLineObj.AddComponent<Spline>();

		logic.visualTrackRoot = new GameObject("Visual Track").transform;
		logic.checkpointsRoot = new GameObject("Checkpoints").transform;
		logic.backgroundRoot = new GameObject("Background").transform;
		GameObject pickUps = new GameObject("Pick Ups");
		pickUps.SetActive(false);
		logic.pickUpManager = pickUps.AddComponent<PickUpManager>();
		Add<AITrack>("AI Track", null);
		Add<StartGrid>("Start Grid", null).finishRaceEffects = new ParticleSystem[0];

		// The new track's ring of three nodes.
		Track track = Add<Track>("Track", null);
		TrackNode[] nodes = new TrackNode[3];
		for (int i = 0; i < nodes.Length; i++)
		{
			// Node i sits at (40·i, 0, 60·(i mod 2)): (0,0,0), (40,0,60) and (80,0,0).
			nodes[i] = Add<TrackNode>("TrackNode0" + i, track.gameObject);
			nodes[i].transform.position = new Vector3(40 * i, 0, 60 * (i % 2));
		}
		for (int i = 0; i < nodes.Length; i++)
		{
			// With i + 1 taken mod 3, node 2 links back to node 0 and closes the ring. Node 0 then
			// becomes the finish line.
			nodes[i].next = nodes[(i + 1) % nodes.Length];
		}
		track.finishLine = nodes[0];

		// The save system is the first scene's and outlives a visit to the editor.
		if (SaveSystem.Instance == null)
		{
			// A Camera is added to the save system's object along with the SaveSystem.
			Add<SaveSystem>("Save System", null).gameObject.AddComponent<Camera>();
		}
		return logic;
	}

	// An object placed as the editor places it: a clone of the database's prefab under the visual track, keeping its
	// path (set only by the game's own assembly).
	private static void Place(TrackEditorLogic logic, string path, Vector3 pos, float yaw, float scale)
	{
		// FindObject returns both the prefab to clone and the path that the loaded object must
		// report.
		EditorObjectsDataBase.EditorGameObjectInfo info = logic.ObjectsDB.FindObject(path);
		GameObject obj = Object.Instantiate(info.prefab) as GameObject;
		obj.transform.parent = logic.visualTrackRoot;
		obj.transform.position = pos;
		obj.transform.eulerAngles = new Vector3(0, yaw, 0);
		EditorObject editorObject = obj.GetComponent<EditorObject>();
		editorObject.Scale = scale;
		typeof(EditorObject).GetProperty("Path").SetValue(editorObject, info.path);
	}

	/// <summary>
	/// Returns the success value passed to the save callback. It returns null if the callback has
	/// not been called within 600 frames.
	/// </summary>
	private static bool? SaveAndWait(TrackEditorLogic logic, string filename)
	{
		bool? saved = null;
		logic.SaveToFile(filename, success => saved = success);
		for (int i = 0; i < 600 && saved == null; i++)
		{
			RunFrames(1);
		}
		return saved;
	}

	// A new track in the editor, shared from its track info screen with the given name as the share button does.
	private static TrackEditorLogic Share(string trackName)
	{
		// An empty filename keeps the default three-node track from BuildEditorScene, with nothing
		// loaded.
		GameSetupInfo.Instance.TrackInfo.filename = string.Empty;
		TrackEditorLogic logic = BuildEditorScene();
		TrackEditorUIManager uiManager = Object.FindObjectOfType(typeof(TrackEditorUIManager)) as TrackEditorUIManager;
		Add<TEWaitingDialogScreen>("Waiting Dialog", uiManager.gameObject).msgLabel = Add<UILabel>("Message", null);
		TETrackInfoScreen info = Add<TETrackInfoScreen>("Track Info", uiManager.gameObject);
		// One button serves for save, cancel and screenshot. Only share needs its own button.
		info.saveButton = info.cancelButton = info.takeScreenshotButton = Add<UIButton>("Button", info.gameObject);
		info.shareButton = Add<UIButton>("Share", info.gameObject);
		info.nameInput = Add<UIInput>("Name", info.gameObject);
		info.descriptionInput = Add<UIInput>("Description", info.gameObject);
		info.thumbnailSprite = Add<UITexture>("Thumbnail", info.gameObject);
		// A frame runs before the screen change so the components added above can start first.
		RunFrames(1);
		uiManager.ChangeScreen(TrackEditorScreenType.TrackInfo);
		RunFrames(1);
		logic.ShareInfo.thumbnailValid = true;
		info.nameInput.text = trackName;
		// Calls the click handler registered on the share button, as a real click would.
		UIEventListener.Get(info.shareButton.gameObject).onClick(info.shareButton.gameObject);
		// Waits up to 600 frames for the share to finish. The caller checks ShareInfo.shared, so a
		// timeout fails there.
		for (int i = 0; i < 600 && !logic.ShareInfo.shared; i++)
		{
			RunFrames(1);
		}
		return logic;
	}

	[Fact]
	public void TracksSharedOnTwoVisitsToTheEditorArePublishedWithTheirPreviews()
	{
		new GameObject("SteamSDK").AddComponent<SteamSDK>();
		SteamCloudStorage cloud = SteamSDK.Instance.API.CloudStorage;
		ulong preview = 0;
		cloud.GetPublishedFileDetailsFinishedEvent += (success, id, file, image, name, created, updated, size) =>
			preview = image;
		foreach (string trackName in new string[] { "Pine Valley", "Hill Climb" })
		{
			TrackEditorLogic logic = Share(trackName);
			Assert.True(logic.ShareInfo.shared);
			// The reset runs before each query, so a preview id left over from the first track
			// cannot satisfy the check for the second.
			preview = 0;
			cloud.GetPublishedFileDetails(logic.ShareInfo.steamFileId);
			RunFrames(1);
			Assert.NotEqual(0ul, preview);
			// Leaving for the menu between the two shares is what makes the second one a new
			// visit.
			logic.GoBackToMenu();
			RunFrames(1);
		}
	}

	[Fact]
	public void TrackSavedInTheEditorLoadsBackWithItsNodesObjectsAndShareInfo()
	{
		GameSetupInfo.Instance.TrackInfo.filename = string.Empty;
		TrackEditorLogic logic = BuildEditorScene();
		RunFrames(1);

		// The prev of the finish line is node 2, so the new node goes between node 2 and node 0
		// and becomes the last node before the finish line.
		TrackNode added = logic.AddTrackNode(logic.LogicTrack.finishLine.prev).GetComponent<TrackNode>();
		added.transform.position = new Vector3(30, 0, -20);
		added.width = 14;
		logic.LogicTrack.finishLine.transform.position = new Vector3(0, 0, -10);
		Place(logic, "KidsRoom/Large/Duck", new Vector3(10, 0, 5), 90, 2);
		Place(logic, "KidsRoom/Medium/Ball", new Vector3(-20, 0, 30), 45, 0.5f);
		logic.ShareInfo.name = "Loop";
		logic.ShareInfo.description = "Round the duck";
		logic.ShareInfo.tags = new string[] { "Kids", "Short" };
		logic.ShareInfo.steamFileId = 1234;
		Assert.True(SaveAndWait(logic, "Loop.track"));

		ClearScene();
		GameSetupInfo.Instance.TrackInfo.filename = "Loop.track";
		logic = BuildEditorScene();
		RunFrames(1);

		TrackNode node = logic.LogicTrack.finishLine;
		// Order from the finish line: moved node 0, node 1, node 2, then the added node. Only the
		// added node has a width other than 10.
		Vector3[] positions = { new Vector3(0, 0, -10), new Vector3(40, 0, 60), new Vector3(80, 0, 0), new Vector3(30, 0, -20) };
		float[] widths = { 10, 10, 10, 14 };
		for (int i = 0; i < positions.Length; i++, node = node.next)
		{
			Assert.Equal(positions[i], node.transform.position);
			Assert.Equal(widths[i], node.width);
		}
		// After four steps the walk is back at the finish line, so the ring holds exactly four
		// nodes.
		Assert.Same(logic.LogicTrack.finishLine, node);

		Assert.Equal(2, logic.visualTrackRoot.childCount);
		EditorObject duck = logic.visualTrackRoot.GetChild(0).GetComponent<EditorObject>();
		Assert.Equal("KidsRoom/Large/Duck", duck.Path);
		Assert.Equal(new Vector3(10, 0, 5), duck.transform.position);
		// The precision of 3 decimals allows rounding in the stored angle.
		Assert.Equal(90, duck.transform.eulerAngles.y, 3);
		Assert.Equal(2, duck.Scale);
		EditorObject ball = logic.visualTrackRoot.GetChild(1).GetComponent<EditorObject>();
		Assert.Equal("KidsRoom/Medium/Ball", ball.Path);
		Assert.Equal(45, ball.transform.eulerAngles.y, 3);
		Assert.Equal(0.5f, ball.Scale);

		Assert.Equal("Loop", logic.ShareInfo.name);
		Assert.Equal("Round the duck", logic.ShareInfo.description);
		Assert.Equal(new string[] { "Kids", "Short" }, logic.ShareInfo.tags);
		Assert.Equal(1234ul, logic.ShareInfo.steamFileId);

		// A file whose duck entry lost its scale is refused rather than built in part.
		string path = LevelSerializer.GetFilePath("Loop.track");
		// Scans byte by byte for the first four bytes equal to the hash of "scale", then changes
		// the first of them. The duck entry's key then no longer matches.
		byte[] data = File.ReadAllBytes(path);
		int at = 0;
		while (System.BitConverter.ToUInt32(data, at) != Utils.Hash("scale"))
		{
			at++;
		}
		data[at]++;
		File.WriteAllBytes(path, data);
		ClearScene();
		logic = BuildEditorScene();
		RunFrames(1);
		// No children at all: the ball, which is intact, is not built either.
		Assert.Equal(0, logic.visualTrackRoot.childCount);
	}

	[Fact]
	public void DeletingTheStartNodeMovesTheStartLineToTheNextNode()
	{
		GameSetupInfo.Instance.TrackInfo.filename = string.Empty;
		TrackEditorLogic logic = BuildEditorScene();
		RunFrames(1);
		TrackNode start = logic.LogicTrack.finishLine;
		// The EditorObject with type TrackNode makes the selection treat the start as a track
		// node.
		start.gameObject.AddComponent<EditorObject>().type = EditorObjectType.TrackNode;
		// SelectObject is not public, so it is reached through reflection.
		MethodInfo select = typeof(TrackEditorLogic).GetMethod("SelectObject", BindingFlags.NonPublic | BindingFlags.Instance);
		select.Invoke(logic, new object[] { start.gameObject });
		logic.DeleteSelectedObject();
		RunFrames(1);

		Assert.Same(start.next, logic.LogicTrack.finishLine);
		// Saving must still succeed once the ring has lost its start node.
		Assert.True(SaveAndWait(logic, "Loop.track"));
	}

	// A drag's offset is snapped before it is added to the object's position (the drag itself needs the mouse and a
	// ground hit, which the stand-in has not).
	[Fact]
	public void MoveIsSnappedToTheSnapDistance()
	{
		// Only the logic component is needed, because SnapMovement is called directly.
		TrackEditorLogic logic = Add<TrackEditorLogic>("Editor", null);
		logic.snapDistance = 5;
		MethodInfo snap = typeof(TrackEditorLogic).GetMethod("SnapMovement", BindingFlags.NonPublic | BindingFlags.Instance);
		// With snapDistance 5 each component goes to a multiple of 5: 11.2 becomes 10, 2.4 becomes
		// 0 and -6.1 becomes -5.
		Assert.Equal(new Vector3(10, 0, -5), snap.Invoke(logic, new object[] { new Vector3(11.2f, 2.4f, -6.1f) }));
	}

	[Fact]
	public void TrackNameBecomesASafeFileName()
	{
		// In "../My track" the two dots, the slash and the space each become an underscore, and
		// ".track" is added. An empty name gives an empty string with no extension.
		Assert.Equal("___My_track.track", TETrackInfoScreen.GenerateFilename("../My track"));
		Assert.Equal(string.Empty, TETrackInfoScreen.GenerateFilename(string.Empty));
	}

	[Fact]
	public void TrackThatFailsToSerializeLeavesTheOldFileAndShowsTheError()
	{
		GameSetupInfo.Instance.TrackInfo.filename = string.Empty;
		TrackEditorLogic logic = BuildEditorScene();
		RunFrames(1);
		Assert.True(SaveAndWait(logic, "Loop.track"));
		string path = LevelSerializer.GetFilePath("Loop.track");
		// The bytes of the good save are kept so the file can be compared after the failed
		// attempts.
		byte[] saved = File.ReadAllBytes(path);

		// Too long for the serializer's buffer.
		logic.ShareInfo.description = new string('x', 60000);
		// The failure is returned at once even when no callback is given.
		Assert.False(logic.SaveToFile("Loop.track", null));
		int reports = 0;
		// The callback is counted to check that it reports once and only once.
		Assert.False(logic.SaveToFile("Loop.track", success => reports++));
		RunSeconds(1);
		Assert.Equal(1, reports);
		Assert.Equal(saved, File.ReadAllBytes(path));
		// The error is shown in a dialog, which leaves the editor in the dialog state.
		Assert.Equal(TrackEditorState.InDialogWnd, logic.State);
	}
}
