/*
 * Tests the join flow: switching menu panels, checking the typed IP address, a join that fails
 * with nothing listening, and a real join to a host running in a second process. Until advances
 * the game one frame at a time until a condition holds, failing after 60 seconds and printing the
 * host's output if one is given. HostProcess starts Play.dll under dotnet with its own data folder
 * and this run's port, scripts it to host a new game through stdin, and collects what it prints
 * for the assertions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Desynched.Menu;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class JoinTests
{
    static Button Button(string name) => Play.Find(name).GetComponent<Button>();

    [Fact]
    public void MenuPanelsSwitchAndTheTypedAddressIsChecked()
    {
        Play.Start();
        Assert.True(Play.Find("Play"));
        // Join lives on a panel that is inactive until Play is clicked, and GameObject.Find skips
        // inactive objects.
        Assert.False(Play.Find("Join"));
        Play.Run("click Play");
        Assert.False(Play.Find("Play"));
        Play.Run("click Join");
        Assert.False(Play.Find("Join"));
        Assert.True(Play.Find("NoServersFoundText"));
        var joinViaIp = Button("JoinViaIp");
        var text = Play.Find("Ip").GetComponent<TMP_InputField>().textComponent;
        // With the field still empty, the join button starts out disabled.
        Assert.False(joinViaIp.interactable);

        Play.Run("type Ip 10.0.0.7");
        Assert.True(joinViaIp.interactable);
        Assert.Equal(Color.green, text.color);
        // Each rejected entry disables the button and turns the text white again: a short dotted
        // form, an octet over 255, IPv6 and a host name.
        foreach (var invalid in new[] { "10.0.7", "10.0.0.256", "::1", "host" })   // 10.0.7 parses, but has two dots
        {
            Play.Run("type Ip " + invalid);
            Assert.False(joinViaIp.interactable);
            Assert.Equal(Color.white, text.color);
        }
        // The rejected entries never replace the address; it stays the last valid one typed.
        Assert.Equal("10.0.0.7", NetworkManager.singleton.networkAddress);
        Play.Run("click JoinViaIp");
        // Clicking the disabled button starts no client.
        Assert.False(NetworkClient.active);

        Play.Run("click Back_Join");
        Assert.False(Play.Find("Ip"));
        Assert.True(Play.Find("Join"));
    }

    [Fact]
    public void JoinWithNothingListeningFailsBackToTheMenuAndKeepsTheAddress()
    {
        Play.Start();
        Play.Run("click Play", "click Join", "type Ip 127.0.0.1", "click JoinViaIp");
        var overlay = Play.Find("ConnectionOverlay");
        var animator = overlay.GetComponent<Animator>();
        Assert.True(animator.GetBool("connecting"));
        // While the connection attempt runs, Back is disabled, so the player cannot leave the
        // panel mid-connect.
        Assert.False(Button("Back_Join").interactable);

        Until(() => !NetworkClient.active);
        Play.Frames(1);
        Assert.False(animator.GetBool("connecting"));
        // 70 frames after the failure the overlay has hidden itself and both buttons work again.
        Play.Frames(70);
        Assert.False(overlay.activeSelf);
        Assert.True(Button("JoinViaIp").interactable && Button("Back_Join").interactable);
        Play.Run("click Back_Join");
        Assert.True(Play.Find("Join"));

        // keepSave reuses the same data folder, and the test asserts that the address typed before
        // the restart is read back into the field.
        Play.Start(keepSave: true);
        Play.Run("click Play", "click Join");
        Assert.Equal("127.0.0.1", Play.Find("Ip").GetComponent<TMP_InputField>().text);
        Assert.True(Button("JoinViaIp").interactable);
    }

    [Fact]
    public void JoinsAHostInAnotherPlayProcessFromTheServerList()
    {
        Play.Start();
        // The using declaration kills the host process when the test ends, even when an assertion
        // fails.
        using var host = new HostProcess();
        Until(() => host.Printed("Registering Player: Player1(host)"), host);
        Play.Run("click Play", "click Join");
        Until(() => Play.Find("FoundServerButton(Clone)"), host);
        var listed = Play.Find("FoundServerButton(Clone)");
        // Refreshing clears the list at once, so the empty-list text shows until new answers
        // arrive.
        Play.Run("click RefreshServerList");
        Assert.True(Play.Find("NoServersFoundText"));
        // Unity's overloaded == makes the old button compare equal to null once it is destroyed,
        // so this waits for the old entry to go and a fresh one to appear.
        Until(() => listed == null && Play.Find("FoundServerButton(Clone)"), host);
        Thread.Sleep(300);   // the other answers (loopback and broadcast) come in
        Play.Frames(1);
        var found = Play.Find("Content").GetComponentsInChildren<FoundServerButton>();
        // Even with several answers from the same host, the list holds a single entry.
        Assert.Single(found);
        var label = found[0].GetComponentInChildren<TMP_Text>().text;

        Play.Run("click FoundServerButton(Clone)");
        // Clicking an entry joins the address written on its label.
        Assert.Equal(label, NetworkManager.singleton.networkAddress);
        var animator = Play.Find("ConnectionOverlay").GetComponent<Animator>();
        Assert.True(animator.GetBool("connecting"));
        Until(() => host.Printed("Registering Player: Player2(client)") && NetworkClient.ready && SceneManager.GetActiveScene().name == "Chapter_1_JAIL", host);
        Assert.True(animator.GetBool("success"));
        Assert.Empty(StandIn.Errors);
        // The host's own log must not report any exception during the join.
        Assert.DoesNotContain("Exception", host.Output);
    }

    static void Until(Func<bool> condition, HostProcess host = null)
    {
        // Checks the condition first, so a condition that already holds costs no frames; otherwise
        // it advances one frame and sleeps 5 ms per round.
        for (var clock = Stopwatch.StartNew(); !condition(); Thread.Sleep(5))
        {
            // The failure message carries the host's output so far; with no host, the
            // null-conditional leaves it empty.
            Assert.True(clock.Elapsed.TotalSeconds < 60, "timed out; host printed:\n" + host?.Output);
            Play.Frames(1);
        }
    }

    /// <summary>
    /// play/ in a process of its own, hosting a new game on this test run's port; it quits by
    /// itself after a minute should the test not end it.
    /// </summary>
    sealed class HostProcess : IDisposable
    {
        readonly Process _process;
        /// <summary>
        /// Filled from the output event's thread and read from the test's thread, so every access
        /// locks on it.
        /// </summary>
        readonly StringBuilder _output = new();

        public HostProcess()
        {
            // A fresh GUID folder under the temp path keeps the host's save apart from the test
            // process's own.
            var data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "desynched-tests", Guid.NewGuid().ToString("N"))).FullName;
            // Uses the dotnet host that runs the tests when DOTNET_HOST_PATH is set, and falls
            // back to dotnet on the PATH otherwise.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
                { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Play.dll"));
            start.Environment["DESYNCHED_DATA"] = data;
            // The host must listen on the same port the test's client searches and connects on.
            start.Environment["DESYNCHED_PORT"] = Game.Port.ToString();
            _process = Process.Start(start);
            // The handler is attached before BeginOutputReadLine so that no early line is missed.
            _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            // The 3600 frames before quit are the minute after which the host ends by itself;
            // closing stdin tells it the script is over.
            _process.StandardInput.Write("frames 5\nclick Play\nclick Host\nclick New\nframes 3600\nquit\n");
            _process.StandardInput.Close();
        }

        public string Output { get { lock (_output) return _output.ToString(); } }

        public bool Printed(string line) => Output.Contains(line);

        public void Dispose()
        {
            // entireProcessTree also ends any child processes the host started.
            _process.Kill(entireProcessTree: true);
            _process.Dispose();
        }
    }
}
