/*
 * Lets the user type a QR code string instead of scanning one. Continue either clears the stored
 * string and returns to the navigation page, or stores a scheme-stripped string and switches to
 * the scan page.
 */
using QrsApp.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanInputPage : QrsScrollPage
    {
        public ScanInputPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The field is emptied each time the page appears, so no earlier input carries over.
            QrCodeString.Text = string.Empty;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        async void Continue_Clicked(object sender, EventArgs e)
        {
            var qrCodeString = QrCodeString.Text;
            if (string.IsNullOrWhiteSpace(qrCodeString))
            {
                // Empty or whitespace-only input resets the manual string and switches back to the
                // navigation page.
                Context.QrCommandFlow.ManualQrCodeString = string.Empty;
                App.MainPage = App.NavPage;
            }
            else
            {
                if (qrCodeString.StartsWith("qrid://"))
                {
                    qrCodeString = qrCodeString.Substring(7);
                }
                else if (qrCodeString.StartsWith("qrs://"))
                {
                    qrCodeString = qrCodeString.Substring(6);
                }

                Context.QrCommandFlow.ManualQrCodeString = qrCodeString;
                App.MainPage = App.ScanPage;
            }
        }
    }
}
