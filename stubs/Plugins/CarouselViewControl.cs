// Stand-in for CarouselView.FormsPlugin 5.2, which no registry here serves. It shows the item at Position of
// ItemsSource through ItemTemplate, with the item as BindingContext, builds that view again when ItemsSource or
// Position changes, and raises PositionSelected when Position changes. The look properties only hold their values.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum IndicatorsShape
    {
        Circle,
        Square
    }

    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0,
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).onPositionChanged((int)newValue));

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).showItem());

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        DataTemplate itemTemplate;
        /// <summary>
        /// ItemTemplate is a plain property here, so a binding cannot set it, unlike the plugin,
        /// where it is a bindable property.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set { itemTemplate = value; showItem(); }
        }

        /// <summary>
        /// These are plain properties in this stub, so bindings cannot set them, while the plugin
        /// declares them as bindable properties.
        /// </summary>
        public int InterPageSpacing { get; set; }
        public bool ShowArrows { get; set; }
        public bool ShowIndicators { get; set; }
        public IndicatorsShape IndicatorsShape { get; set; }
        public Color IndicatorsTintColor { get; set; }
        public Color CurrentPageIndicatorTintColor { get; set; }

        public event EventHandler<int> PositionSelected;

        void onPositionChanged(int position)
        {
            showItem();
            PositionSelected?.Invoke(this, position);
        }

        void showItem()
        {
            object item = ItemsSource?.Cast<object>().ElementAtOrDefault(Position);
            if (item == null || ItemTemplate == null)
            {
                Content = null;
                return;
            }
            var view = (View)ItemTemplate.CreateContent();
            view.BindingContext = item;
            Content = view;
        }
    }
}
