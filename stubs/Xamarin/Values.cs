// Stand-in for Xamarin.Forms (not the real package): value types, resources, styles, templates and XAML value providers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public struct Color
    {
        public static readonly Color Transparent = FromHex("#00FFFFFF"), Black = FromHex("#000000"), White = FromHex("#FFFFFF"),
            Red = FromHex("#FF0000"), Green = FromHex("#008000"), DarkGray = FromHex("#A9A9A9"), LightGreen = FromHex("#90EE90");

        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static Color FromHex(string hex)
        {
            // The length check counts the '#', so "#FF0000" (7 characters) gets alpha 255 and
            // "#00FFFFFF" (9 characters) keeps alpha 0. Xamarin.Forms also expands three- and
            // four-digit forms.
            var v = uint.Parse(hex.TrimStart('#'), NumberStyles.HexNumber) | (hex.Length < 9 ? 0xFF000000 : 0);
            return new Color((v >> 16 & 255) / 255.0, (v >> 8 & 255) / 255.0, (v & 255) / 255.0, (v >> 24) / 255.0);
        }
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize) { }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }
    }

    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false), Center = new LayoutOptions(LayoutAlignment.Center, false),
            End = new LayoutOptions(LayoutAlignment.End, false), Fill = new LayoutOptions(LayoutAlignment.Fill, false),
            CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true), EndAndExpand = new LayoutOptions(LayoutAlignment.End, true),
            FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto), Star = new GridLength(1, GridUnitType.Star);

        public GridLength(double value) : this(value, GridUnitType.Absolute) { }

        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class ImageSource
    {
        public string File { get; set; }

        public static implicit operator ImageSource(string file) => new ImageSource { File = file };
    }

    public class Keyboard
    {
        public static Keyboard Default { get; } = new Keyboard();
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
        public void Add(Style style) => this[style.TargetType.FullName] = style;
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void Apply(BindableObject target)
        {
            foreach (var setter in Setters)
            {
                target.SetValue(setter.Property, XamlLoader.Convert(setter.Value, setter.Property.ReturnType));
            }
        }
    }

    public class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public class ElementTemplate
    {
        // Builds the template's content; the argument is the templated parent (null for a DataTemplate).
        internal Func<Element, object> Load;
    }

    public class DataTemplate : ElementTemplate
    {
        public object CreateContent() => Load(null);
    }

    public class ControlTemplate : ElementTemplate { }

    interface IValueProvider
    {
        object ProvideValue();
    }

    [ContentProperty("Platforms")]
    public class OnPlatform<T> : IValueProvider
    {
        public IList<On> Platforms { get; } = new List<On>();

        /// <summary>
        /// If no platform matches, the result is null here. Xamarin.Forms falls back to the Default
        /// property.
        /// </summary>
        object IValueProvider.ProvideValue() => Platforms.FirstOrDefault(p => p.Platform.Contains(Device.RuntimePlatform))?.Value;
    }

    [ContentProperty("Value")]
    public class On
    {
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }

    public class AppThemeBinding : IValueProvider
    {
        public object Light { get; set; }
        public object Dark { get; set; }

        /// <summary>
        /// The value is picked once, when it is provided, and is always Light here. Xamarin.Forms
        /// updates it when the theme changes.
        /// </summary>
        object IValueProvider.ProvideValue() => Application.Current?.RequestedTheme == OSAppTheme.Dark ? Dark : Light;
    }
}
