// Stand-in for DevExpress.XamarinForms (not the real package): Initializer, ThemeManager, TextEdit and PasswordEdit.
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
    public static class Initializer
    {
        public static void Init() { }
    }

    public class TextEdit : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextEdit), null, BindingMode.TwoWay);

        public string Text { get => Get<string>(); set => Set(value); }
        public string LabelText { get => Get<string>(); set => Set(value); }
        public string ErrorText { get => Get<string>(); set => Set(value); }
        public bool HasError { get => Get<bool>(); set => Set(value); }
        public bool IsReadOnly { get => Get<bool>(); set => Set(value); }
        public bool IsLabelFloating { get => Get<bool>(); set => Set(value); }
        public Keyboard Keyboard { get => Get<Keyboard>(); set => Set(value); }
        public double LabelFontSize { get => Get<double>(); set => Set(value); }
        public double BottomTextFontSize { get => Get<double>(); set => Set(value); }
        public double BoxHeight { get => Get<double>(); set => Set(value); }
    }

    public class PasswordEdit : TextEdit { }
}

namespace DevExpress.XamarinForms.Core.Themes
{
    public static class ThemeManager
    {
        public static string ThemeName { get; set; }
    }
}
