/*
 * Shows one investigation's chapters, each with its scenes as photo cards, on a page whose XAML
 * supplies a ChaptersLayout and resources. The constructor gives ChaptersLayout a chapter template
 * built in code. Each chapter nests a second bindable layout over its Scenes, and
 * CreateSceneListItemView builds every scene card. Card taps and the hardware back button are
 * routed to commands on the page's InvestigationDetailPageViewModel, which must be the
 * BindingContext. Converters, styles and other resources are looked up first on the page and then
 * on the application.
 */
using FFImageLoading.Forms;
using Tormenex.Mobile.Forms.Services.GameLogic;
using Tormenex.Mobile.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Tormenex.Mobile.Forms.Views
{
    /// <summary>
    /// Page de détails d'une enquête
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvestigationDetailPage : ContentPage
    {
        /// <summary>
        /// Constructeur
        /// </summary>
        public InvestigationDetailPage()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates ChaptersLayout from the XAML;
            // before that the field is still null.
            BindableLayout.SetItemTemplate(ChaptersLayout, CreateChapterTemplate());
        }

        /// <summary>
        /// The back press is handed to the view model's NavigateBackCommand, and returning true
        /// stops the platform's default back navigation from also running. The cast requires the
        /// BindingContext to be an InvestigationDetailPageViewModel.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ((InvestigationDetailPageViewModel)BindingContext).NavigateBackCommand.Execute();
            return true;
        }

        private DataTemplate CreateChapterTemplate()
        {
            // The factory runs once per chapter item, so every chapter gets its own controls, and
            // the ChapterListItem becomes their binding context.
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
                // The Summary label is also hidden through the converter stored under
                // StringIsNullOrWhiteSpaceToFalse, so a chapter without a summary leaves no empty
                // line.
                summaryLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding(nameof(ChapterListItem.Summary), converter: FindConverter("StringIsNullOrWhiteSpaceToFalse")));
                chapterLayout.Children.Add(summaryLabel);

                var scenesLayout = new StackLayout { Margin = new Thickness(0, 20, 0, 0) };
                // The chapter's Scenes collection feeds a nested bindable layout, and each scene's
                // card comes from CreateSceneListItemView.
                scenesLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ChapterListItem.Scenes), BindingMode.OneWay);
                BindableLayout.SetItemTemplate(scenesLayout, CreateSceneTemplate());
                chapterLayout.Children.Add(scenesLayout);

                return chapterLayout;
            });
        }

        private DataTemplate CreateSceneTemplate()
        {
            // The method group is passed as the factory, so a fresh card is built for every scene.
            return new DataTemplate(CreateSceneListItemView);
        }

        /// <summary>
        /// Looks in the page's resources first and then in the application's. It returns null when
        /// the key is absent from both, or when the value found is not an IValueConverter.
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

        private object CreateSceneListItemView()
        {
            // The fixed height of 230 gives every card the same size. The zero padding lets the
            // photo reach the rounded edges, and the 30 bottom margin spaces the cards apart.
            var frame = new Frame
            {
                CornerRadius = 6f,
                Background = Brush.Transparent,
                HeightRequest = 230d,
                Margin = new Thickness(0, 0, 0, 30),
                Padding = new Thickness(0),
                HasShadow = false
            };

            // The grid has no row or column definitions, so every child shares one cell. Children
            // added later draw on top: photo, state strip, overlay, map button, then info row.
            var cardGrid = new Grid
            {
                BackgroundColor = new Color(0, 0, 0, 0.6)
            };

            var selectTap = new TapGestureRecognizer();
            // The binding source is the page, so the path reaches the page view model's command
            // rather than the scene item, which is the card's own binding context.
            selectTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectSceneCommand", source: this));
            // The path "." passes the whole scene item as the command parameter.
            selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            cardGrid.GestureRecognizers.Add(selectTap);

            var photo = new CachedImage
            {
                DownsampleToViewSize = true,
                Aspect = Aspect.AspectFill
            };
            // The stored PhotoFileId is turned into an image source by the LocalFileIdToPath
            // resource.
            photo.SetBinding(CachedImage.SourceProperty, new Binding("PhotoFileId", converter: (IValueConverter)FindStaticResource("LocalFileIdToPath")));
            cardGrid.Children.Add(photo);

            // The marker is a 5-unit strip at the card's left edge, painted in the scene's
            // StateColor.
            var stateMarker = new ContentView
            {
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 5d
            };
            stateMarker.SetBinding(VisualElement.BackgroundColorProperty, new Binding("StateColor"));
            cardGrid.Children.Add(stateMarker);

            // The overlay image is loaded from a bundled file name and is drawn above the photo
            // and the state strip.
            var overlay = new CachedImage
            {
                Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("scene_listitem_overlay.png"),
                DownsampleToViewSize = true,
                Aspect = Aspect.AspectFill
            };
            cardGrid.Children.Add(overlay);

            var mapButton = new ContentView
            {
                WidthRequest = 40d,
                HeightRequest = 40d,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            };
            // The map button's visibility is the result of the IsNullToFalse converter applied to
            // Latitude.
            mapButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Latitude", converter: (IValueConverter)FindStaticResource("IsNullToFalse")));

            var mapTap = new TapGestureRecognizer();
            // This follows the same pattern as the select tap, but it targets
            // OpenSceneMapPositionCommand. Because the map button is added after the photo, its
            // own gesture receives taps in the top-right corner.
            mapTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenSceneMapPositionCommand", source: this));
            mapTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            mapButton.GestureRecognizers.Add(mapTap);

            var mapIcon = new Label
            {
                Text = "\uF3C5",
                Style = (Style)FindStaticResource("FontAwesomeSolidLabelStyle"),
                TextColor = Color.White,
                FontSize = 20d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            mapButton.Content = mapIcon;
            cardGrid.Children.Add(mapButton);

            var infoGrid = new Grid
            {
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 8)
            };
            // The row has three columns: fixed 50-unit ones hold the state icon and the duration,
            // and the star column between them takes the remaining width for the name.
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition());
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var stateIcon = new Label
            {
                Style = (Style)FindStaticResource("FontAwesomeSolidLabelStyle"),
                FontSize = 20d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(stateIcon, 0);
            // The icon glyph and its colour both come from the scene item, so the icon changes
            // with the scene's state.
            stateIcon.SetBinding(Label.TextProperty, new Binding("StateIcon"));
            stateIcon.SetBinding(Label.TextColorProperty, new Binding("StateColor"));
            infoGrid.Children.Add(stateIcon);

            var nameStack = new StackLayout
            {
                Spacing = 0d,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(nameStack, 1);

            var nameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.White
            };
            // The name is displayed in upper case through the StringToUppercase converter.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name", converter: (IValueConverter)FindStaticResource("StringToUppercase")));
            nameStack.Children.Add(nameLabel);

            var stateLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            stateLabel.SetBinding(Label.TextProperty, new Binding("StateText"));
            stateLabel.SetBinding(Label.TextColorProperty, new Binding("StateColor"));
            nameStack.Children.Add(stateLabel);
            infoGrid.Children.Add(nameStack);

            var durationStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 5d
            };
            Grid.SetColumn(durationStack, 2);

            var durationIcon = new Label
            {
                Text = "\uF2F2",
                Style = (Style)FindStaticResource("FontAwesomeSolidLabelStyle"),
                TextColor = Color.White,
                FontSize = 20d,
                HorizontalOptions = LayoutOptions.Center
            };
            durationStack.Children.Add(durationIcon);

            var durationLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center
            };
            // The escaped colon follows TimeSpan custom format rules. A TimeSpan of 1 minute 5
            // seconds shows as 01:05, and 1 hour 2 minutes 3 seconds shows as 02:03 because hours
            // are not printed.
            durationLabel.SetBinding(Label.TextProperty, new Binding("Duration", stringFormat: "{0:mm\\:ss}"));
            durationStack.Children.Add(durationLabel);
            infoGrid.Children.Add(durationStack);

            cardGrid.Children.Add(infoGrid);
            frame.Content = cardGrid;
            return frame;
        }

        /// <summary>
        /// The value is returned uncast, and each caller casts it to the type it needs.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // Unlike FindConverter, there is no null fallback here: a key missing from the page
            // goes straight to the application dictionary's indexer.
            return Application.Current.Resources[key];
        }
    }
}
