// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: loads the Application, shows it on the
// host screen, drives its start, sleep and resume from the activity lifecycle, and hands it the back button.
using Rg.Plugins.Popup.Services;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        bool _started;
        bool _asleep;

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            HostScreen.Attach(application, this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application != null && !_started)
            {
                _started = true;
                _application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_application != null && _asleep)
            {
                _asleep = false;
                _application.SendResume();
            }
            HostScreen.Show();
        }

        // The top popup takes the back button first (closed unless it handles it), then the top modal page
        // (popped unless it handles it), then the main page; unhandled, the activity's own back.
        public override void OnBackPressed()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            var modal = _application?.NavigationProxy.ModalStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                    _ = PopupNavigation.Instance.RemovePageAsync(popup);
            }
            else if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    _ = modal.Navigation.PopModalAsync();
            }
            else if (_application?.MainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (_application != null && _started && !_asleep)
            {
                _asleep = true;
                _application.SendSleep();
            }
        }
    }
}
