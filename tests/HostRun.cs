using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the start (host/) as a player would: a process fed typed lines, its printout returned.
public static class HostRun
{
    public static string NewData()
    {
        var dir = Path.Combine(Path.GetTempPath(), "solitaire-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string Run(string data, string input, string player = "player1", bool solo = false)
    {
        var host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
        var start = new ProcessStartInfo("dotnet", $"\"{host}\" --data \"{data}\" --player {player}" + (solo ? " solo" : ""))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        using (var process = Process.Start(start))
        {
            process.StandardInput.Write(input.Replace("; ", "\n") + "\n");
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000));
            return output;
        }
    }

    // The start run in this process as Run types it (errors printed as the host does); a line that `own` takes is the test's own call instead, for what no button does.
    public static string InProcess(string data, string input, Func<string, bool> own, string player = "player1")
    {
        UnityEngine.EngineLoop.Reset();
        // What an earlier start in this process can leave behind, unlike a new process: a save in flight, another player's board, the country shown, the store's subscription, its game's Photon receivers.
        foreach (var receiver in typeof(PhotonEventsReceiver).GetFields())
            receiver.SetValue(null, (Action<object>)delegate { });
        typeof(PlayerProfile).GetField("isSaving", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        ((System.Collections.IDictionary)typeof(UnityEngine.Purchasing.StoreStandIn).GetField("keptReceipts", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        LeaderboardsManager.CachedLeaderboards = null;
        WorldTourScreen.curCountryNum = -1;
        var session = new Session();
        session.StartBackend(data, player);
        var output = "";
        try
        {
            session.StartScene(false);
            foreach (var line in input.Split("; ", StringSplitOptions.RemoveEmptyEntries))
            {
                output += "> " + line + "\n";
                try
                {
                    output += own(line) ? "" : session.Run(line);
                }
                catch (Exception e)
                {
                    output += "error: " + (e.InnerException ?? e).Message + "\n";
                }
            }
        }
        finally
        {
            session.MLab.Stop();
        }
        return output;
    }

    // The printout of the last `show`.
    public static string LastShow(string output)
    {
        return output.Substring(output.LastIndexOf("> show", StringComparison.Ordinal));
    }

    public static string[] Pile(string show, string pile)
    {
        var line = show.Split('\n').First(l => l.Trim().StartsWith(pile + " ", StringComparison.Ordinal) || l.Trim() == pile);
        return line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
    }

    // The start with its input kept open, for a test that reads `show` before it types on: each call types lines and returns what they printed.
    public sealed class Live : IDisposable
    {
        readonly Process host;
        public Live(string data) => host = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Host.dll")}\" --data \"{data}\"")
            { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });

        public string Do(string lines)
        {
            host.StandardInput.Write(lines.Replace("; ", "\n") + "\nwait 0\n");
            host.StandardInput.Flush();
            var text = "";
            for (string line; (line = host.StandardOutput.ReadLine()) != "> wait 0"; )
                text += (line ?? throw new InvalidOperationException(text)) + "\n";
            return text;
        }

        public void Dispose()
        {
            host.StandardInput.Close();
            host.WaitForExit(20000);
        }
    }
}
