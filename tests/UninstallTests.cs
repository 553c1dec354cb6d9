/*
 * Runs the built uninstall program as a child process, with a stub msiexec found first on PATH,
 * and compares the stub's printed command line with the expected one.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class UninstallTests
{
    // Runs the built program as its own process, with stubs/ first on PATH so that its msiexec
    // stand-in answers, and returns what the stand-in printed.
    static string RunUninstall(params string[] arguments)
    {
        string stubs = AppContext.BaseDirectory;
        // Walks up from the build output until a folder containing stubs is found.
        while (!Directory.Exists(Path.Combine(stubs, "stubs")))
        {
            stubs = Path.GetDirectoryName(stubs);
        }
        ProcessStartInfo start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            WorkingDirectory = Path.GetTempPath()
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "uninstall.dll"));
        foreach (string argument in arguments)
        {
            start.ArgumentList.Add(argument);
        }
        // Prepending the stub folder puts its msiexec ahead of any other on PATH.
        start.Environment["PATH"] = Path.Combine(stubs, "stubs") + Path.PathSeparator + start.Environment["PATH"];
        using (Process process = Process.Start(start))
        {
            // Reading all output before WaitForExit keeps the child from blocking on a full output
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    [Fact]
    public void StartsMsiexecToRemoveTheProduct()
    {
        Assert.Equal("msiexec /x {12345678-ABCD-EF01-2345-6789ABCDEF01}\n",
            RunUninstall("/u={12345678-ABCD-EF01-2345-6789ABCDEF01}"));
    }

    [Fact]
    public void IgnoresKeyCaseDropsQuotesAndExtraValuesAndOtherArguments()
    {
        // The key matches in either case, quotes are dropped, and only the text between the first
        // and second '=' is used.
        Assert.Equal("msiexec /x {12AB}\n", RunUninstall("/U={12\"AB}=tail"));
        // A /x key, a key without a slash and a key without a value each start nothing.
        Assert.Equal("", RunUninstall("/x={12AB}", "u={12AB}", "/u"));
    }
}
