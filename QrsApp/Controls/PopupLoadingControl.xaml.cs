/*
 * Loading popup view that exposes a bindable Title string, which defaults to null.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class PopupLoadingControl : ContentView
    {
        /// <summary>
        /// The CLR Title property below only wraps GetValue and SetValue on this field, so a value
        /// set through binding and one set directly stay in step.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
          BindableProperty.Create("Title", typeof(string), typeof(PopupLoadingControl), null);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public PopupLoadingControl()
        {
            InitializeComponent();
        }
    }
}
