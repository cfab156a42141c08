// Stand-in for Prism.Forms (Prism.Services): an action sheet button with the action run when it is pressed.
namespace Prism.Services
{
    public interface IActionSheetButton
    {
        string Text { get; }

        bool IsCancel { get; }

        bool IsDestroy { get; }

        void PressButton();
    }

    public class ActionSheetButton : IActionSheetButton
    {
        private readonly Action _action;

        protected ActionSheetButton(string text, Action action, bool isCancel, bool isDestroy)
        {
            Text = text;
            _action = action;
            IsCancel = isCancel;
            IsDestroy = isDestroy;
        }

        public string Text { get; }

        public bool IsCancel { get; }

        public bool IsDestroy { get; }

        public void PressButton() => _action?.Invoke();

        public static IActionSheetButton CreateCancelButton(string text, Action action)
            => new ActionSheetButton(text, action, true, false);

        public static IActionSheetButton CreateDestroyButton(string text, Action action)
            => new ActionSheetButton(text, action, false, true);
    }
}
