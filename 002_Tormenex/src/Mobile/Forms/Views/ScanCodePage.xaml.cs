/*
 * Popup page that scans only QR codes with the ZXing view, and routes the back button and the
 * overlay's flash button to commands on its ScanCodePageViewModel binding context.
 */
using System;
using Tormenex.Mobile.Forms.ViewModels;
using Rg.Plugins.Popup.Pages;
using ZXing.Mobile;

namespace Tormenex.Mobile.Forms.Views
{
	public partial class ScanCodePage : PopupPage
	{
		public ScanCodePage()
		{
			InitializeComponent();

			ZXingScannerView.Options = new MobileBarcodeScanningOptions
			{
				PossibleFormats = new System.Collections.Generic.List<ZXing.BarcodeFormat>
				{
					ZXing.BarcodeFormat.QR_CODE
				}
			};
		}

		/// <summary>
		/// Running the cancel command and returning true keeps the popup from closing on its own.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			((ScanCodePageViewModel)BindingContext).CancelCommand.Execute();

			// Return true to Cancel Pop
			return true;
		}

		void ZXingDefaultOverlay_FlashButtonClicked(Xamarin.Forms.Button sender, EventArgs e)
		{
			((ScanCodePageViewModel)BindingContext).ToggleFlashlightCommand.Execute();
		}
	}
}
