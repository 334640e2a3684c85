/*
 * Test page that inherits the scroll layout, footer and loading overlay of QrsScrollPage and loads
 * its own XAML content.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestPage : QrsScrollPage
    {
        public TestPage()
        {
            InitializeComponent();
        }

        private async void Continue_Clicked(object sender, EventArgs e)
        {
        }
    }
}
