using UnityEngine;
using System;

public class TETrackInfoScreen : TrackEditorBaseScreen
{
    public override TrackEditorScreenType ScreenType { get { return TrackEditorScreenType.TrackInfo; } }
    
    private string      filename = string.Empty;

	public UIButton		saveButton;
	public UIButton		cancelButton;
    public UIButton     shareButton;
	public UIButton		takeScreenshotButton;
    public UIInput		nameInput;
    public UIInput		descriptionInput;
    public UITexture   thumbnailSprite;

    public const float SharingWaitingTimeOut = 30f;

    private const uint SteamWorkshopAppId = 0u;

    private bool registeredToCloudCallback = false;
    private ButtonClickDelegate screenshotTakenDelegate;

    void Start()
    {
        Init();

        UIEventListener.Get(saveButton.gameObject).onClick += OnSave;
		UIEventListener.Get(cancelButton.gameObject).onClick += OnCancel;
        UIEventListener.Get(shareButton.gameObject).onClick += OnShare;
		UIEventListener.Get(takeScreenshotButton.gameObject).onClick += OnGoToFreecam;
    }

    void OnDestroy()
    {
        if (SteamSDK.Instance != null && SteamSDK.Instance.API != null)
        {
            SteamCloudStorage cloud = SteamSDK.Instance.API.CloudStorage;
            cloud.FilePublishedEvent -= OnFilePublished;
            cloud.PublishedFileUpdatedEvent -= OnPublishedFileUpdated;
        }
    }

    public override void PostActivation()
    {
        TrackSharingInfo shareInfo = uiManager.Logic.ShareInfo;
        nameInput.text = shareInfo.name;
        descriptionInput.text = shareInfo.description;
        thumbnailSprite.mainTexture = shareInfo.trackThumbnail;
        shareButton.isEnabled = SteamSDK.Instance != null && SteamSDK.Instance.API != null;
    }

    private void UpdateTrackInfo()
    {
        TrackEditorInfo editorInfo = GameSetupInfo.Instance.TrackInfo;
        editorInfo.name = nameInput.text;
        editorInfo.filename = filename;

        TrackSharingInfo shareInfo = uiManager.Logic.ShareInfo;
        shareInfo.name = nameInput.text;
        shareInfo.description = descriptionInput.text;
    }

    private void SaveTrackAndReturn()
    {
        bool success = uiManager.Logic.SaveToFile(filename, null);
        if (success)
        {// Return
            uiManager.ChangeScreen(TrackEditorScreenType.HUD);
        }
        else
        {
            string msg = Localization.instance.Get("Error_Saving_Track_Msg");
            string fullMsg = string.Format(msg, filename);
            uiManager.ShowMessageDialog(fullMsg, null);
        }
    }

    public static string GenerateFilename(string trackName)
	{
        if (trackName == null || trackName.Length == 0)
        {
            return string.Empty;
        }

		System.Text.StringBuilder name = new System.Text.StringBuilder(trackName.Length + 7);
        for (int i = 0; i < trackName.Length; ++i)
        {
            if (!char.IsLetterOrDigit(trackName[i]))
            {
                name.Append('_');
            }
            else
            {
				name.Append(trackName[i]);
            }
        }

        // Append a default extension at the end
		name.Append(".track");
		
		return name.ToString();
	}

    private string[] ExtractTags(string tagsString)
    {
        string[] tags = tagsString.Split(',');

        for (int i = 0; i < tags.Length; ++i)
        {
            tags[i] = tags[i].TrimStart(' '); // Remove leading spaces
            tags[i] = tags[i].TrimEnd(' '); // Remove trailing spaces
        }

        return tags;
    }

    private string FormatTagsString(string[] tags)
    {
        if (tags == null)
        {
            return string.Empty;
        }

        string tagsString = string.Empty;

        for (int i = 0; i < tags.Length; ++i)
        {
            if (i > 0)
            {
                tagsString += ", ";
            }
            tagsString += tags[i];
        }

        return tagsString;
    }

    public void OnSave(GameObject go)
    {
        // Make sure that the track has a valid image
        if (!uiManager.Logic.ShareInfo.thumbnailValid)
        {
            screenshotTakenDelegate = OnSave;
            uiManager.Logic.TakeThumbnailScreenshot(true, OnScreenshotTaken);
            return;
        }


		filename = GenerateFilename(nameInput.text);
		if(filename == string.Empty)
		{// There are no letters to form the name
			return;
		}

        UpdateTrackInfo();

		// Make sure the filename has the right extension
        String extension = System.IO.Path.GetExtension(filename);
        if (extension != "track" && extension != ".track")
        {
            if (filename[filename.Length - 1] != '.')
            {
                filename = filename + ".track";
            }
            else
            {
                filename = filename + "track";
            }
        }

        // Check if the file already exists
        string filePath = LevelSerializer.GetFilePath(filename);
        bool fileExists = System.IO.File.Exists(filePath);
        if (!fileExists)
        {
            SaveTrackAndReturn();
        }
        else
        {// Start the confirmation process for overriding
            string msg = Localization.instance.Get("File_Overwrite_Confirm_Msg");
            string fullMsg = string.Format(msg, filename);
            uiManager.ShowConfirmationDialog(fullMsg, OnOverrideFileConfirmed, OnOverrideFileDenied);
        }
	}
	
	public void OnCancel(GameObject go)
	{
        // Don't change the properties, and return to the HUD
        filename = string.Empty;
        uiManager.ChangeScreen(TrackEditorScreenType.HUD);
	}

