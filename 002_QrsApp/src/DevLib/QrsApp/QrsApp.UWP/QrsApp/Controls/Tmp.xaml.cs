using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace QrsApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tmp : ContentView
    {
        public Tmp()
        {
            InitializeComponent();
        }
}
}
