// Stand-in for the Android host: starts MainActivity as Android would, keeps it in the foreground until
// standard input ends or the process is stopped, and takes each line of standard input as the player's
// hand: it answers the oldest open dialog, else taps, types, presses back, holds a code to the camera or
// a tag to the NFC reader, or sends the app to the background and back.
using System.Runtime.InteropServices;
using System.Text;
using Android.Nfc;
using Tormenex.Mobile.Droid;
using Xamarin.Forms.Platform.Android;

var activity = new MainActivity();
activity.PerformCreate(null);
activity.PerformStart();
activity.PerformResume();

var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.TrySetResult(); };
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stopped.TrySetResult(); });

var input = Task.Run(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        if (Handle(line, activity))
        {
            // What the line started has a moment to show before the screen is printed again.
            Thread.Sleep(300);
            HostScreen.Look();
        }
    }
});
await Task.WhenAny(input, stopped.Task);

activity.PerformPause();
activity.PerformStop();

// False when the line did nothing (a line saying why is printed).
static bool Handle(string line, MainActivity activity)
{
    var dialog = HostScreen.PendingDialogs.FirstOrDefault();
    if (dialog != null)
        return Answer(dialog, line);

    var words = line.Trim().Split(' ', 2);
    var rest = words.Length > 1 ? words[1] : "";
    var number = rest.Split(' ', 2);
    int n;
    switch (words[0])
    {
        case "tap" when int.TryParse(rest, out n):
            return HostScreen.Tap(n) || Says($"no element {n} on screen");
        case "type" when number.Length == 2 && int.TryParse(number[0], out n):
            return HostScreen.Type(n, number[1]) || Says($"no entry {number[0]} on screen");
        case "back":
            activity.PerformBackPressed();
            return true;
        case "scan" when rest.Length > 0:
            return HostScreen.Scan(rest) || Says("no scanning camera on screen");
        case "nfc" when rest.Length > 0:
            // An NDEF Text record: status byte (UTF-8, language code length), language code, text.
            var payload = new byte[] { 2, (byte)'e', (byte)'n' }.Concat(Encoding.UTF8.GetBytes(rest)).ToArray();
            var record = new NdefRecord(NdefRecord.TnfWellKnown, NdefRecord.RtdText.ToArray(), null, payload);
            return NfcAdapter.GetDefaultAdapter(activity).DeliverTag(new Tag(new NdefMessage(new[] { record }))) || Says("no NFC reader on");
        case "sleep":
            activity.PerformPause();
            activity.PerformStop();
            return true;
        case "wake":
            activity.PerformStart();
            activity.PerformResume();
            return true;
        case "look":
            return true;
        default:
            return Says("unknown line: " + line);
    }
}

static bool Says(string text)
{
    Console.WriteLine(text);
    return false;
}

// A line answers the oldest dialog still open: a button's text, or the text a prompt asks for.
static bool Answer(HostDialog dialog, string line)
{
    try
    {
        dialog.Answer(line);
        return true;
    }
    catch (ArgumentException e)
    {
        return Says(e.Message);
    }
}
