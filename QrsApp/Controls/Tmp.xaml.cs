/*
 * Xamarin.Forms content view whose layout is compiled from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tmp : ContentView
    {
        public Tmp()
        {
            // Builds the XAML-defined children; named XAML elements stay null until this runs.
            InitializeComponent();
        }
}
}
