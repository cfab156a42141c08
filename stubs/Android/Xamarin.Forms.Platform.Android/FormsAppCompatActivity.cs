// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: loads the Application, shows it on the
// host screen and drives its start, sleep and resume from the activity lifecycle.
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
