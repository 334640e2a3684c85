/*
 * Shows the current key name on a button and sends the user to the scan or actions pages: Scan
 * swaps the app's root page, while Actions pushes onto this page's navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : QrsScrollPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Shows a fixed label when there are no OrangeKeys, so the button never gets a null
            // text.
            this.SetKeyName(Context.OrangeKeys?.KeyName ?? "empty - no key");
            base.OnAppearing();
        }

        async void Scan_Clicked(object sender, EventArgs e)
        {
            this.App.PrepareLoginPages();
            // Assigning MainPage replaces the root rather than pushing, so ScanPage has no back
            // entry leading to this page.
            this.App.MainPage = this.App.ScanPage;
        }

        async void Actions_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(this.App.ActionsPage);
        }
        
        async void BtnKey_Clicked(object sender, EventArgs e)
        {
        }

        internal void SetKeyName(string keyName)
        {
            BtnKey.Text = keyName;
        }
    }
}
