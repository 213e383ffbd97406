/*
 * Launches the player in its own process through PlayerRun and checks the exit code and the
 * combined output and error text it printed.
 */
using Xunit;

public class CommandLineTests
{
    [Fact]
    public void ASwitchWithoutItsValuePrintsTheHelpAndWarns()
    {
        // -fbxFileName comes last with nothing after it, so its value is missing.
        PlayerRun run = new PlayerRun("-textureDir", "textures", "-outDirectory", "out", "-outFileName", "car.farw", "-fbxFileName");

        Assert.Equal(1, run.exitCode);
        Assert.Contains("Mandatory parameters:", run.output);
        Assert.Contains("WARNING: Wrong input parameters", run.output);
    }

    [Theory]
    [InlineData("ERROR: Registration failed: The license server refused the key ABC", "-registerKey", "ABC")]
    [InlineData("ERROR: Unregistration failed", "-unregister")]
    public void TheLicenseServerRefusalIsReported(string expected, params string[] args)
    {
        PlayerRun run = new PlayerRun(args);

        Assert.Equal(1, run.exitCode);
        Assert.Contains(expected, run.output);
        // A server refusal must not be reported as a wrong-parameters warning.
        Assert.DoesNotContain("WARNING", run.output);
    }
}
