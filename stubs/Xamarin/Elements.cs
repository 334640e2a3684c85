// Stand-in for Xamarin.Forms (not the real package): the element tree, views and layouts (no layout or rendering).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }

        public string Name { get; }
    }

    public class Element : BindableObject
    {
        Element parent;

        public Element Parent
        {
            get => parent;
            set
            {
                parent = value;
                InheritContext(value?.BindingContext);
            }
        }

        // The direct children as displayed.
        public virtual IEnumerable<Element> ChildElements => One(null);

        internal static IEnumerable<Element> One(Element e) => e == null ? new Element[0] : new[] { e };

        internal void Adopt<T>(ref T slot, T value) where T : Element
        {
            if (slot != null)
            {
                slot.Parent = null;
            }
            slot = value;
            if (value != null)
            {
                value.Parent = this;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var child in ChildElements)
            {
                child.InheritContext(BindingContext);
            }
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        Style style;

        public VisualElement()
        {
            // Only the application's resources are searched, and only once at construction.
            // Xamarin.Forms also finds implicit styles in ancestors' resources, and does so again
            // when the element's parent changes.
            if (Application.Current?.Resources.TryGetValue(GetType().FullName, out var implicitStyle) == true)
            {
                Style = (Style)implicitStyle;
            }
        }

        public bool IsVisible { get => Get<bool>(); set => Set(value); }
        public bool IsEnabled { get => Get<bool>(); set => Set(value); }
        public Color BackgroundColor { get => Get<Color>(); set => Set(value); }
        public double HeightRequest { get => Get<double>(); set => Set(value); }
        public double WidthRequest { get => Get<double>(); set => Set(value); }
        public double Scale { get => Get<double>(); set => Set(value); }
        public object Visual { get => Get<object>(); set => Set(value); }

        public Style Style
        {
            get => style;
            set
            {
                // Replacing or clearing the style leaves the old setters' values in place here. In
                // Xamarin.Forms the old style is unapplied first.
                style = value;
                value?.Apply(this);
            }
        }
    }

    public class View : VisualElement
    {
        public LayoutOptions HorizontalOptions { get => Get<LayoutOptions>(); set => Set(value); }
        public LayoutOptions VerticalOptions { get => Get<LayoutOptions>(); set => Set(value); }
        public Thickness Margin { get => Get<Thickness>(); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        /// <summary>
        /// This list holds only TapGestureRecognizer items, while the Xamarin.Forms list takes any
        /// IGestureRecognizer.
        /// </summary>
        public IList<TapGestureRecognizer> GestureRecognizers { get; } = new List<TapGestureRecognizer>();
    }

    public class ElementList<T> : Collection<T> where T : Element
    {
        readonly Element owner;

        internal ElementList(Element owner) { this.owner = owner; }

        public void Add(T view, Rectangle bounds, AbsoluteLayoutFlags flags)
        {
            view.SetValue(AbsoluteLayout.LayoutBoundsProperty, bounds);
            view.SetValue(AbsoluteLayout.LayoutFlagsProperty, flags);
            Add(view);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.Parent = owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                item.Parent = null;
            }
            base.ClearItems();
        }
    }

    [ContentProperty("Children")]
    public class Layout<T> : View where T : View
    {
        public Layout() { Children = new ElementList<T>(this); }

        public ElementList<T> Children { get; }
        public override IEnumerable<Element> ChildElements => Children;
    }

    public enum StackOrientation { Vertical, Horizontal }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get => Get<StackOrientation>(); set => Set(value); }
        public double Spacing { get => Get<double>(); set => Set(value); }
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int), typeof(Grid));
        public static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int), typeof(Grid));

        public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    }

    /// <summary>
    /// Only None and All exist here. Xamarin.Forms also defines per-axis and per-size proportional
    /// flags.
    /// </summary>
    [Flags]
    public enum AbsoluteLayoutFlags { None = 0, All = -1 }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.Create("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.Create("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout));
    }

    /// <summary>
    /// Only these two directions exist here. Xamarin.Forms also has ColumnReverse and RowReverse.
    /// </summary>
    public enum FlexDirection { Column, Row }

    public class FlexLayout : Layout<View>
    {
        public FlexDirection Direction { get => Get<FlexDirection>(); set => Set(value); }
    }

    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(BindableLayout), propertyChanged: Regenerate);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout), propertyChanged: Regenerate);

        /// <summary>
        /// Children are rebuilt only when ItemsSource or ItemTemplate is reassigned, so adding to
        /// or removing from an observable source changes nothing here. Xamarin.Forms follows
        /// collection-change notifications.
        /// </summary>
        static void Regenerate(BindableObject layout, object oldValue, object newValue)
        {
            var children = ((Layout<View>)layout).Children;
            var template = (DataTemplate)layout.GetValue(ItemTemplateProperty);
            children.Clear();
            foreach (var item in (IEnumerable)layout.GetValue(ItemsSourceProperty) ?? new object[0])
            {
                var view = (View)template?.CreateContent();
                if (view != null)
                {
                    view.BindingContext = item;
                    children.Add(view);
                }
            }
        }
    }

    [ContentProperty("Content")]
    public class ContentView : View
    {
        View content;
        Element templateRoot;
        ControlTemplate template;

        public View Content { get => content; set => Adopt(ref content, value); }

        public ControlTemplate ControlTemplate
        {
            get => template;
            set
            {
                template = value;
                Adopt(ref templateRoot, (Element)value?.Load(this));
            }
        }

        public override IEnumerable<Element> ChildElements => One(templateRoot ?? content);
    }

    public class Frame : ContentView
    {
        public Color BorderColor { get => Get<Color>(); set => Set(value); }
        public float CornerRadius { get => Get<float>(); set => Set(value); }
        public bool HasShadow { get => Get<bool>(); set => Set(value); }
        public bool IsClippedToBounds { get => Get<bool>(); set => Set(value); }
    }

    [ContentProperty("Content")]
    public class ScrollView : View
    {
        View content;

        public View Content { get => content; set => Adopt(ref content, value); }
        public override IEnumerable<Element> ChildElements => One(content);
    }

    public enum TextAlignment { Start, Center, End }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label),
            propertyChanged: (b, o, n) => { if (n != null) ((Label)b).FormattedText = null; });
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(Label),
            propertyChanged: (b, o, n) => { if (n != null) ((Label)b).Text = null; });

        public string Text { get => Get<string>(); set => Set(value); }
        public FormattedString FormattedText { get => Get<FormattedString>(); set => Set(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public double FontSize { get => Get<double>(); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
    }

    [ContentProperty("Spans")]
    public class FormattedString
    {
        public IList<Span> Spans { get; } = new List<Span>();

        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    public class Span
    {
        public string Text { get; set; }
    }

    public class Button : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get<Color>(); set => Set(value); }
        public double FontSize { get => Get<double>(); set => Set(value); }
        public ImageSource ImageSource { get => Get<ImageSource>(); set => Set(value); }
        public Color BorderColor { get => Get<Color>(); set => Set(value); }
        public int BorderRadius { get => Get<int>(); set => Set(value); }
        public double BorderWidth { get => Get<double>(); set => Set(value); }

        public event EventHandler Clicked;

        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class Entry : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Entry), null, BindingMode.TwoWay);

        public string Text { get => Get<string>(); set => Set(value); }
        public string Placeholder { get => Get<string>(); set => Set(value); }
        public Keyboard Keyboard { get => Get<Keyboard>(); set => Set(value); }
        public bool IsSpellCheckEnabled { get => Get<bool>(); set => Set(value); }
        public bool IsTextPredictionEnabled { get => Get<bool>(); set => Set(value); }
        public bool IsReadOnly { get => Get<bool>(); set => Set(value); }
    }

    public class BoxView : View
    {
        public Color Color { get => Get<Color>(); set => Set(value); }
    }

    public class CheckBox : View
    {
        public bool IsChecked { get => Get<bool>(); set => Set(value); }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get => Get<bool>(); set => Set(value); }
        public Color Color { get => Get<Color>(); set => Set(value); }
    }

    public class TapGestureRecognizer
    {
        public event EventHandler Tapped;

        public void SendTapped(View sender) => Tapped?.Invoke(sender, EventArgs.Empty);
    }
}
