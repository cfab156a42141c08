// Stand-in for Xamarin.Forms.Maps' Map: a map view with no map; it keeps its pins (one per ItemsSource item) and the region last moved to.
using System.Collections;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map), null,
                propertyChanged: (b, o, n) => ((Map)b).CreatePins());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map), null,
                propertyChanged: (b, o, n) => ((Map)b).CreatePins());

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        // The region last passed to MoveToRegion (no renderer moves it further).
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }

        // One pin per item, made from ItemTemplate with the item as its BindingContext.
        void CreatePins()
        {
            Pins.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var item in ItemsSource)
            {
                if (ItemTemplate.CreateContent() is Pin pin)
                {
                    pin.BindingContext = item;
                    Pins.Add(pin);
                }
            }
        }
    }
}
