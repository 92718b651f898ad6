using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the saving of a file. Will also show a saving icon in the corner of the screen
/// since we write to disk asynchronously and might lose time doing so
/// </summary>
public class SaveSystem : MonoBehaviour
{
	/// <summary>
	/// Current state of the save system
	/// </summary>
    public enum State
    {
        Idle,
        ShowingIcon,
        SavingToFile,
        PostShowIcon,
    }

	/// <summary>
	/// Holds info about a save job that will be processed by the SaveSystem
	/// </summary>
    public class SaveJob
    {
        public string filename = string.Empty;
        public byte[] contents;
		public bool checkSpaceInSave = true;
		public SaveSystemDelegate saveFinishedCallback;
		public bool saveToCloud;

		internal FileStream file;

        public bool Finished { get; internal set; }
        public SaveResult Result { get; internal set; }

        public SaveJob()
        {
            Finished = false;
            Result = SaveResult.Ok;
        }
		public SaveJob(string filename, byte[] contents, bool saveToCloud, bool checkForSpace, SaveSystemDelegate saveFinishedCallback)
		{
			this.filename = filename;
			this.contents = contents;
			this.saveToCloud = saveToCloud;
			this.checkSpaceInSave = checkForSpace;
			this.saveFinishedCallback = saveFinishedCallback;
			Finished = false;
			Result = SaveResult.Ok;
		}
    };
	/// The camera that will be rendering the saving prompt, which should be disabled
	/// on Start() and only enabled when displaying an icon
	public Camera savingIconCamera;
	/// Time the icon will be shown before starting the save. That way the user can see it
	/// even if the writing to disk is very fast
	public float timeToShowSaveIconPreSave = 0.1f;
	/// Time the icon will be shown after starting the save. That way the user can see it
	/// even if the writing to disk is very fast
	public float timeToShowSaveIconPostSave = 0.05f;

	/// How long to wait before declaring a timeout in the save.
	public float saveTimeout = 10.0f;

	//list of files we still have pending to save
	private List<SaveJob> pendingFiles = new List<SaveJob>();
	//the currently saving file
	private SaveJob currentJob;

	//save file system state
	private State state;
	//timer telling us how long we've been in a particular state
	private float timer;
	//this tells us wether we have already cancelled saves (because space limitations)
	private bool savesCancelledForNotEnoughSpace;


    private static SaveSystem instance = null;

    public static SaveSystem Instance { get { return instance; } }
    public State SaveState { get { return state; } }

	/// <summary>
	/// Only the first instance survives; later copies destroy their own game object so scene
	/// reloads never create a second queue.
	/// </summary>
	void Start ()
	{
		//singleton
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);

