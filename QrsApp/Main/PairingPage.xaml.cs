/*
 * A scroll page with two click handlers: Continue makes the app's PairingConfirmPage the main
 * page, and Cancel goes back through App.GotoMainPage; neither handler awaits anything.
 */
#pragma warning disable
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Main {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PairingPage : QrsScrollPage {
        public PairingPage() {
            InitializeComponent();
        }
        async void Continue_Clicked(object sender, EventArgs e) {
            this.App.MainPage = this.App.PairingConfirmPage;
        }
        async void Cancel_Clicked(object sender, EventArgs e) {
            this.App.GotoMainPage();
        }
    }
}
