/*
 * Loads either the menus scene or the level named in the shared setup info, depending on its
 * LoadMenuScene flag, without blocking, then logs completion.
 */
using System.Collections;
using UnityEngine;


public class LoadScreenController : MonoBehaviour 
{
	// Use this for initialization
	IEnumerator Start () 
    {
        var setupInfo = GameSetupInfo.Instance;

        string sceneName = setupInfo.LoadMenuScene ? "menus" : setupInfo.LevelName;

        AsyncOperation asyncOp = Application.LoadLevelAsync(sceneName);
        yield return asyncOp;
        
		Debug.Log("Loading of " + GameSetupInfo.Instance.LevelName + " complete");
	}
}
