/*
 * Starting the game opens the main menu with the app version on it, and after five seconds the
 * loading screen is gone.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void TheLoadingScreenFadesAndTheMainMenuOpens()
	{
		Game.Start();
		Assert.Equal(ScreenSystem.ScreenId.Main, ScreenSystem.GetCurrentScreenID());
		Assert.Equal("Version " + Application.version, Game.Find<MainScreen>("Screen_MainMenu").m_VersionLabel.text);
		SceneBuilder.Run(5f);
		Assert.True(ScreenSystem.Instance.m_LoadingScreen == null);
	}
}
