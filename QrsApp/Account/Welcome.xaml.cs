/*
 * Start screen with two paths: a new key, where the new-key pages are prepared and the password
 * page opens with a generated default key name, or an existing key, where the existing-key pages
 * are prepared and the backup scan page opens. Both pages are pushed without animation.
 */
using System;
using Obvino.Shared.Core;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace QrsApp.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : QrsScrollPage
    {
        public string AppVersion2 => AppVersion;


        public WelcomePage()
        {
            InitializeComponent();
        }

        private async void CreateNewAccount_Clicked(object sender, EventArgs e)
        {
            App.PrepareNewKeyPages();
            // The uppercased string from three random bytes becomes the name's suffix.
            var rand = CryptoUtils.GetRandomBytesToStringLength(3).ToUpper();
            // The default name is "MasterKey_", the local date as eight digits (year, month, day),
            // an underscore, then the random suffix.
            string defName = "MasterKey_" + DateTime.Now.ToString("yyyyMMdd") + "_" + rand;
            App.PasswordPage.SetKeyName(defName);
            await Navigation.PushAsync(App.PasswordPage, animated: false);
        }

        private async void UseExistingAccount_Clicked(object sender, EventArgs e)
        {
            App.PrepareExistingKeyPages();
            await Navigation.PushAsync(App.ExBackupScanPage, animated: false);
        }

        private async void RunTest_Clicked(object sender, EventArgs e)
        {

        }

        public async void Test_NewUserFlow()
        {
            throw new ApplicationException("not implemented");
        }



        /// <summary>
        /// The error alert is not awaited, so true comes back before the user closes it.
        /// </summary>
        public bool IsError<T>(Obvino.Models.Http.HttpResponseModel<T> response) where T : Obvino.Proto.ProtoBase
        {
            if (!response.IsSuccess())
            {
                DisplayAlert("ERROR", response.Message, "OK");
                return true;
            }
            return false;

        }
    }

}
