using UnityEngine;
using Xunit;

public class StartTests : SceneTest
{
	[Fact]
	public void FirstSceneAsksForTheLoadingLevelWithTheMenuSet()
	{
		string levelAsked = null;
		PlayerLoop.LevelBuilder = name => levelAsked = name;
		GameSetupInfo.Instance.LoadMenuScene = false;
		Program.CreateFirstScene();

		// The logo and the autosave warning: fade in, show and fade out, 5 s each.
		RunSeconds(10.5f);
		Assert.Equal("loading", levelAsked);
		Assert.True(GameSetupInfo.Instance.LoadMenuScene);
		Assert.NotNull(SteamSDK.Instance.API);
	}
}
