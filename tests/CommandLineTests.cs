using Xunit;

public class CommandLineTests
{
    [Fact]
    public void WithoutArgumentsThePlayerPrintsTheHelpAndWarns()
    {
        PlayerRun run = new PlayerRun();

        Assert.Equal(1, run.exitCode);
        Assert.Contains("Mandatory parameters:", run.output);
        Assert.Contains("WARNING: Wrong input parameters", run.output);
    }
}
