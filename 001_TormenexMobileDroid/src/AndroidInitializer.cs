using Prism;
using Prism.Ioc;
using Tormenex.Mobile.Droid.Services;
using Tormenex.Mobile.Forms.Services;

namespace Tormenex.Mobile.Droid
{
    public class AndroidInitializer : IPlatformInitializer
    {
        // The one NfcService: the activity switches its reader mode on and off.
        public NfcService NfcService { get; } = new NfcService();

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance<INfcService>(NfcService);
            containerRegistry.Register<IResourceService, ResourceService>();
        }
    }
}
