/*
 * Lists the .track files from the local tracks folder, followed by those in the downloaded UGC
 * folder, in a grid of buttons. It clones extra rows when there are more files than buttons and
 * disables the rows left over. Selecting a row, by click or by moving focus with the vertical
 * axis, highlights its label, writes the file name and its downloaded flag into
 * GameSetupInfo.TrackInfo, and enables the load button. Loading sets the custom track scene and
 * goes on to car selection; back returns to track selection. files and isDownloadedTrack are
 * parallel lists, made the same length by FillInFileList.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUILoadCustomTrackScreen : NGUIBaseScreen 
{
    public UIButton backButton;
    public UIButton loadSelectedTrack;
    public UIGrid filesListGrid;
    public UIScrollBar scrollBar;
    public Color selectedFileColor = new Color(0.8f, 0.4f, 0.3f);

    private UILabel selectedLabel;
    /// <summary>
    /// Buttons are held in grid order. Index i shows files[i] while i is below files.Count, and the
    /// remaining buttons are disabled.
    /// </summary>
    private List<UIButton> fileListButtons;
    private List<string> files;
    /// <summary>
    /// True for entries that came from the UGC folder, at the same index as in files.
    /// </summary>
    private List<bool> isDownloadedTrack = new List<bool>();


    public override ScreenType Type
    {
        get { return ScreenType.LoadCustomTrack; }
    }

    private void Start()
    {
      Init();
      UIEventListener.Get(backButton.gameObject).onClick += OnGoBack;
      UIEventListener.Get(loadSelectedTrack.gameObject).onClick += OnLoadSelectedTrack;
      // Handlers are registered here for the rows that exist at start; rows cloned later get
      // theirs in ExtendFileButtonsList.
      fileListButtons = GetListFileButtons();
      RegisterFileButtonCallbacks(fileListButtons);
    }

    public override void PostActivation()
    {
        SetCareerBackground(false);
        FillInFileList();

        // Load stays disabled until a row is selected. Focus starts on the first row if it holds a
        // file; otherwise it is -1, meaning no row is focused.
        loadSelectedTrack.isEnabled = false;
        if(fileListButtons[0].isEnabled)
        {
            focusedWidget = 0;
        }
        else
        {
            focusedWidget = -1;
        }
        for(int i=0; i< fileListButtons.Count; ++i)
        {
          bool focus = (i == focusedWidget);
          FocusControl(fileListButtons[i].gameObject, focus);
        }

        scrollBar.scrollValue = 0.0f;
    }

    public override void EnableMouseControl(bool enable)
    {
        base.EnableMouseControl(enable);

        // if we have less files than buttons, disable buttons
        if (enable && files != null && fileListButtons != null)
        {
            // With 3 files and 8 buttons, this disables indices 3 to 7.
            for (int i = files.Count; i < fileListButtons.Count; ++i)
            {
                fileListButtons[i].isEnabled = false;
            }
        }
    }

    private void FillInFileList()
    {
        // Local tracks come first and are flagged false; UGC tracks are then appended and flagged
        // true until both lists match in length. For example, 2 local and 3 UGC files give flags
        // false, false, true, true, true.
        files = FindTrackFilesInDirectory(LevelSerializer.GetTracksDir());
        isDownloadedTrack.Clear();
        foreach (var file in files)
        {
            isDownloadedTrack.Add(false);
        }

        files.AddRange(FindTrackFilesInDirectory(UGCFilesUpdater.GetUGCTracksDir()));
        while (isDownloadedTrack.Count < files.Count)
        {
            isDownloadedTrack.Add(true);
        }

        // Buttons are read again from the grid because rows cloned on an earlier activation are
        // children too.
        fileListButtons = GetListFileButtons();

        if (fileListButtons.Count < files.Count)
        {
            ExtendFileButtonsList(fileListButtons, files.Count);    
        }

        int currentButtonIndex = 0;
        for (; currentButtonIndex < files.Count; currentButtonIndex++)
        {
            fileListButtons[currentButtonIndex].isEnabled = true;
            var fileLabel = fileListButtons[currentButtonIndex].GetComponentInChildren<UILabel>();
            if (fileLabel != null)
            {
                fileLabel.text = files[currentButtonIndex];
            }
        }

        for (; currentButtonIndex < fileListButtons.Count; currentButtonIndex++)
        {
            fileListButtons[currentButtonIndex].isEnabled = false;
            var fileLabel = fileListButtons[currentButtonIndex].GetComponentInChildren<UILabel>();
            if (fileLabel != null)
            {
                fileLabel.text = "<empty>";
            }
        }
    }

    private List<string> FindTrackFilesInDirectory(string dir)
    {
        var fileList = new List<string>();
        var filesInDir = System.IO.Directory.GetFiles(dir);
        foreach (var filename in filesInDir)
        {
            string extension = System.IO.Path.GetExtension(filename).ToLower();
            // GetExtension keeps the dot and the text is lower-cased, so FOO.TRACK matches as
            // well. Only the file name, without its folder, is kept.
            if (extension == "track" || extension == ".track")
            {
                string shortFileName = System.IO.Path.GetFileName(filename);
                fileList.Add(shortFileName);
            }
        }

        return fileList;
    }

    private List<UIButton> GetListFileButtons()
    {
        int elementsCount = filesListGrid.transform.childCount;
        var buttons = new List<UIButton>(elementsCount);
        for (int i = 0; i < elementsCount; ++i)
        {
            var child = filesListGrid.transform.GetChild(i); 
            var button = child.GetComponentInChildren<UIButton>();
            buttons.Add(button);
        }

        return buttons;
    }

    private void ExtendFileButtonsList(List<UIButton> buttons, int newSize)
    {
        if (buttons.Count >= newSize)
        {
            return;
        }

        // This needs at least one existing row. Each clone copies the last row, goes under the
        // same parent 40 units lower, is named item plus its index, and becomes the template for
        // the next clone.
        var lastObject = buttons[buttons.Count-1].transform.parent.gameObject;
        int newObjectCount = buttons.Count;

        for(int i=newObjectCount; i<newSize; ++i)
        {
            GameObject newObject = Instantiate(lastObject) as GameObject;
            newObject.transform.parent = lastObject.transform.parent;
            newObject.transform.localPosition = lastObject.transform.localPosition + new Vector3(0.0f, -40.0f, 0.0f);
            newObject.transform.localRotation = lastObject.transform.localRotation;
            newObject.transform.localScale = lastObject.transform.localScale;
            newObject.name = "item" + i.ToString();

            var newButton = newObject.GetComponentInChildren<UIButton>();
            DebugUtils.Assert(newButton != null, "WTF?! Duplicating an object with a button should provide another button!");

            buttons.Add(newButton); 
            UIEventListener.Get(newButton.gameObject).onClick += OnFileButtonClick;
            lastObject = newObject;
        }
    }

    private void RegisterFileButtonCallbacks(List<UIButton> buttons)
    {
        for(int i =0; i < buttons.Count; i++)
        {
            // Rows cloned by ExtendFileButtonsList before Start already have the handler; removing
            // it first keeps it registered once.
            UIEventListener.Get(buttons[i].gameObject).onClick -= OnFileButtonClick;
            UIEventListener.Get(buttons[i].gameObject).onClick += OnFileButtonClick;
        }
    }

    // update inputs should be overriden because we need the same buttons for left and right and up-down
    protected override void UpdateInputs()
    {
        timeSinceLastMove += Time.deltaTime;
        timeSinceLastPress += Time.deltaTime;

        GatherInputs();
        UpdateScreenInputs();
    }

    protected override void UpdateScreenInputs()
    {
        // Back is checked before the press timer, so it is not throttled.
        if (backPressed || bPressed)
        {
            OnGoBack(null);
        }

        if (timeSinceLastPress < 0.2f)
        {
            return;
        }

        // FillInFileList enables the first row only when at least one file is listed, so with no
        // files there is nothing to move focus through.
        if (!fileListButtons[0].isEnabled)
        {
            return;
        }

        // Moving down past the last enabled row wraps to row 0. Moving up from row 0 searches from
        // the bottom for the last enabled row. Because FocusControl selects the row it focuses,
        // moving also changes the selection.
        if (verticalAxis > 0.5f)
        {
            FocusControl(fileListButtons[focusedWidget].gameObject, false);
            focusedWidget++;
            if (focusedWidget >= fileListButtons.Count || !fileListButtons[focusedWidget].isEnabled)
            {
                focusedWidget = 0;
            }
            FocusControl(fileListButtons[focusedWidget].gameObject, true);
            timeSinceLastPress = 0.0f;

        }
        else if (verticalAxis < -0.5f)
        {
            FocusControl(fileListButtons[focusedWidget].gameObject, false);
            focusedWidget--;
            if (focusedWidget < 0)
            {
                for (int i = fileListButtons.Count - 1; i >= 0; --i)
                {
                    focusedWidget = i;
                    if (fileListButtons[i].isEnabled)
                    {
                        break;
                    }
                }
            }
            FocusControl(fileListButtons[focusedWidget].gameObject, true);
            timeSinceLastPress = 0.0f;
        }

        // A or Start loads whatever TrackInfo currently holds, which is the focused row because
        // focusing selects it.
        if (aPressed || startPressed)
        {
            OnLoadSelectedTrack(null);
        }
    }

    protected override void FocusControl(GameObject obj, bool focus)
    {
        // Focusing a row also selects it through OnFileButtonClick, then maps the row's position
        // linearly onto the scroll bar. Row 2 of 5 gives 2/4 = 0.5. When the bar is full size
        // everything fits, and the scroll stays at 0.
        var scaler = obj.GetComponent<UIButtonScale>();
        if (scaler != null)
        {
            scaler.FocusWidget(focus);
        }

        var button = obj.GetComponent<UIButton>();
        if (button != null)
        {
            if(focus)
            {
                OnFileButtonClick(obj);
            }
            button.ForceHover(focus);
        }

        // A button not found in the list leaves pos at 0, which scrolls to the top.
        int pos = 0;
        for (int i = 0; i < fileListButtons.Count; ++i)
        {
            if (fileListButtons[i] == button)
            {
                pos = i;
                break;
            }
        }

        float scrollValue = 0.0f;
        if (scrollBar.barSize < 1.0f && fileListButtons.Count >= 2)
        {
            scrollValue = (float)pos / (fileListButtons.Count - 1);
        }
        scrollBar.scrollValue = scrollValue;
    }

    private void OnGoBack(GameObject go)
    {
        menuManager.ChangeScreen(ScreenType.SelectTrack);
    }

    private void OnLoadSelectedTrack(GameObject go)
    {
        GameSetupInfo.Instance.LevelName = "CustomTrackScene";
        GameSetupInfo.Instance.LoadMenuScene = false;
        menuManager.ChangeScreen(ScreenType.SelectCar);
    }

    private void OnFileButtonClick(GameObject go)
    {
        // The previously highlighted label returns to white before the new one takes the selected
        // color.
        var label = go.GetComponentInChildren<UILabel>();
        if (label)
        {
            if (selectedLabel != null)
            {
                selectedLabel.color = Color.white;
            }
            selectedLabel = label;
            selectedLabel.color = selectedFileColor;

            // The downloaded flag is looked up by label text, so the first entry with that name
            // supplies it; a name not found counts as not downloaded.
            int fileIndex = files.IndexOf(label.text);
            bool downloaded = false;
            if (fileIndex >= 0 && fileIndex < isDownloadedTrack.Count)
            {
                downloaded = isDownloadedTrack[fileIndex];
            }
            GameSetupInfo.Instance.TrackInfo.filename = label.text;
            GameSetupInfo.Instance.TrackInfo.isDownloaded = downloaded;

            loadSelectedTrack.isEnabled = true;
        }
    }
}