		if (savingIconCamera == null)
		{
			// Falls back to the camera on this same object, so the component needs one when
			// savingIconCamera is unassigned.
			savingIconCamera = camera;
		}
		//disable camera and script
		savingIconCamera.enabled = false;
	    // The script is re-enabled by SaveToFile, so Update only runs while jobs are queued or the
	    // icon is still showing.
	    enabled = false;
	}

    /// <summary>
    /// Jobs are handled one at a time, in the order queued: Idle, ShowingIcon, SavingToFile,
    /// PostShowIcon, then back to Idle.
    /// </summary>
    void Update()
    {
        float delta = Time.deltaTime;
        timer += delta;

        switch (state)
        {
			//Idle state, wait for icons and display it as soon as we get one pended
		    case State.Idle:
			    if (pendingFiles.Count>0)
			    {
				    // Taking the oldest job first keeps saves of the same file in call order, so
				    // the last request wins on disk.
				    currentJob = pendingFiles[0];
				    pendingFiles.RemoveAt(0);
				    state = State.ShowingIcon;
				    timer = 0.0f;
			    }
			    else
			    {
				    //all done with the writes, disable camera and script
				    savingIconCamera.enabled = false;
				    enabled = false;
			    }
			    break;

			//Display the save icon for a while and only after that start the write
		    case State.ShowingIcon:
			    savingIconCamera.enabled = true;
                if (timer >= timeToShowSaveIconPreSave)
			    {
				    DoSaveJob(currentJob);
				    state = State.SavingToFile;
				    timer = 0.0f;
			    }
			    break;

			//wait until the current job has finished to continue
		    case State.SavingToFile:
			    // After saveTimeout seconds the job is marked finished with a timeout result, even
			    // though the write may still complete later.
			    if (timer >= saveTimeout)
			    {
				    currentJob.Finished = true;
				    currentJob.Result = SaveResult.ErrorSaveTimeout;
			    }
			    // Finished is set from the write completion callback, which may run on another
			    // thread, and is read here on the main thread.
			    if (currentJob.Finished)
			    {
				    state = State.PostShowIcon;
					// The cloud copy runs after the local write ends with any result, including an
					// error or a timeout.
					if( currentJob.saveToCloud )
					{
						SaveToCloud(currentJob);
					}
					if( currentJob.saveFinishedCallback != null )
					{
						currentJob.saveFinishedCallback(currentJob, currentJob.Result);
					}
			    }
			    break;

			//Display the save icon for a while and only after that stop rendering the icon
		    case State.PostShowIcon:
                if (timer >= timeToShowSaveIconPostSave)
			    {
				    state = State.Idle;
				    timer = 0.0f;
			    }
			    break;		
	    }
    }

    //does a save job, opens the file and starts writing beginning with the
    //asynchronous call
    private void DoSaveJob(SaveJob job)
	{
		// A skipped job is never marked finished, so SavingToFile waits the full saveTimeout and
		// then reports ErrorSaveTimeout.
		if (savesCancelledForNotEnoughSpace && job.checkSpaceInSave)
		{
			return;
		}
		FileStream file = null;
		try
		{
			// FileMode.Create truncates an existing file, so a partial write can leave a shortened
			// save behind.
			file = new FileStream(job.filename, FileMode.Create);
			job.file = file;
			file.BeginWrite(job.contents, 0, job.contents.Length, OnFinishedWriting, job);
		}
		catch (Exception)
		{
			// A failure to open or to start the write finishes the job at once, so Update moves on
			// next frame with ErrorUnknown.
			job.Finished = true;
			job.Result = SaveResult.ErrorUnknown;
		}
	}


    // Adds a job to the save list with the specified file data
	public void SaveToFile (string filename, byte[] contents, bool saveToCloud, bool checkForSpaceInSave)
    {
        SaveToFile(filename, contents, saveToCloud, checkForSpaceInSave, null);
    }
    // Adds a job to the save list with the specified file data
	// and callback
    public void SaveToFile(string filename, byte[] contents, bool saveToCloud, bool checkForSpaceInSave, 
                           SaveSystemDelegate saveFinishedCallback)
    {
		SaveJob job = new SaveJob(filename, contents, saveToCloud, checkForSpaceInSave, saveFinishedCallback);
		pendingFiles.Add(job);

        // Both the script and the object are switched on, because Start disables the script and
        // Update stops once the queue is empty.
        enabled = true;
        gameObject.SetActive(true);
	}


    // Internal: called when the save has completed and the
	// file is fully written to the local system (all done with IO)
	public void OnFinishedWriting(IAsyncResult result)
	{
        // AsyncState is the job passed to BeginWrite; anything else is ignored and that job will
        // later time out.
        SaveJob job = result.AsyncState as SaveJob;
        if (job == null)
        {
            return;
        }
        try
		{
            job.file.EndWrite(result);
            job.Finished = true;
            job.Result = SaveResult.Ok;
		}
		catch (Exception)
		{
            job.Finished = true;
            job.Result = SaveResult.ErrorUnknown;
            // The finally block still closes the stream before this return, but the success log is
            // skipped.
            return;
		}
		finally
		{
			if (job.file!=null)
			{
                job.file.Close();
			}
		}
        Logger.Log("Finished saving file " + job.filename + " with result " + job.Result);
	}


	/// Save data to the steam cloud
	private void SaveToCloud(SaveJob job)
	{
		if (SteamSDK.Instance != null && SteamSDK.Instance.API != null)
		{
			SteamCloudStorage steamCloudStorage = SteamSDK.Instance.API.CloudStorage;
			bool saved = false;
			// Only the file name is used in the cloud, so local files in different folders with
			// the same name overwrite each other there.
			string filename = Path.GetFileName(job.filename);
			// A disabled cloud is logged the same way as a failed write.
			bool cloudEnabled = steamCloudStorage.IsCloudEnabled();
			if (cloudEnabled)
			{
				saved = steamCloudStorage.WriteFile(filename, job.contents);
			}

			if (!saved)
			{
				Logger.LogWarning(LogChannels.Steam, "Error saving user info to Steam cloud storage!");
			}
			else
			{
				Logger.Log(LogChannels.Steam, "User info stored in Steam cloud storage correctly");
			}
		}
	}



    //static global access (could make non static if required)
    static public void Save(string filename, byte[] contents, bool saveToCloud, bool checkForSpaceInSave)
    {
        Logger.LogVerbose(LogChannels.GameLogic, "Saving file " + filename);
        // Before Start has run on some SaveSystem, the request is dropped without any error.
        if (instance != null)
        {
			instance.SaveToFile(filename, contents, saveToCloud, checkForSpaceInSave);
        }
    }
    static public void Save(string filename, byte[] contents, bool saveToCloud, bool checkForSpaceInSave, 
                            SaveSystemDelegate saveFinishedCallback)
    {
        Logger.LogVerbose(LogChannels.GameLogic, "Saving file " + filename);
        if (instance != null)
        {
			instance.SaveToFile(filename, contents, saveToCloud, checkForSpaceInSave, saveFinishedCallback);
        }
    }


	/// Global static function that converts a SaveResult enum to a string
	static public string ResultToString(SaveResult result)
    {
        Localization loc = Localization.instance;
        string ret = string.Empty;
		switch( result )
		{
			case SaveResult.Ok:
				ret = "Ok";
				break;
			case SaveResult.ErrorNotEnoughSpace:
				ret = "ErrorNotEnoughSpace";
				break;
			case SaveResult.ErrorInvalidPermission:
				ret = "ErrorInvalidPermission";
				break;
			case SaveResult.ErrorSaveTimeout:
				ret = "ErrorSaveTimeout";
				break;
			case SaveResult.ErrorUnknown:
				ret = "ErrorUnknown";
				break;
			// An unknown value asserts and returns an empty string.
			default:
				DebugUtils.Assert(false, "Invalid result!");
				break;
		}
        if (loc != null)
        {
            ret = loc.Get(ret);
        }
        return ret;
	}
}
