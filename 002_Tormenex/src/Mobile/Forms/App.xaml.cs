/*
 * Sets up the Prism application: RegisterTypes fills the Unity container with navigable pages and
 * shared services, and Prism then calls OnInitialized to set up exception tracking, global JSON
 * settings and the Akavache cache, and to open the startup page. The lifecycle hooks resolve the
 * same singletons again to drive them. On start and resume, authentication is resumed and the
 * local HTTP server is started. On sleep, the game scene is paused, the server is stopped and the
 * secure cache is flushed.
 */
using System.Reactive.Linq;
using Akavache;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism;
using Prism.Ioc;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services;
using Tormenex.Mobile.Forms.Services.EmbedIO;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.Converters;

namespace Tormenex.Mobile.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Prism.Unity.PrismApplication
    {
        /// <summary>
        /// The initializer is handed to the Prism base so a platform project can add its own
        /// registrations; the default null adds none.
        /// </summary>
        public App(IPlatformInitializer platformInitializer = null) : base(platformInitializer)
        {
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each page is registered under its class name, so the string "StartupPage" used in
            // OnInitialized resolves to Views.StartupPage.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<Views.StartupPage>();
            containerRegistry.RegisterForNavigation<Views.MainPage>();
            containerRegistry.RegisterForNavigation<Views.LoginPage>();
            containerRegistry.RegisterForNavigation<Views.InvestigationDetailPage>();
            containerRegistry.RegisterForNavigation<Views.GameScenePage>();
            containerRegistry.RegisterForNavigation<Views.GuestGameSessionPage>();
            containerRegistry.RegisterForNavigation<Views.WebViewPage>();
            containerRegistry.RegisterForNavigation<Views.ScanCodePage>();
            containerRegistry.RegisterForNavigation<Views.TextInputPage>();
            containerRegistry.RegisterForNavigation<Views.CommonDialogPage>();
            containerRegistry.RegisterForNavigation<Views.UnlockableObjectPasswordPage>();
            containerRegistry.RegisterForNavigation<Views.BodyPartPickerPage>();
            containerRegistry.RegisterForNavigation<Views.BodyPartAspectPickerPage>();
            containerRegistry.RegisterForNavigation<Views.ScenePositionMapPage>();
            containerRegistry.RegisterForNavigation<Views.MultiplayerServerInfoPage>();

            // One tracker, resolved both as itself (OnInitialized) and as IExceptionTracker.
            var appCenterService = new AppCenterService();
            containerRegistry.RegisterInstance(appCenterService);
            containerRegistry.RegisterInstance<IExceptionTracker>(appCenterService);
            // Singletons give one shared instance per container, so the lifecycle hooks below act
            // on the same objects the pages receive.
            containerRegistry.RegisterSingleton<IGameService, GameService>();
            containerRegistry.RegisterSingleton<Services.UserInvestigation.IUserInvestigationService, Services.UserInvestigation.SecureStorageUserInvestigationService>();
            containerRegistry.RegisterSingleton<UserAuthentication>();
            containerRegistry.RegisterSingleton<Services.TeamPlayerAuthentication.TeamPlayerAuthentication>();
            containerRegistry.RegisterSingleton<Services.InvestigationDataStore.InvestigationDataStore>();
            containerRegistry.RegisterSingleton<HttpServiceClient>();
            containerRegistry.RegisterSingleton<Services.FrontendPlayerAppService.FrontendPlayerAppServiceClient>();
            containerRegistry.RegisterSingleton<EmbedIOLocalHttpServer>();
            containerRegistry.RegisterSingleton<GameLogicWebSocketModule>();
            containerRegistry.RegisterSingleton<Services.EmbedIO.Tasks.InstallInvestigationPackageTask>();
            containerRegistry.RegisterSingleton<Services.EmbedIO.Tasks.StartSceneTask>();
            containerRegistry.RegisterSingleton<Services.Multiplayer.MultiplayerServer>();
            containerRegistry.RegisterSingleton<Services.Multiplayer.MultiplayerClient>();
            containerRegistry.RegisterSingleton<ModelConverter>();
            containerRegistry.RegisterSingleton<LocalFileIdToPath>();
        }

        protected override void OnInitialized()
        {
            // Loads the resources declared in App.xaml first, so the entry added further down
            // joins them rather than being replaced.
            InitializeComponent();

            // The tracker is set up before any other startup step.
            Container.Resolve<AppCenterService>().Initialize(
                "<appcenter-app-secret-1>",
                "<appcenter-app-secret-2>",
                Microsoft.AppCenter.LogLevel.Debug
            );

            // Applies to every JsonConvert call made without explicit settings: a property
            // UserName is written as "userName", output is unindented, and reference loops are
            // skipped instead of throwing.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                Formatting = Formatting.None
            };

            // Gives Akavache the application name before any cache is used, including the flush in
            // OnSleep.
            Registrations.Start(AppInfo.PackageName);

            // Adds the container's singleton as an app-wide resource under this key, so XAML can
            // refer to it by name.
            Resources.Add("LocalFileIdToPath", Container.Resolve<LocalFileIdToPath>());

            NavigationService.NavigateAsync("StartupPage");
        }

        protected override void OnStart()
        {
            base.OnStart();
            // A cold start goes through the same authentication path as a resume, but it does not
            // call ResumeScene.
            Container.Resolve<UserAuthentication>().OnResume();
            Container.Resolve<EmbedIOLocalHttpServer>().Start();
        }

        protected override void OnResume()
        {
            base.OnResume();
            Container.Resolve<UserAuthentication>().OnResume();
            Container.Resolve<IGameService>().ResumeScene();
            // The server is stopped in OnSleep, so each resume has to start it again.
            Container.Resolve<EmbedIOLocalHttpServer>().Start();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            Container.Resolve<UserAuthentication>().OnSleep();
            Container.Resolve<IGameService>().PauseScene();
            Container.Resolve<EmbedIOLocalHttpServer>().Stop();
            // Wait blocks until the flush completes, so the write finishes before the app goes to
            // sleep.
            BlobCache.Secure.Flush().Wait(); // persist current settings
        }
    }
}
