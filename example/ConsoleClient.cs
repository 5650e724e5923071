/*
 * Runs the audio configuration addin on the console, with this class serving as both platform and
 * addin host. Main installs it as the current platform, attaches a headset and a microphone that
 * the saved preferences also list, and loads the addin. Each input line then either answers a
 * pending question or runs a command, and end of input unloads the addin.
 */
using UC.AddinHost;
using UC.Common.Platform;
using UC.Domain.Models;
using static Preferences.Preferences;

namespace Addin.AudioConfiguration.Example;

// The client on the console, with one SIP device
public class ConsoleClient : Platform, IAddinHost
{
    private readonly AudioCapability _audio = new();
    private TaskCompletionSource<DialogResult> _question;

    public IEnumerable<Device> Devices { get; } = [new() {DeviceType = DeviceType.Sip}];

    public override object GetCapability(PlatformCapabilityKind kind) => _audio;

    // Only the main loop reads the console: its next line answers
    public override Task<DialogResult> ShowQuestionDialog(string caption, string text, DialogStyle style)
    {
        // The local keeps the returned task tied to this question even if the main loop clears the
        // field before the return.
        var question = _question = new();
        Console.WriteLine($"{caption}: {text} (y/n)");
        return question.Task;
    }

    public static async Task Main()
    {
        var client = new ConsoleClient();
        Current = client;
        client._audio.Attach("h1", "Office headset", AudioDeviceKind.Headset);
        client._audio.Attach("m1", "Office microphone", AudioDeviceKind.Microphone);
        Audio.Headsets = [new() {Id = "h1", Name = "Office headset"}];
        Audio.Microphones = [new() {Id = "m1", Name = "Office microphone"}];
        var addin = new AudioConfigurationAddin(client);
        await addin.Load(null);
        while (Console.ReadLine() is { } line)
        {
            // A limit of four keeps spaces in a name: "attach headset h2 Desk set" gives the name
            // "Desk set".
            var words = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            // Exchange takes and clears the pending question in one step, so a question gets only
            // one answer line and the next line is read as a command.
            if (Interlocked.Exchange(ref client._question, null) is { } question)
            {
                // Anything but "y" after trimming, even "Y" or "yes", answers No.
                question.SetResult(line.Trim() == "y" ? DialogResult.Yes : DialogResult.No);
            }
            else if (words is ["attach", ("headset" or "microphone") and var kind, var id, var name])
            {
                client._audio.Attach(id, name, Enum.Parse<AudioDeviceKind>(kind, true));
            }
            else if (words is ["remove", var removed])
            {
                client._audio.Remove(removed);
            }
            else if (words is ["list"])
            {
                Console.WriteLine("Headsets: " + string.Join(", ", Audio.Headsets.Select(d => d.Name)));
                Console.WriteLine("Microphones: " + string.Join(", ", Audio.Microphones.Select(d => d.Name)));
            }
            else
            {
                Console.WriteLine("Commands: attach headset|microphone ID NAME, remove ID, list");
            }
        }

        await addin.Unload();
    }
}
