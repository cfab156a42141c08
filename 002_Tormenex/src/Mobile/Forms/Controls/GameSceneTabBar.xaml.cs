/*
 * A tab-bar grid that turns tapped tab parameters into an integer selected index and reports each
 * change through both an event and a bindable command. Taps flow from TabItemTappedCommand into
 * SelectedIndex, and the bindable property's change callback then raises the notifications.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tormenex.Mobile.Forms.Controls
{
    public partial class GameSceneTabBar : Grid
    {
		/// <summary>
		/// The default of -1 means no tab is selected. The callback runs only when the stored value
		/// actually changes, so setting the same index again raises nothing.
		/// </summary>
		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(GameSceneTabBar), -1, BindingMode.OneWay, null, (BindableObject sender, object oldVal, object newVal) => {
			((GameSceneTabBar)sender).OnSelectedIndexChanged();
		});
		public static readonly BindableProperty SelectedIndexChangedCommandProperty = BindableProperty.Create("SelectedIndexChangedCommand", typeof(ICommand), typeof(GameSceneTabBar), null);

        public event EventHandler<int> SelectedIndexChanged;

        // Not woven: the property-changed callback alone calls OnSelectedIndexChanged.
        [PropertyChanged.DoNotNotify]
        public int SelectedIndex
        {
            get { return (int) GetValue(SelectedIndexProperty); }
            set
            {
                if (SelectedIndex == value) return;

                SetValue(SelectedIndexProperty, value);

                OnPropertyChanged(nameof(SelectedIndex));
            }
        }

        public ICommand SelectedIndexChangedCommand
        {
            get { return (ICommand) GetValue(SelectedIndexChangedCommandProperty); }
            set
            {
                if (Equals(SelectedIndexChangedCommand, value)) return;

                SetValue(SelectedIndexChangedCommandProperty, value);
                OnPropertyChanged(nameof(SelectedIndexChangedCommand));
            }
        }

        /// <summary>
        /// Each read of this property returns a new Command instance.
        /// </summary>
        public ICommand TabItemTappedCommand => new Command(TabItemTapped);

        public GameSceneTabBar()
        {
            InitializeComponent();
        }

        private void TabItemTapped(object parameter)
        {
            // Tab parameters arrive as strings such as "2". Parameters that are not strings or not
            // numeric are ignored.
            if (parameter is string stringValue && int.TryParse(stringValue, out int value))
            {
                SelectedIndex = value;
            }
        }

        private void OnSelectedIndexChanged()
        {
            // The event is raised before the command, and the command runs only if CanExecute
            // accepts the new index.
            SelectedIndexChanged?.Invoke(this, SelectedIndex);
            if (SelectedIndexChangedCommand != null && SelectedIndexChangedCommand.CanExecute(SelectedIndex))
            {
                SelectedIndexChangedCommand.Execute(SelectedIndex);
            }
        }
    }
}
