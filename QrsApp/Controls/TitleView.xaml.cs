/*
 * A XAML-compiled content view with a bindable Title that starts as null; the constructor builds
 * the view from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class TitleView : ContentView
    {

        public static readonly BindableProperty TitleProperty =
          BindableProperty.Create("Title", typeof(string), typeof(TitleView), null);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public TitleView()
        {
            InitializeComponent();
        }
    }
}
