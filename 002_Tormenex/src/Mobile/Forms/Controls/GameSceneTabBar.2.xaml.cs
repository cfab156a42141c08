namespace Tormenex.Mobile.Forms.Controls {
	using global::Xamarin.Forms;
	using global::System.Windows.Input;
	
	public partial class GameSceneTabBar : global::Xamarin.Forms.Grid {
		/// <summary>
		/// -1 means no tab is selected; the callback runs only when the stored index actually
		/// changes.
		/// </summary>
		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(GameSceneTabBar), -1, BindingMode.OneWay, null, (BindableObject sender, object oldVal, object newVal) => {
			((GameSceneTabBar)sender).OnSelectedIndexChanged();
		});
		public static readonly BindableProperty SelectedIndexChangedCommandProperty = BindableProperty.Create("SelectedIndexChangedCommand", typeof(ICommand), typeof(GameSceneTabBar), null);
	}
}
