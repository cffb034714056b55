using System.Diagnostics;
using System.Text;

namespace BelneNor.Tests.Full;

/// <summary>
/// Runs the program as the README starts it (stubs/AndroidLauncher playing Android's part) in a process of its own, on a
/// fresh phone (its own data folders), with a script of launcher commands, and gives back what the screen showed.
/// </summary>
sealed class Phone : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("belnenor-phone-").FullName;

    public Dictionary<string, string> Settings { get; } = new();

    /// <summary>The folder the app keeps the user's label files in: its product name in the phone's external files.</summary>
    public string UserFiles => Path.Combine(Folder, "external", "files", global::BelneNor.Full.MainActivity.ProductNameUnlocalized);

    /// <summary>A fresh phone's first start up to the home page: the policy accepted with an e-mail, the printer setup left
    /// by its back button (the app's own question whether to use it without a printer, answered OK), the presets as they
    /// come, the voice bubble dismissed.</summary>
    public static readonly string[] FirstRun =
    [
        "type \"name@example.com\" me@example.com", "tap \"Accept\"", "tap \"ic_arrow_back_white_24dp\"", "tap \"OK\"",
        "tap \"Start labeling\"", "tap \"Got it\"",
    ];

    /// <summary>A fresh phone's first start up to the home page by the screens' numbers: accept the policy, use the app
    /// without a printer (the app's own question, answered OK), all presets.</summary>
    public static readonly string[] FirstRunAllPresets =
    [
        "wait 1500", "tap 6", "wait 3000", "tap 1", "tap 1", "wait 500", "tap 1", "tap 11", "wait 1500",
    ];

    /// <summary>The screen printed right after the <paramref name="nth"/> command that reads <paramref name="command"/>.</summary>
    public static string Screen(string output, string command, int nth = 1)
    {
        var at = -1;
        for (var i = 0; i < nth; i++)
        {
            at = output.IndexOf("\n> " + command + "\n", at + 1, StringComparison.Ordinal);
            Xunit.Assert.True(at >= 0, output);
        }
        var end = output.IndexOf("\n> ", at + 3, StringComparison.Ordinal);
        return end < 0 ? output[at..] : output[at..end];
    }

    public Phone()
    {
        Settings["BELNENOR_ANDROID_DATA"] = Path.Combine(Folder, "data");
        Settings["BELNENOR_ANDROID_EXTERNAL"] = Path.Combine(Folder, "external");
    }

    /// <summary>
    /// Starts the program, feeds it the commands (one a line) and returns all it printed once it ended. A command may name
    /// its element by a text of the screen in quotes instead of its number (tap "Text", type "name@example.com" me@example.com): it is
    /// sent once the screen before it has been shown and holds the text (until then the screen is looked at again every
    /// <see cref="Poll"/>), with the number of the element on the first line that holds the text (quoted as the screen
    /// quotes texts, else as a whole word anywhere in the line), or of the nearest numbered element the line sits in.
    /// wait "Text" only waits so for a screen that holds the text anywhere.
    /// </summary>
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
        var output = new StringBuilder();
        var reading = Task.Run(() =>
        {
            for (string line; (line = process.StandardOutput.ReadLine()) != null;)
                lock (output)
                    output.Append(line).Append('\n');
        });
        var sent = 0;
        void Send(string command)
        {
            process.StandardInput.WriteLine(command);
            sent += command.Trim().Length > 0 ? 1 : 0;
        }
        foreach (var command in commands)
        {
            if (!command.Contains('"'))
            {
                Send(command);
                continue;
            }
            var deadline = DateTime.UtcNow.AddMinutes(1);
            string screen, numbered;
            while ((numbered = ByText(command, screen = ScreenAfter(output, sent))) == null && DateTime.UtcNow < deadline)
                Send(Poll);
            if (numbered == null)
            {
                process.Kill(true);
                throw new InvalidOperationException($"no {command[command.IndexOf('"')..]} to act on in the screen:\n{screen}");
            }
            if (!command.StartsWith("wait "))
                Send(numbered);
        }
        process.StandardInput.Close();
        if (!process.WaitForExit(TimeSpan.FromMinutes(3)))
        {
            process.Kill(true);
            throw new TimeoutException("the program did not end: " + output);
        }
        reading.Wait();
        return output + error.Result;
    }

    /// <summary>The screen shown once the program has taken the commands sent and printed nothing more for a while.</summary>
    static string ScreenAfter(StringBuilder output, int sent)
    {
        var deadline = DateTime.UtcNow.AddMinutes(2);
        var (length, since) = (-1, DateTime.UtcNow);
        while (DateTime.UtcNow < deadline)
        {
            string text;
            lock (output)
                text = output.ToString();
            if (text.Length != length)
                (length, since) = (text.Length, DateTime.UtcNow);
            else if (DateTime.UtcNow - since > TimeSpan.FromMilliseconds(200) && text.Split('\n').Count(l => l.StartsWith("> ")) >= sent
                     && text.IndexOf("\n---", text.LastIndexOf("\n> ", StringComparison.Ordinal) + 1, StringComparison.Ordinal) >= 0)
                return LastScreen(text);
            Thread.Sleep(50);
        }
        throw new TimeoutException("the program did not show its screen");
    }

    /// <summary>The command that shows the screen again while a text is awaited.</summary>
    public const string Poll = "wait 200";

    /// <summary>The command with the number of the element its text names in the screen (wait "Text": the command itself
    /// once the screen holds the text), or null while the screen has none.</summary>
    static string ByText(string command, string screen)
    {
        var text = command[(command.IndexOf('"') + 1)..command.LastIndexOf('"')];
        if (command.StartsWith("wait "))
            return screen.Contains(text) ? command : null;
        var lines = screen.Split('\n');
        var at = Array.FindIndex(lines, l => l.Contains('"' + text + '"'));
        var word = new System.Text.RegularExpressions.Regex($"(?<![A-Za-z0-9]){System.Text.RegularExpressions.Regex.Escape(text)}(?![A-Za-z0-9])");
        at = at >= 0 ? at : Array.FindIndex(lines, word.IsMatch);
        for (var indent = int.MaxValue; at >= 0; at--)
        {
            // the line itself, then only the lines it sits in (less indented)
            var depth = lines[at].Length - lines[at].TrimStart().Length;
            if (depth >= indent)
                continue;
            indent = depth;
            if (System.Text.RegularExpressions.Regex.Match(lines[at].TrimStart(), @"^\[(\d+)\]") is { Success: true } number)
                return command[..command.IndexOf('"')] + number.Groups[1].Value + command[(command.LastIndexOf('"') + 1)..];
        }
        return null;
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
