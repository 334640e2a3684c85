/*
 * Subtitle view that exposes a bindable Title string, which defaults to null.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class SubTitleView : ContentView
    {

        /// <summary>
        /// Registered under the name "Title" with this view as owner, so XAML bindings can target
        /// it; the property below only wraps this field.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
          BindableProperty.Create("Title", typeof(string), typeof(SubTitleView), null);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public SubTitleView()
        {
            InitializeComponent();
        }
    }
}
