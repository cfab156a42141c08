/*
 * Xamarin.Forms grid screen whose two person lists both pass a tapped PersonListItem to the bound
 * view model's StartPeopleMatchingCommand. The selection is then cleared.
 */
using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Controls.GameSceneScreens {
	public partial class PeopleScreen : Grid {
		
		public PeopleScreen () {
			InitializeComponent ();
		}

		private void AnonymousPeopleListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (!(e.SelectedItem is Tormenex.Mobile.Forms.Services.GameLogic.PersonListItem item))
				return;

			((ViewModels.PeopleScreenViewModel)this.BindingContext).StartPeopleMatchingCommand.Execute(item);
			// Clearing the selection lets the same row be tapped again. It also raises
			// ItemSelected with a null item, which the type check above turns into an early
			// return.
			AnonymousPeopleListView.SelectedItem = null;
		}

		private void IdentifiedPeopleListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (!(e.SelectedItem is Tormenex.Mobile.Forms.Services.GameLogic.PersonListItem item))
				return;

			((ViewModels.PeopleScreenViewModel)this.BindingContext).StartPeopleMatchingCommand.Execute(item);
			IdentifiedPeopleListView.SelectedItem = null;
		}
	}
}
