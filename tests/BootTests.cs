/*
 * Starts a fresh game, waits three seconds and checks that the first show is the main screen with
 * $2,500 and 5 gold caps.
 */
using Xunit;

public class BootTests
{
	[Fact]
	public void FirstStartBootsToTheMainScreenWithTheStartingFunds()
	{
		var run = GameRun.Start("wait 3", "show", "quit");

		Assert.Equal(0, run.ExitCode);
		Assert.DoesNotContain("Exception", run.Log);
		string[] lines = run.Output.Split('\n');
		Assert.Equal("SCREEN_MAIN", lines[0].Trim());
		Assert.Contains("Cash: $2,500", run.Output);
		Assert.Contains("GoldCaps: 5 caps", run.Output);
	}
}
