/*
 * Connects the page's video element to its view model: when a binding context arrives, it gives
 * the view model play and stop callbacks, and outside iOS it keeps the media element out of the
 * layout except while playing.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Tormenex.Mobile.Forms.ViewModels;
using Xamarin.Essentials;

namespace Tormenex.Mobile.Forms.Views
{
    public partial class MainPage
    {
        MainPageViewModel _viewModel;
        public MainPage()
        {
            InitializeComponent();
            // Outside iOS the element starts detached; PlayVideo puts it back in before playing.
            if (DeviceInfo.Platform != DevicePlatform.iOS)
                Root.Children.Remove(MediaElement);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The context must be a MainPageViewModel; any other type leaves _viewModel null.
            _viewModel = BindingContext as MainPageViewModel;
          
            _viewModel.PlayVideo = async () =>
            {
                try
                {
                    if (DeviceInfo.Platform != DevicePlatform.iOS)
                        Root.Children.Insert(1, MediaElement);
                    
                    MediaElement.Play();
                }
                catch (Exception ex)
                {
                    // Playback errors are reported to App Center instead of escaping the callback.
                    Crashes.TrackError(ex);
                }
            };

            _viewModel.StopVideo = () =>
            {
                try
                {
                    // Playback is stopped before the element leaves the layout.
                    MediaElement.Stop();
                    if (DeviceInfo.Platform != DevicePlatform.iOS)
                        Root.Children.Remove(MediaElement);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            };
        }
    }
}
