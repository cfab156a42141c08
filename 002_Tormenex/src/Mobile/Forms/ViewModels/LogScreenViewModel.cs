/*
 * Feeds a web view with the game's log. On appearing it points the view at the local log viewer
 * page and at the investigation packages directory, subscribes to LogChangedEvent, loads the
 * grouped log entries from the game service and pushes them through SendMessageToWebViewHandler.
 * Each later LogChangedEvent reloads the entries on the main thread and pushes them again, until
 * OnDisappearing removes the subscription. Exceptions on these paths go to the exception tracker
 * and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Navigation;
using PropertyChanged;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.Services.InvestigationDataStore;
using Tormenex.Mobile.Forms.Services;
using Xamarin.Forms;
using IExceptionTracker = global::Tormenex.Mobile.Forms.Services.ExceptionTracker.IExceptionTracker;

namespace Tormenex.Mobile.Forms.ViewModels
{
	/// <summary>
	/// Fody's PropertyChanged weaver adds change notification to the auto-properties, so assigning
	/// LogSceneGroups or WebViewSource updates bound views.
	/// </summary>
	[AddINotifyPropertyChangedInterface]
	public class LogScreenViewModel : IGameSceneScreenViewModel, INotifyPropertyChanged
	{
		#region fields

		private readonly INavigationService _navigationService;
		private readonly IGameService _gameService;
		private readonly IEventAggregator _eventAggregator;
		private readonly Services.Multiplayer.MultiplayerServer _multiplayerServer;
		private readonly Prism.Services.IPageDialogService _pageDialogService;
		private readonly IResourceService _resourceService;
		private readonly InvestigationDataStore _investigationDataStore;
		private readonly IExceptionTracker _exceptionTracker;

		#endregion

		#region properties

		public List<LogSceneGroup> LogSceneGroups { get; set; }
		public string WebViewSource { get; set; }
		public string InvestigationAssetsDirectoryPath { get; set; }
		/// <summary>
		/// Set by the view, this hands the log groups to the web view; the task it returns is
		/// neither awaited nor read here.
		/// </summary>
		public Func<object, Task<string>> SendMessageToWebViewHandler { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region .ctors

		public LogScreenViewModel(
			INavigationService navigationService,
			IGameService gameService,
			IEventAggregator eventAggregator,
			Services.Multiplayer.MultiplayerServer multiplayerServer,
			Prism.Services.IPageDialogService pageDialogService,
			IResourceService resourceService,
			InvestigationDataStore investigationDataStore,
			IExceptionTracker exceptionTracker
		)
			: base()
		{
			_navigationService = navigationService;
			_gameService = gameService;
			_eventAggregator = eventAggregator;
			_multiplayerServer = multiplayerServer;
			_pageDialogService = pageDialogService;
			_resourceService = resourceService;
			_investigationDataStore = investigationDataStore;
			_exceptionTracker = exceptionTracker;
		}

		#endregion

		#region destructors

		#endregion

		#region methods

		/// <summary>
		/// Called by the screen as async void, so any exception after the first await can only be
		/// handled by the catch below.
		/// </summary>
		public async void OnAppearing()
		{
			try
			{
				InvestigationAssetsDirectoryPath = _investigationDataStore.GetInvestigationLocalPackagesDirectory();
				WebViewSource = $"{Constants.LocalWebViewUrl}#/logViewer";
				// The subscription is made before the first load, so a change published while
				// GetLogEntries runs still causes a reload.
				_eventAggregator.GetEvent<LogChangedEvent>().Subscribe(_gameService_LogChanged);
				LogSceneGroups = await _gameService.GetLogEntries();

				// If the view has not set the handler yet, the entries are stored in
				// LogSceneGroups but not sent.
				SendMessageToWebViewHandler?.Invoke(LogSceneGroups);
			}
			catch (Exception ex)
			{
				_exceptionTracker.TrackException(ex);
			}
		}

		public void OnDisappearing()
		{
			try
			{
				// Prism matches subscriptions by delegate, so the same method is passed here as in
				// OnAppearing.
				_eventAggregator.GetEvent<LogChangedEvent>().Unsubscribe(_gameService_LogChanged);
			}
			catch (Exception ex)
			{
				_exceptionTracker.TrackException(ex);
			}
		}

		private void _gameService_LogChanged()
		{
			// The event may arrive off the UI thread, and the reload both sets a bound property
			// and calls into the web view.
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					LogSceneGroups = await _gameService.GetLogEntries();

					SendMessageToWebViewHandler?.Invoke(LogSceneGroups);
				}
				catch (Exception ex)
				{
					_exceptionTracker.TrackException(ex);
				}
			});
		}

		#endregion
	}
}
