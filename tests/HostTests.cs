// The start: the host program, run as the README says on a fresh data folder, goes from LoaderScene through Main's
// start-up and the title's Play to the map of world 1 (in its own process, as a start is).
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class HostTests
{
	static string Run(string data, string commands)
	{
		var psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
		};
		psi.Environment["UNITY_PERSISTENT_DATA"] = data;
		using (var p = Process.Start(psi))
		{
			var error = p.StandardError.ReadToEndAsync();
			p.StandardInput.Write(commands);
			p.StandardInput.Close();
			var output = p.StandardOutput.ReadToEnd();
			Assert.True(p.WaitForExit(120000));
			return output + error.Result;
		}
	}

	[Fact]
	public void StartStepsToTheMapOfWorldOne()
	{
		var data = Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
		var output = Run(data, "wait 6\nscreen\ntap 360 400\nwait 8\nscreen\nquit\n");
		var screens = output.Split("== screen");
		Assert.Equal(3, screens.Length);
		Assert.Contains("PlayButton @(360,400)", screens[1]);
		Assert.Contains("Level1 @(250,200)", screens[2]);
		Assert.Contains("BriefPopup(Clone)", screens[2]);
		Assert.Contains("text=\"LEVEL 1\"", screens[2]);
		Assert.DoesNotContain("[Exception]", output);
	}

	[Fact]
	public void TitleLoginThatFailsShowsAnErrorWhoseCloseGivesTheTitleBack()
	{
		// Nobody signs in to Facebook here: the login is cancelled and the error slides in, its close on screen.
		var data = Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
		var output = Run(data, "wait 6\ntap 360 200\nwait 2\nscreen\ntap 160 100\nwait 2\nscreen\ntap 360 400\nwait 8\nscreen\nquit\n");
		var screens = output.Split("== screen");
		Assert.Equal(4, screens.Length);
		Assert.Contains("ErrorPopup(Clone)", screens[1]);
		Assert.Contains("buttonClose @(160,100)", screens[1]);
		Assert.DoesNotContain("ErrorPopup(Clone)", screens[2]);
		Assert.Contains("Level1 @(250,200)", screens[3]);
	}

	[Fact]
	public void ASecondStartKeepsTheAccountAndItsGoldOnTheServer()
	{
		var data = Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
		// The first start's map shows the welcome message, whose gold button (its middle at 360,515) gives 5 gold.
		var first = Run(data, "wait 6\ntap 360 400\nwait 8\ntap 360 515\nwait 20\nscreen\nquit\n");
		Assert.Contains("TxtGoldCount @(570,1205) text=\"5\"", first);
		// The second start's session is the server's still: no new login, and the server's balance is the 5 gold.
		var second = Run(data, "wait 6\ntap 360 400\nwait 8\nscreen\nquit\n");
		Assert.DoesNotContain("login/mobile_device", second);
		Assert.Contains("TxtGoldCount @(570,1205) text=\"5\"", second);
		Assert.DoesNotContain("[Exception]", second);
	}
}
