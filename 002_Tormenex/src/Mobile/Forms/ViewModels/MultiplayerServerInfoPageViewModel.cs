/*
 * Lists the addresses at which guests can open the device's web view. On each navigation to the
 * page it enumerates the network interfaces, skips loopback and unknown types, and adds one entry
 * per IPv4 non-loopback unicast address, holding the interface name, its description and a guest
 * URL. The entries replace InterfacesSource in one assignment. CloseCommand navigates back. A
 * failure is reported to App Center Crashes and shown in a French alert.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using PropertyChanged;
using Tormenex.Mobile.Forms.Navigation;
using Tormenex.Mobile.Forms.Services.Multiplayer;

namespace Tormenex.Mobile.Forms.ViewModels
{
	[AddINotifyPropertyChangedInterface]
	public class MultiplayerServerInfoPageViewModel : INavigationAware, INotifyPropertyChanged
	{
		#region fields

		private readonly INavigationService _navigationService;
		private readonly IPageDialogService _pageDialogService;

		#endregion

		#region properties

		public List<object> InterfacesSource { get; set; }
		public string QrCode { get; set; }
		public DelegateCommand CloseCommand { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region .ctors

		public MultiplayerServerInfoPageViewModel(
			INavigationService navigationService,
			IPageDialogService pageDialogService)
			: base()
		{
			_navigationService = navigationService;
			_pageDialogService = pageDialogService;
			CloseCommand = new DelegateCommand(Close);
		}

		#endregion

		#region destructors

		#endregion

		#region methods
		/// <summary>
		/// Runs as async void from the DelegateCommand, so nothing awaits the back navigation.
		/// </summary>
		private async void Close()
		{
			await _navigationService.GoBackAsync();
		}

		public class Input : NavigationData
		{
		}

		public void OnNavigatedFrom(INavigationParameters parameters)
		{
		}

		public void OnNavigatedTo(INavigationParameters parameters)
		{
			try
			{
				var excludedItfType = new[] { NetworkInterfaceType.Loopback, NetworkInterfaceType.Unknown };
				var itfs = NetworkInterface.GetAllNetworkInterfaces()
					.Where(o => excludedItfType.Contains(o.NetworkInterfaceType) == false);

				var interfaces = new List<object>();
				foreach (var itf in itfs)
				{
					// Only IPv4 addresses that are not loopback are kept, so an interface with two
					// such addresses gives two entries and one with none gives none.
					foreach (var addrInfo in itf.GetIPProperties().UnicastAddresses.Where(o => o.Address.AddressFamily == AddressFamily.InterNetwork).Where(o => !IPAddress.IsLoopback(o.Address)).ToList())
					{
						// Anonymous objects, which bindings read by the property names name,
						// description and url; the URL is Constants.WebViewUrl for that address
						// with "#/guestView" appended.
						interfaces.Add(new { name = itf.Name, description = itf.Description, url = $"{Constants.WebViewUrl(addrInfo.Address.ToString())}#/guestView" });
					}
				}
				// Assigned once after the loop, so the view is notified only once, with the whole
				// list.
				InterfacesSource = interfaces;
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				// The alert task is not awaited because OnNavigatedTo is synchronous.
				_pageDialogService.DisplayAlertAsync("Erreur", $"Une erreur est survenue : {ex.Message}", "OK");
			}
		}

		#endregion
	}
}
