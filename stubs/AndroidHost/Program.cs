// Stand-in for the Android host: starts MainActivity as Android would, keeps it in the foreground until
// standard input ends or the process is stopped, and answers each dialog with a line of standard input.
using System.Runtime.InteropServices;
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
        Answer(line);
});
await Task.WhenAny(input, stopped.Task);

activity.PerformPause();
activity.PerformStop();

// A line answers the oldest dialog still open: a button's text, or the text a prompt asks for.
static void Answer(string line)
{
    var dialog = HostScreen.PendingDialogs.FirstOrDefault();
    if (dialog == null)
    {
        Console.WriteLine("no dialog open");
        return;
    }
    try
    {
        dialog.Answer(line);
    }
    catch (ArgumentException e)
    {
        Console.WriteLine(e.Message);
    }
}