	public void OnGoToFreecam(GameObject go)
	{
        // Save the name and description
        filename = GenerateFilename(nameInput.text);
        UpdateTrackInfo();

        // Go to freecam mode
        TrackEditorLogic logic = FindObjectOfType(typeof(TrackEditorLogic)) as TrackEditorLogic;
        logic.SetFreecamMode();
    }

    
    public void OnShare(GameObject go)
    {
        // Make sure that the track has a valid image
        if (!uiManager.Logic.ShareInfo.thumbnailValid)
        {
            screenshotTakenDelegate = OnShare;
            uiManager.Logic.TakeThumbnailScreenshot(true, OnScreenshotTaken);
            return;
        }

        // Check for a valid name
        string trackName = nameInput.text;
        filename = GenerateFilename(trackName);
        if (filename == string.Empty)
        {
            return;
        }

        UpdateTrackInfo();


        // Make sure the filename has the right extension
        String extension = System.IO.Path.GetExtension(filename);
        if (extension != "track" && extension != ".track")
        {
            if (filename[filename.Length - 1] != '.')
            {
                filename = filename + ".track";
            }
            else
            {
                filename = filename + "track";
            }
        }
        
        // First save the track
        bool success = uiManager.Logic.SaveToFile(filename, OnFinishedSavingTrack);

        if (!success)
        {
            string msg = Localization.instance.Get("Error_Saving_Track_Msg");
            string fullMsg = string.Format(msg, filename);
            uiManager.ShowMessageDialog(fullMsg, null);
            return;
        }

        // Callbacks from Steam will take care of the rest (see OnFinishedSavingTrack)
    }
    
    #region Confirmation dialogs

    public void OnOverrideFileConfirmed()
    {
        // Make sure the filename has the right extension
        String extension = System.IO.Path.GetExtension(filename);
        if (extension != "track" && extension != ".track")
        {
            if (filename[filename.Length - 1] != '.')
            {
                filename = filename + ".track";
            }
            else
            {
                filename = filename + "track";
            }
        }
        
        SaveTrackAndReturn();
    }

    public void OnOverrideFileDenied()
    {
        uiManager.ChangeScreen(TrackEditorScreenType.TrackInfo);
    }

    #endregion
    
    #region Steam Callbacks

    public void OnFilePublished(bool success, ulong fileId)
    {
        bool saveSuccessful = false;
        if (success)
        {// Track and image were uploaded. Update the info in the file
            uiManager.Logic.ShareInfo.shared = true;
            uiManager.Logic.ShareInfo.steamFileId = fileId;
            saveSuccessful = uiManager.Logic.SaveToFile(filename, null);
        }

        string msg;
        if (saveSuccessful)
        {
            msg = Localization.instance.Get("Success_Sharing_Track");
        }
        else
        {
            msg = Localization.instance.Get("Error_Sharing_Track");
        }

        AchievementsManager.Instance.TrackShared();

        uiManager.ShowMessageDialog(msg, null);
    }
    
    public void OnPublishedFileUpdated(bool success, ulong fileId)
    {
        string msg;
        if (success)
        {// Track and image were uploaded. Update the info in the file
            uiManager.Logic.ShareInfo.shared = true;

#if UNITY_EDITOR || DEBUG
            if (uiManager.Logic.ShareInfo.steamFileId != fileId)
            {
                Debug.LogError("The file Id returned from Steam (" + fileId + ") is different from the one in " +
                    "the file (" + uiManager.Logic.ShareInfo.steamFileId + "). This should NEVER happen");
            }
#endif

            msg = Localization.instance.Get("Success_Sharing_Track");
        }
        else
        {
            msg = Localization.instance.Get("Error_Sharing_Track");
        }
        
        uiManager.ShowMessageDialog(msg, null);
    }

    public void OnWaitingDialogTimeOut()
    {
        string msg = Localization.instance.Get("Error_Sharing_Track");
        uiManager.ShowMessageDialog(msg, null);
    }

    #endregion
    
    public void OnScreenshotTaken(TrackEditorLogic logic)
    {
        // Call back the origin button
        if (screenshotTakenDelegate != null)
        {
            screenshotTakenDelegate(null);
        }
        screenshotTakenDelegate = null;
    }
    
    public void OnFinishedSavingTrack(bool success)
    {
        if (!success)
        {// Just return and forget about sharing...
            return;
        }
        
        if (SteamSDK.Instance != null && SteamSDK.Instance.API != null)
        {
            // Try to publish the track to Workshop
            string name = nameInput.text;
            SteamCloudStorage cloud = SteamSDK.Instance.API.CloudStorage;
            string imageName = LevelSerializer.ThumbnailFilename(filename);

            // Register for callbacks
            if (!registeredToCloudCallback)
            {
                cloud.FilePublishedEvent += OnFilePublished;
                cloud.PublishedFileUpdatedEvent += OnPublishedFileUpdated;
                registeredToCloudCallback = true;
            }
            bool sent = false;
            if (!uiManager.Logic.ShareInfo.shared)
            {
                sent = cloud.PublishFileToWorkshop(SteamWorkshopAppId, filename, imageName, name, descriptionInput.text, GameConstants.SteamWorkshopTags);
            }
            else
            {
                sent = cloud.UpdatePublishedWorkshopFile(uiManager.Logic.ShareInfo.steamFileId, filename, imageName, name, descriptionInput.text, GameConstants.SteamWorkshopTags);
            }
            
            // Show waiting for the dialog result and return
            string waitingMsg = Localization.instance.Get("Waiting_Track_Sharing");
            uiManager.ShowWaitingDialog(waitingMsg, SharingWaitingTimeOut, OnWaitingDialogTimeOut);
         }
                       
        // If the UGC wasn't initialized, don't do anything...
    }
}
