using App.Data;
using Xunit;

/// <summary>
/// Issue 3: the game boots through Program, the engine stand-in and the scene stand-ins to the main menu.
/// </summary>
public class StartTests
{
	[Fact]
	public void BootsToTheMainMenuWithLabelsFromStaticData()
	{
		Play.ToMainMenu();

		var show = Play.Do("show");
		Assert.Contains("scene: meta, state: MainMenu", show);
		Text start;
		Assert.True(Play.Data.TryGetText("btn_Start", out start));
		Assert.Contains("menu menu03: " + start.en + " (Start)", show);
		Assert.Equal(1, Play.Model.PersistentModel.LaunchNumber);
	}
}
