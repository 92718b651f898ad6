/*
 * Lists the saved track files in the tracks directory as a column of buttons and lets the player
 * pick one with the mouse or a gamepad, keeping the chosen file name in GameSetupInfo.TrackInfo
 * before the track editor is started. The rows are the children of filesListGrid, and when there
 * are more files than rows the last row is cloned downward. Each activation refreshes the list: it
 * enables one button per file, disables the rest, and focuses the first row when at least one file
 * exists. Focusing a row also selects it and moves the scroll bar to the row's position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class NGUITrackEditorLoadScreen : NGUIBaseScreen
{
	public UIButton backButton;
	public UIButton loadSelectedTrack;
	public UIGrid filesListGrid;
	public UIScrollBar scrollBar;
	
	private UILabel selectedLabel;

	/// <summary>
	/// Row i shows files[i]; the list is rebuilt from the grid's children on every fill, so it
	/// includes rows cloned earlier.
	/// </summary>
	private List<UIButton> fileListButtons;
	private List<string> files;
	/// <summary>
	/// Color of the selected file's label; the previously selected label is set back to white.
	/// </summary>
	public Color selectedFileColor = new Color(0.8f, 0.4f, 0.3f);
	
	// Use this for initialization
	void Start () 
	{
		Init();
		
		UIEventListener.Get(backButton.gameObject).onClick += OnGoBack;
		UIEventListener.Get(loadSelectedTrack.gameObject).onClick += OnLoadSelectedTrack;
		
		// Collected once here so the rows that exist at start get their click handler.
		fileListButtons = GetListFileButtons();
		RegisterFileButtonCallbacks(fileListButtons);
	}
	
	public override ScreenType Type
	{
		get { return ScreenType.TrackEditorLoad; }
	}
	
	public override void PostActivation()
	{
		SetCareerBackground(false);
		
		FillInFileList();
		
		loadSelectedTrack.isEnabled = false;
		
		// Row 0 is enabled only when at least one file was found, and -1 means nothing is focused;
		// the grid must have at least one row.
		if(fileListButtons[0].isEnabled)
			focusedWidget = 0;
		else
			focusedWidget = -1;

		// Focusing row 0 runs OnFileButtonClick, which re-enables the load button disabled just
		// above and selects the first file.
		for(int i = 0; i < fileListButtons.Count; i++)
		{
			bool focus = (i == focusedWidget);
			FocusControl(fileListButtons[i].gameObject, focus);
		}
		
		// Every FocusControl call in the loop wrote a scroll value, ending with the last row's, so
		// the bar is reset to the top afterwards.
		scrollBar.scrollValue = 0.0f;
	}
	
	public override void EnableMouseControl(bool enable)
	{
		base.EnableMouseControl(enable);
		
		// After the base call, rows past the file count are disabled again so that only rows
		// holding files take clicks.
		if(enable && files != null && fileListButtons != null)
		{
			for(int i = files.Count; i < fileListButtons.Count; i++)
			{
				fileListButtons[i].isEnabled = false;
			}
		}
	}
	
	private void FillInFileList()
	{
		// Get the saved track files
		files = FindTrackFilesInDirectory(LevelSerializer.GetTracksDir());
		
		// Prepare some extra space in the list for all these entries, 
		// duplicating empty entries when necessary
		fileListButtons = GetListFileButtons();
		// Rows are only ever added; surplus rows from an earlier, longer list stay and are shown
		// as "<empty>".
		if(fileListButtons.Count < files.Count)
		{
			ExtendFileButtonsList(fileListButtons, files.Count);
		}
		
		int i = 0;
		for(; i < files.Count; i++)
		{
			// Enable the UIButton
			fileListButtons[i].isEnabled = true;
			
			// set the file name as text
			UILabel label = fileListButtons[i].GetComponentInChildren<UILabel>();
			if(label != null)
				label.text = files[i];
		}
		for(; i < fileListButtons.Count; i++)
		{
			// Disable the button
			fileListButtons[i].isEnabled = false;
			
			// Remove the file name as text
			UILabel label = fileListButtons[i].GetComponentInChildren<UILabel>();
			if(label != null)
				label.text = "<empty>";
		}
	}
	
	private List<string> FindTrackFilesInDirectory(string dir)
	{
		// Prepare the list where the file names will be stored
		List<string> fileList = new List<string>();
		
		// Directory.GetFiles throws if the directory does not exist, and nothing here catches it.
		string[] fileNames = Directory.GetFiles(dir);
		
		foreach(string f in fileNames)
		{
			// Path.GetExtension keeps the leading dot, and ToLower makes the match
			// case-insensitive, so "Loop.TRACK" is listed as "Loop.TRACK".
			string extension = Path.GetExtension(f).ToLower();
			if(extension == "track" || extension == ".track")
			{
				string fName = Path.GetFileName(f);
				fileList.Add(fName);
			}
		}
		
		return fileList;
	}
	
	private List<UIButton> GetListFileButtons()
	{
		// Children are read in hierarchy order, taking the first UIButton under each child.
		int nChildren = filesListGrid.transform.childCount;
		List<UIButton> list = new List<UIButton>(nChildren);
		
		for(int i = 0; i < nChildren; i++)
		{
			Transform t = filesListGrid.transform.GetChild(i);
			UIButton b = t.GetComponentInChildren<UIButton>();
			list.Add(b);
		}
		
		return list;
	}
	
	private void ExtendFileButtonsList(List<UIButton> buttons, int newSize)
	{
		if(buttons.Count >= newSize)
			return;
		
		// Clones the button's parent, the whole row, and needs at least one existing row.
		GameObject last = buttons[buttons.Count - 1].transform.parent.gameObject;
		int originalSize = buttons.Count;
		
		for(int i = originalSize; i < newSize; i++)
		{
			GameObject newButton = GameObject.Instantiate(last) as GameObject;
			
			newButton.transform.parent = last.transform.parent;
			
			// Each clone sits 40 units below the previous row; a last row at y = -80 gives clones
			// at -120, -160 and so on.
			newButton.transform.localPosition = last.transform.localPosition + new Vector3(0.0f, -40.0f, 0.0f);
			newButton.transform.localRotation = last.transform.localRotation;
			newButton.transform.localScale = last.transform.localScale;
			
			newButton.name = "item" + i;
			UIButton b = newButton.GetComponentInChildren<UIButton>();
			DebugUtils.Assert(b != null, "WTF?! Duplicating an object with a button should provide another button!");
			
			buttons.Add(b);
			// Rows created here get their click handler at once, because
			// RegisterFileButtonCallbacks runs only from Start.
			UIEventListener.Get(b.gameObject).onClick += OnFileButtonClick;
			
			last = newButton;
		}
	}
	
	private void RegisterFileButtonCallbacks(List<UIButton> buttons)
	{
		for(int i = 0; i < buttons.Count; i++)
		{
			// Rows cloned before Start already have the handler; removing it first keeps it once.
			UIEventListener.Get(buttons[i].gameObject).onClick -= OnFileButtonClick;
			UIEventListener.Get(buttons[i].gameObject).onClick += OnFileButtonClick;
		}
	}
	
	protected override void UpdateInputs()
	{
		// Both timers advance by frame time before input is read, so the 0.2 second gate below
		// measures real seconds.
		timeSinceLastMove += Time.deltaTime;
		timeSinceLastPress += Time.deltaTime;
		
		GatherInputs();
		UpdateScreenInputs();
	}
	
	protected override void UpdateScreenInputs()
	{
		// Back is handled before the gate and acts on every frame it is reported.
		if(backPressed || bPressed)
		{
			OnGoBack(null);
		}
		
		if(timeSinceLastPress < 0.2f) 
			return;
		
		// With no files, navigation and loading are skipped.
		if(!fileListButtons[0].isEnabled)
			return;
		
		if(verticalAxis > 0.5f)
		{
			FocusControl(fileListButtons[focusedWidget].gameObject, false);
			
			// Moving forward past the last enabled row wraps to 0; with 3 files in 6 rows, row 2
			// goes to 3, which is disabled, so focus returns to 0.
			focusedWidget++;
			if(focusedWidget >= fileListButtons.Count ||
			   !fileListButtons[focusedWidget].isEnabled)
			{
				focusedWidget = 0;
			}

			FocusControl(fileListButtons[focusedWidget].gameObject, true);
			
			timeSinceLastPress = 0.0f;
		}
		else if(verticalAxis < -0.5f)
		{
			FocusControl(fileListButtons[focusedWidget].gameObject, false);
			
			focusedWidget--;
			if(focusedWidget < 0)
			{
				// Moving back from row 0 searches from the end for the last enabled row; with 3
				// files in 6 rows, rows 5, 4 and 3 are skipped and focus lands on 2.
				for(int i = fileListButtons.Count - 1; i >= 0; i--)
				{
					focusedWidget = i;
					if(fileListButtons[i].isEnabled)
						break;
				}
			}
			
			FocusControl(fileListButtons[focusedWidget].gameObject, true);
			timeSinceLastPress = 0.0f;
		}
				
		// Loading runs only after the gate and only when at least one file exists.
		if(aPressed || startPressed)
		{
			OnLoadSelectedTrack(null);
		}
	}
	
	protected override void FocusControl(GameObject obj, bool focus)
	{
		UIButtonScale s = obj.GetComponent<UIButtonScale>();
		if(s != null)
		{
			s.FocusWidget(focus);
		}
		
		UIButton b = obj.GetComponent<UIButton>();
		if(b != null)
		{
			// Focusing a button also selects it, so gamepad navigation changes the chosen file
			// directly.
			if(focus)
				OnFileButtonClick(obj);
			
			b.ForceHover(focus);
		}
		
		// Scroll to the selected file (assuming they are in a straight order in the same list)
		
		// We first find what is the index of the selected widget (since we are
		// assuming a list of buttons, so the index of the button among the other
		// buttons should work)
		
		int focusedWidgetIdx = 0;
		// If the object is not in the list, the index stays 0 and the bar scrolls to the top.
		for(int i = 0; i < fileListButtons.Count; i++)
		{
			if(fileListButtons[i] == b)
			{
				focusedWidgetIdx = i;
				break;
			}
		}
		
		float scrollValue = 0.0f;
		
		// Scrolls only when the content overflows (bar smaller than 1) and there are at least two
		// rows; row 3 of 7 gives 3 / 6 = 0.5.
		if(scrollBar.barSize < 1.0f && fileListButtons.Count >= 2)
		{
			scrollValue = (float)focusedWidgetIdx / (fileListButtons.Count - 1);
		}
		
		scrollBar.scrollValue = scrollValue;
	}
	
	private void OnGoBack(GameObject go)
	{
		// Will go back to the menu
		menuManager.ChangeScreen(ScreenType.TrackEditorMain);
	}
	
	private void OnLoadSelectedTrack(GameObject go)
	{
		// Start a new quick race with a track editor scene
		menuManager.StartTrackEditor();
	}
	
	private void OnFileButtonClick(GameObject go)
	{
		UILabel selectedText = go.GetComponentInChildren<UILabel>();
		
		// UnityEngine.Object converts to false when null or destroyed.
		if(selectedText)
		{
			if(selectedLabel != null)
				selectedLabel.color = Color.white;
			selectedLabel = selectedText;
			selectedLabel.color = selectedFileColor;
			
			// The label text is the file name with its extension, as read from the directory.
			GameSetupInfo.Instance.TrackInfo.filename = selectedText.text;
			loadSelectedTrack.isEnabled = true;
		}
	}
}
