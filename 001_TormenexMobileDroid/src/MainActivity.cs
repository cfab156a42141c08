/*
 * Hosts the Forms app on Android: it initializes Xamarin.Essentials and then Xamarin.Forms, and
 * loads App with a platform initializer. That initializer's NFC service is started on resume and
 * released on pause.
 */
using Android.OS;
using Tormenex.Mobile.Forms;
using Xamarin.Forms.Platform.Android;

namespace Tormenex.Mobile.Droid
{
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Kept in a field so OnResume and OnPause reach the very NfcService instance that the
        /// container hands out.
        /// </summary>
        private readonly AndroidInitializer _platformInitializer = new AndroidInitializer();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App(_platformInitializer));
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Reader mode needs a resumed activity.
            _platformInitializer.NfcService.Initialize();
        }

        protected override void OnPause()
        {
            _platformInitializer.NfcService.Release();

            base.OnPause();
        }
    }
}
