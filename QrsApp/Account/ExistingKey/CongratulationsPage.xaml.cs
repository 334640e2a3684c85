/*
 * Shows a completion screen whose Continue button prepares the main pages and then makes the main
 * app page the new navigation root, leaving no earlier page to go back to.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace QrsApp.Account.ExistingKey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CongratulationsPage : QrsScrollPage
    {
        public String MessageText { get; set; }

        public CongratulationsPage ()
        {
			InitializeComponent ();
        }

        async void Continue_Clicked(object sender, EventArgs e)
        {
            App.PrepareMainPages();
            await GoToNewRootAsync(App.MainAppPage);
        }
    }
}
