/*
 * Tests sending the log end to end: each test starts a receiver in-process on a fixed local port
 * that http_proxy points to, drives a fresh game through the send or crash panel with Host.Run,
 * then reads the game.log files saved under a temp folder of its own. The cases cover the report
 * line, the 100000-byte cut of a long log, the crash panel's snapshot and cancel, and the errors
 * for no log and no receiver.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

public class LogTests
{
    const string PORT = "5097";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "received-" + Guid.NewGuid());

    public LogTests()
    {
        // The game reaches the receiver through the standard proxy setting, as README says.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + PORT);
    }

    /// <summary>Runs the steps with the receiver up and returns the one log it got.</summary>
    string Send(Action<Host> steps)
    {
        WebApplication app = LogReceiver.Build(new[] { "--port", PORT, "--dir", dir });
        Task.Run(() => app.StartAsync()).Wait();
        try
        {
            Host h = Game.Fresh();
            h.Run("ui_menu");
            steps(h);
        }
        finally
        {
            // In finally so the port is freed for the next test even when an assertion fails.
            Task.Run(() => app.StopAsync()).Wait();
        }
        // Single fails the test unless exactly one log arrived.
        return File.ReadAllText(Received().Single());
    }

    string[] Received() => Directory.Exists(dir) ? Directory.GetFiles(dir, "game.log", SearchOption.AllDirectories) : new string[0];

    [Fact]
    public void SendLog_ArrivesWithReportAndLogStartsAnew()
    {
        string sent = Send(h =>
        {
            h.Run("ui_sendpanel");
            Assert.Contains("sendpanel", h.Panels());
            h.Run("set sendpanel the map froze");
            Assert.Contains("big: Sending " + World.getlogfile(), h.Run("ui_send_doit"));
            // The upload runs off the frame thread, so frames are stepped until its result shows.
            Assert.True(h.Until(() => h.Screen().Contains("big: Sent")));
            Assert.Contains("Logfile sent, thanks", h.Screen());
        });
        Assert.Contains("play pressed Ann", sent);
        Assert.EndsWith("R: the map froze\n", sent);
        Assert.DoesNotContain("R: the map froze", World.log_get());
    }

    [Fact]
    public void LongLog_ArrivesAsItsLast100000Bytes()
    {
        string sent = Send(h =>
        {
            // 150000 bytes of x ahead of the report make the log longer than the cap, so the cut
            // must come from the front.
            World.Log(new string('x', 150000));
            h.Run("ui_sendpanel");
            h.Run("set sendpanel long");
            h.Run("ui_send_doit");
            Assert.True(h.Until(() => h.Screen().Contains("big: Sent")));
        });
        Assert.Equal(100000, sent.Length);
        Assert.StartsWith("xxx", sent);
        Assert.EndsWith("R: long\n", sent);
    }

    [Fact]
    public void CrashLog_SendsLogOfPanelTime_CancelSendsNothing()
    {
        string sent = Send(h =>
        {
            h.Run("ui_crashpanel NullReference in Update");
            World.Log("after the panel");
            h.Run("ui_send_crashlog");
            Assert.DoesNotContain("crashpanel", h.Panels());
            Assert.True(h.Until(() => h.Screen().Contains("big: Sent")));

            h.Run("ui_crashpanel again");
            h.Run("ui_send_cancel");
            Assert.DoesNotContain("crashpanel", h.Panels());
            // Time for a cancelled send to arrive if one had started; Single then proves it did
            // not.
            Thread.Sleep(300);
            h.Run("wait 1");
        });
        Assert.Contains("Stack: NullReference in Update", sent);
        Assert.DoesNotContain("after the panel", sent);
    }

    [Fact]
    public void Errors_EmptyLogAndReceiverDown()
    {
        Host h = Game.Fresh();
        h.Run("ui_menu");
        // The log captured by the crash panel is cleared once sent.
        h.Run("ui_crashpanel boom");
        h.Run("ui_send_crashlog");
        h.Run("ui_crashpanel boom");
        h.Run("ui_send_cancel");
        Assert.Contains("big: No log found", h.Run("ui_send_crashlog") + h.Run("wait 1"));

        h.Run("ui_sendpanel");
        h.Run("ui_send_doit");
        // No receiver runs in this test, so the upload fails; Received is then empty because this
        // instance's folder was never made.
        Assert.True(h.Until(() => h.Screen().Contains("An error occurred: ")));
        Assert.True(h.Until(() => h.Screen().Contains("big: Sent")));
        Assert.Empty(Received());
    }
}
