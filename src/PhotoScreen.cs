/*
 * Runs the replay photo mode. On-screen buttons and gamepad buttons reach the same handlers, which
 * return to the replay screen, cycle the photo camera's filter, or request a screenshot. The photo
 * camera's ScreenshotHelper takes the shot and hands the texture to OnScreenshotTaken, which
 * writes it as a PNG under the user's Pictures folder.
 */
using System;
using System.IO;
using UnityEngine;

public class PhotoScreen : MonoBehaviour
{
	/// <summary>
	/// Time, in seconds, to wait for the 'back' or 'B' buttons on the gamepad to be clicked before actually triggering them.
	/// This is to avoid a pressed-down press registering.
	/// </summary>
	public const float MinTimeToConsiderButtonPress = 0.2f;	

	public UIButton backButton;
	public UIButton takePictureButton;
	public UIButton changeFilterButton;
	public UILabel fpsLabel;
	
	private RaceManager raceManager;
	private ReplayCameraManager replayCamManager;
	private FPSCalculator fpsCalc;
	
	private float buttonTimer = 0;
	/// <summary>
	/// True when back or B was held on the previous checked frame, so the go-back action fires on
	/// release rather than on press.
	/// </summary>
	private bool goBackToFinishScreenPressed = false;
	private GamepadInputs gamepadInputs = new GamepadInputs();
	
	
	void Start ()
	{
		raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;
		replayCamManager = FindObjectOfType(typeof(ReplayCameraManager)) as ReplayCameraManager;
		DebugUtils.Assert(raceManager != null, "There must be a race manager for this screen to work!");
		
		UIEventListener.Get(backButton.gameObject).onClick += OnGoBackToResults;
		UIEventListener.Get(takePictureButton.gameObject).onClick += OnTakePicture;
		UIEventListener.Get(changeFilterButton.gameObject).onClick += OnChangeFilter;
		
		// The FPS label is hidden and dropped, so this screen never updates it.
		if (fpsLabel != null)
		{
			fpsLabel.gameObject.SetActive(false);
			fpsLabel = null;
		}
	}
	
	void Update ()
	{
        // This happens in the loading screen, before the race manager is set.
        if (raceManager.NumPlayers == 0)
        {
            return;
        }

		UpdateInputs();
	}	
	
	private void UpdateInputs()
	{
		// Every fired action resets the timer to zero, so a held Y or X fires again only after the
		// timer climbs back past MinTimeToConsiderButtonPress.
		buttonTimer += Time.fixedDeltaTime;
		if (buttonTimer < MinTimeToConsiderButtonPress)
			return;
		
		bool backOrStartPressed = false;
		InputType inputType = raceManager.GetLocalPlayer().CarComponent.InputType;
		
		gamepadInputs.Update(inputType);
		backOrStartPressed = gamepadInputs.backPressed || gamepadInputs.bPressed;
		
		// Checks run in priority order: a back/B release beats Y, and Y beats X, so at most one
		// action fires per frame.
		if (goBackToFinishScreenPressed && !backOrStartPressed)
		{	
			// back or B button on gamepad released
			OnGoBackToResults(null);
			buttonTimer = 0;
		}
		else if (gamepadInputs.yPressed)
		{
			OnChangeFilter(null);
			buttonTimer = 0;
		}
		else if (gamepadInputs.xPressed)
		{
			OnTakePicture(null);
			buttonTimer = 0;
		}
		
		goBackToFinishScreenPressed = backOrStartPressed;
	}
	
	private string GetScreenshotFilename()
    {
        DateTime currentTime = DateTime.Now;
        // Year is padded to four digits and the other fields to two (9 seconds becomes 09). Two
        // shots taken within the same second get the same name.
        string filename = string.Format("SuperToyCars_{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}.png", 
                                        currentTime.Year, currentTime.Month, currentTime.Day,
                                        currentTime.Hour, currentTime.Minute, currentTime.Second);
        return filename;
    }	

	public void OnGoBackToResults(GameObject obj)
	{
		// Undoes the steps ReplayScreen.OnGoToPhotoMode takes: it resumes the replay, turns off
		// the photo camera, then shows the replay screen.
		raceManager.PauseReplay(false);
		raceManager.ReplayCameraManager.DisablePhotoCamera();
		raceManager.ShowReplayScreen();
	}

	public void OnTakePicture(GameObject obj)
	{	
		ScreenshotHelper screenshotHelper = replayCamManager.PhotoCam.GetComponent<ScreenshotHelper>();
		// If the photo camera has no ScreenshotHelper, the request is dropped without notice.
		if (screenshotHelper == null)
			return;
		
		screenshotHelper.TakeScreenshotNextTick(OnScreenshotTaken);
	}

	public void OnChangeFilter(GameObject obj)
	{
		PhotoFiltersManager filtersManager = replayCamManager.PhotoCam.GetComponent<PhotoFiltersManager>();
		if (filtersManager == null)
			return;
		
		filtersManager.GoToNextFilter();
	}
	
	public void OnScreenshotTaken(Texture2D screenshot)
	{
		string picturesFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
		string saveFolderPath = Path.Combine(picturesFolderPath, "Super Toy Cars");

		string filename = GetScreenshotFilename();
		string path = Path.Combine(saveFolderPath, filename);
		FileStream fileStream = null;
		try
		{
			if (!Directory.Exists(saveFolderPath))
			{
				Directory.CreateDirectory(saveFolderPath);
			}
			
			var bytes = screenshot.EncodeToPNG();

			// FileMode.Create overwrites an existing file, so a same-second name replaces the
			// earlier picture.
			fileStream = new FileStream(path, FileMode.Create);
			fileStream.Write(bytes, 0, bytes.Length);
		}
		catch (Exception e) {
			Logger.LogWarning("Error saving screenshot to " + path);
			Logger.Log(e.ToString());
		}
		finally
		{
			if (fileStream != null)
				fileStream.Close();
		}
		
		//  Add the achievement for screenshots.
		AchievementsManager.Instance.ScreenshotTaken();
	}
}
