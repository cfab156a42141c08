// Stand-in for the alert, action sheet and prompt dialogs of the Android platform layer: each one waits
// for an answer, as a player's tap would give it.
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class HostDialog
    {
        readonly Func<string, Action> _resolve;
        int _answered;

        HostDialog(string kind, string title, string message, IEnumerable<string> buttons, Func<string, Action> resolve)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToArray();
            _resolve = resolve;
        }

        // "alert", "actionsheet" or "prompt".
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        public bool IsAnswered => _answered == 1;

        // Alerts and action sheets take a button's text (any case); a prompt takes the text entered.
        // Null, or the cancel button's text, cancels.
        public void Answer(string buttonOrText)
        {
            var setResult = _resolve(buttonOrText);
            if (Interlocked.Exchange(ref _answered, 1) == 1)
                throw new InvalidOperationException("This dialog has already been answered.");
            HostScreen.Answered(this);
            Device.BeginInvokeOnMainThread(setResult);
        }

        public override string ToString()
        {
            var text = $"{Kind}: {Title}";
            if (!string.IsNullOrEmpty(Message))
                text += " - " + Message;
            return text + string.Concat(Buttons.Select(b => $" [{b}]"));
        }

        internal static HostDialog Alert(AlertArguments args) =>
            new HostDialog("alert", args.Title, args.Message, new[] { args.Accept, args.Cancel }, answer =>
            {
                if (answer == null || Is(answer, args.Cancel))
                    return () => args.SetResult(false);
                if (Is(answer, args.Accept))
                    return () => args.SetResult(true);
                throw NoSuchButton(answer);
            });

        internal static HostDialog ActionSheet(ActionSheetArguments args)
        {
            var buttons = new[] { args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()).Append(args.Cancel).Where(b => b != null).ToArray();
            return new HostDialog("actionsheet", args.Title, null, buttons, answer =>
            {
                if (answer == null)
                    return () => args.SetResult(args.Cancel);
                var button = buttons.FirstOrDefault(b => Is(answer, b)) ?? throw NoSuchButton(answer);
                return () => args.SetResult(button);
            });
        }

        internal static HostDialog Prompt(PromptArguments args) =>
            new HostDialog("prompt", args.Title, args.Message, new[] { args.Accept, args.Cancel }, answer =>
            {
                if (answer == null || answer == args.Cancel)
                    return () => args.SetResult(null);
                return () => args.SetResult(answer);
            });

        static bool Is(string answer, string button) => button != null && string.Equals(answer, button, StringComparison.OrdinalIgnoreCase);

        static ArgumentException NoSuchButton(string answer) => new ArgumentException($"No button \"{answer}\" in this dialog.");
    }
}
