/*
 * Runs the built launcher as a child process under mono and checks, from what the unpacked
 * setup.exe prints, where it was unpacked and which arguments reached it. Each test instance gets
 * its own temp folder, which the launcher uses through TMPDIR and Dispose deletes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class LauncherTests : IDisposable
{
    /// <summary>
    /// Climbs four levels from the test output folder to the launcher's Debug build, which must
    /// exist before these tests run.
    /// </summary>
    static readonly String Launcher =
        Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/Debug/net48/SFX.exe"));

    readonly String temp = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(temp, true);

    // Runs the launcher under mono with TMPDIR set to this test's folder; returns what setup.exe
    // printed: the folder it ran from, then its arguments.
    String[] Run(params String[] args)
    {
        var info = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
        info.ArgumentList.Add(Launcher);
        foreach (String arg in args)
            info.ArgumentList.Add(arg);
        // Points the launcher's temp folder into this test's folder, so assertions can find it and
        // Dispose removes it.
        info.Environment["TMPDIR"] = temp;
        using var launcher = Process.Start(info)!;
        // Reading to the end before waiting keeps a full output pipe from blocking the child.
        String output = launcher.StandardOutput.ReadToEnd();
        launcher.WaitForExit();
        Assert.Equal(0, launcher.ExitCode);
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void NoArgumentsUnpacksIntoNewTempFolderKeepingTheCabLibOfThisBitness()
    {
        String[] lines = Run();

        String folder = Assert.Single(lines);
        Assert.Equal(temp, Path.GetDirectoryName(folder));
        Assert.True(Guid.TryParse(Path.GetFileName(folder), out _));
        Assert.Equal(new[] { "CabLib.dll", "setup.exe" },
            Directory.GetFiles(folder).Select(Path.GetFileName).Order());
        // The CabLib.dll kept must begin with the name of the variant matching this process's
        // bitness.
        Assert.StartsWith(Environment.Is64BitProcess ? "CabLib64.dll" : "CabLib32.dll",
            File.ReadAllText(Path.Combine(folder, "CabLib.dll")));
    }

    [Fact]
    public void ArgumentsArePassedOnAndALoneOutputKeepsTheTempFolder()
    {
        String[] lines = Run("-quiet", "a b", "-output");

        Assert.Equal(temp, Path.GetDirectoryName(lines[0]));
        Assert.Equal(new[] { "-quiet", "a b", "-output" }, lines.Skip(1));
    }

    [Theory]
    [InlineData("-output")]
    [InlineData("/output")]
    public void OutputUnpacksIntoTheLaunchersSubfolderAfterClearingIt(String outputSwitch)
    {
        String output = Path.Combine(temp, "out dir");
        String target = Path.Combine(output, "SFX");
        Directory.CreateDirectory(target);
        File.WriteAllText(Path.Combine(target, "earlier.txt"), "");

        String[] lines = Run(outputSwitch, output);

        // With output ".../out dir", setup runs from ".../out dir/SFX" and receives that path
        // instead of the given one.
        Assert.Equal(new[] { target, outputSwitch, target }, lines);
        Assert.False(File.Exists(Path.Combine(target, "earlier.txt")));
    }
}
