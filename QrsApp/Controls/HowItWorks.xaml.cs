/*
 * Code-behind for a XAML-defined view whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HowItWorks : ContentView
    {
        public HowItWorks ()
        {
            // Builds the elements declared in the paired XAML, which do not exist before this
            // call.
            InitializeComponent();
        }
    }
}
