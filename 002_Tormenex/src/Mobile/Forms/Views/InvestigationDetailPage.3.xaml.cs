using Prism.Navigation;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tormenex.Mobile.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvestigationDetailPage : ContentPage
    {
        public InvestigationDetailPage()
        {
            InitializeComponent();
        }

        private DataTemplate CreateChapterTemplate()
        {
            // The factory runs once per chapter item, so each chapter gets its own labels and
            // scene layout.
            return new DataTemplate(() =>
            {
                var chapterLayout = new StackLayout { Spacing = 0 };

                var nameLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold
                };
                nameLabel.SetBinding(Label.TextProperty, nameof(ChapterListItem.Name));
                chapterLayout.Children.Add(nameLabel);

                var summaryLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.White
                };
                summaryLabel.SetBinding(Label.TextProperty, nameof(ChapterListItem.Summary));
                // The summary's visibility follows the same Summary value through the converter
                // stored under this key.
                summaryLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding(nameof(ChapterListItem.Summary), converter: FindConverter("StringIsNullOrWhiteSpaceToFalse")));
                chapterLayout.Children.Add(summaryLabel);

                var scenesLayout = new StackLayout { Margin = new Thickness(0, 20, 0, 0) };
                scenesLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ChapterListItem.Scenes), BindingMode.OneWay);
                BindableLayout.SetItemTemplate(scenesLayout, CreateSceneTemplate());
                chapterLayout.Children.Add(scenesLayout);

                return chapterLayout;
            });
        }

        /// <summary>
        /// Page resources are searched before application resources. The first key found ends the
        /// search, so a page entry that is not a converter yields null even if the application
        /// holds a converter under the same key. Returns null when neither dictionary has the key.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as IValueConverter;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as IValueConverter;
            }

            return null;
        }
    }
}
