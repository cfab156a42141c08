/*
 * Defines a Grid-based bar with three View-valued bindable properties for left, middle and right
 * content. Each property is registered with no default value, so it reads null until set. The CLR
 * setters skip assignments equal to the current value, and otherwise store the value and raise a
 * change notification by name.
 */
namespace Tormenex.Mobile.Forms.Controls
{
	using global::Xamarin.Forms;

	public partial class NavigationBar : Grid
    {
        /// <summary>
        /// Bindings and styles write through SetValue directly, which bypasses the wrapper's
        /// equality check and explicit notification.
        /// </summary>
        public static readonly BindableProperty LeftContentProperty =
            BindableProperty.Create(
                nameof(LeftContent),
                typeof(View),
                typeof(NavigationBar));

        public View LeftContent
        {
            get => (View)GetValue(LeftContentProperty);
            set
            {
                // Static object.Equals treats two nulls as equal, so assigning null to an empty
                // slot does nothing.
                if (Equals(LeftContent, value))
                    return;

                SetValue(LeftContentProperty, value);
                OnPropertyChanged(nameof(LeftContent));
            }
        }

        public static readonly BindableProperty MiddleContentProperty =
            BindableProperty.Create(
                nameof(MiddleContent),
                typeof(View),
                typeof(NavigationBar));

        public View MiddleContent
        {
            get => (View)GetValue(MiddleContentProperty);
            set
            {
                if (Equals(MiddleContent, value))
                    return;

                SetValue(MiddleContentProperty, value);
                OnPropertyChanged(nameof(MiddleContent));
            }
        }

        public static readonly BindableProperty RightContentProperty =
            BindableProperty.Create(
                nameof(RightContent),
                typeof(View),
                typeof(NavigationBar));

        public View RightContent
        {
            get => (View)GetValue(RightContentProperty);
            set
            {
                if (Equals(RightContent, value))
                    return;

                SetValue(RightContentProperty, value);
                OnPropertyChanged(nameof(RightContent));
            }
        }

        public NavigationBar()
        {
            // Loads the companion XAML markup for this control.
            InitializeComponent();
        }
    }
}
