/*
 * Tests the addin with the test class as platform and host. xUnit builds a new instance for each
 * test, and its constructor sends console output to a log, installs itself as the current
 * platform, resets the static preferences and loads a new addin. Questions are recorded in _asked
 * and answered with _answer. Each test changes devices on the audio capability, then waits until a
 * text appears in the log before checking results.
 */
using UC.AddinHost;
using UC.Common.Platform;
using UC.Domain.Models;
using Xunit;
using static Preferences.Preferences;

namespace Addin.AudioConfiguration.Tests;

// Each test is the client. No microphones are saved, so an attach ends with "No audio devices configured"
public class AudioConfigurationAddinTests : Platform, IAddinHost
{
    private readonly AudioCapability _audio = new();
    private readonly StringWriter _log = new();
    private readonly List<string> _asked = [];
    private readonly AudioConfigurationAddin _addin;
    /// <summary>
    /// No by default, so a test that doesn't set it declines every offer.
    /// </summary>
    private DialogResult _answer = DialogResult.No;

    public AudioConfigurationAddinTests()
    {
        Console.SetOut(_log);
        Current = this;
        Audio.Headsets = [new() {Id = "old"}];
        // Preferences are static and outlive each test, so the ignored list is cleared here.
        Default.SetString("Audio.IgnoredHeadsets", null);
        _addin = new(this);
        // A constructor cannot await, so Load is waited on.
        _addin.Load(null).Wait();
    }

    public IEnumerable<Device> Devices { get; set; } = [new() {DeviceType = DeviceType.Sip}];

    public override object GetCapability(PlatformCapabilityKind kind) => _audio;

    public override Task<DialogResult> ShowQuestionDialog(string caption, string text, DialogStyle style)
    {
        _asked.Add(text);
        return Task.FromResult(_answer);
    }

    [Fact]
    public void AcceptedHeadsetGoesFirst()
    {
        _answer = DialogResult.Yes;
        _audio.Attach("new", "New", AudioDeviceKind.Headset);
        WaitFor("No audio devices configured");
        Assert.Equal(["New audio device attached: New. Do you want to use it?"], _asked);
        Assert.Equal(["new", "old"], Audio.Headsets.Select(d => d.Id));
    }

    [Fact]
    public void DeclinedHeadsetIsNotOfferedAgain()
    {
        _audio.Attach("new", "New", AudioDeviceKind.Headset);
        WaitFor("No audio devices configured");
        Assert.Equal("new", Default.GetString("Audio.IgnoredHeadsets"));
        _audio.Attach("new", "New", AudioDeviceKind.Headset);
        // The log still holds the first message, so the second attach is awaited with a count of
        // two.
        WaitFor("No audio devices configured", 2);
        Assert.Single(_asked);
    }

    [Fact]
    public void NothingIsAsked()
    {
        _audio.Remove("old");
        WaitFor("Device is removed");
        _audio.Attach("mic", "Mic", AudioDeviceKind.Microphone);
        WaitFor("No audio devices configured");
        // The saved headsets ignore case
        _audio.Attach("OLD", "Old", AudioDeviceKind.Headset);
        WaitFor("No audio devices configured", 2);
        Devices = [new() {DeviceType = DeviceType.Pstn}];
        _audio.Attach("new", "New", AudioDeviceKind.Headset);
        WaitFor("No SIP devices found");
        Assert.Empty(_asked);
    }

    [Fact]
    public async Task UnloadedAddinAsksNothing()
    {
        await _addin.Unload();
        _audio.Attach("unloaded", "Unloaded", AudioDeviceKind.Headset);
        await _addin.Load(null);
        _audio.Attach("new", "New", AudioDeviceKind.Headset);
        WaitFor("No audio devices configured");
        Assert.Single(_asked);
    }

    // Console writes through a synchronized writer that locks itself
    private void WaitFor(string logged, int count = 1)
    {
        Assert.True(SpinWait.SpinUntil(() =>
        {
            lock (Console.Out)
            {
                // Splitting on the text gives one more part than its occurrences: a count of 2
                // needs 3 parts, that is, two messages.
                return _log.ToString().Split(logged).Length > count;
            }
        }, 5000), logged);
    }
}
