using System.Diagnostics;

namespace BelneNor.Tests.Full;

/// <summary>
/// Runs the program as the README starts it (stubs/AndroidLauncher playing Android's part) in a process of its own, on a
/// fresh phone (its own data folders), with a script of launcher commands, and gives back what the screen showed.
/// </summary>
sealed class Phone : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("belnenor-phone-").FullName;

    public Dictionary<string, string> Settings { get; } = new();

    public Phone()
    {
        Settings["BELNENOR_ANDROID_DATA"] = Path.Combine(Folder, "data");
        Settings["BELNENOR_ANDROID_EXTERNAL"] = Path.Combine(Folder, "external");
    }

    /// <summary>Starts the program, feeds it the commands (one a line) and returns all it printed once it ended.</summary>
    public string Run(params string[] commands)
    {
        var bin = AppContext.BaseDirectory;
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Folder,
        };
        foreach (var argument in new[] { "exec", "--runtimeconfig", Path.Combine(bin, "BelneNor.Tests.runtimeconfig.json"),
                     "--depsfile", Path.Combine(bin, "BelneNor.Tests.deps.json"), Path.Combine(bin, "AndroidLauncher.dll") })
            start.ArgumentList.Add(argument);
        foreach (var (name, value) in Settings)
            start.Environment[name] = value;
        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEndAsync();
        foreach (var command in commands)
            process.StandardInput.WriteLine(command);
        process.StandardInput.Close();
        if (!process.WaitForExit(TimeSpan.FromMinutes(2)))
        {
            process.Kill(true);
            throw new TimeoutException("the program did not end: " + output.Result);
        }
        return output.Result + error.Result;
    }

    /// <summary>The last screen the launcher printed (from its last "---" heading).</summary>
    public static string LastScreen(string output)
    {
        var at = output.LastIndexOf("\n---", StringComparison.Ordinal);
        return at < 0 ? output : output[(at + 1)..];
    }

    public void Dispose()
    {
        try
        {
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }
}
