/*
 * Base page for the app's screens that exposes the running App and its context. It also shares
 * helpers for input validation, error alerts and root navigation. Validators trim each input in
 * place and mark failures through SetError; none of them clears an earlier error, which is left to
 * SetValid.
 */
using Zenvafen.MobileClient.Context;
using QrsApp.Controls;
using QrsApp.MobileDevice;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QrsApp
{
    public class QrsPageBase : ContentPage
    {
        public App App { get => ((App)App.Current); }
        public string AppVersion => "v1";
        public ZenvafenAppContext Context => this.App.QrsAppContext;

        [Conditional("DEBUG")]
        public void LogDebug(string message)
        {
        }

        public bool IsDebug { get => false; }

        public void SetError(TextInputBase textEdit, string errorText)
        {
            textEdit.ErrorText = errorText;
            textEdit.HasError = true;
        }
        public void SetValid(TextInputBase textEdit)
        {
            textEdit.ErrorText = "";
            textEdit.HasError = false;
        }
        public void Trim(TextInputBase textEdit)
        {
            textEdit.Text = textEdit.Text?.Trim() ?? string.Empty;
        }

        /// <summary>
        /// Matching is checked before length, so a mismatch marks password2 and skips the length
        /// check, e.g. "abcdefgh" vs "abcdefgx".
        /// </summary>
        public bool IsValidPassword(TextInputBase password1, TextInputBase password2)
        {
            Trim(password1);
            Trim(password2);
            if (password1.Text != password2.Text)
            {
                SetError(password2, "passwords do not match");
                return false;
            }
            return IsValidPassword(password1);
        }
        public bool IsValidPassword(TextInputBase password1)
        {
            Trim(password1);
            // Trim has just set Text to a non-null string, so Length does not see null.
            if (password1.Text.Length < 8)
            {
                SetError(password1, "must be at least 8 characters");
                return false;
            }
            return true;
        }

        public bool IsValidKeyName(TextInputBase keyName)
        {
            Trim(keyName);
            if (keyName.Text.Length < 1)
            {
                SetError(keyName, "Key Name is required");
                return false;
            }
            // Exactly 100 characters passes; 101 fails with the count shown in the message.
            if (keyName.Text.Length > 100)
            {
                SetError(keyName, string.Format("must be < 100 characters ({0})", keyName.Text.Length));
                return false;
            }
            return true;
        }

        public void ShowError(string message)
        {
            // Marshals to the main thread so it can be called from background work; the alert is
            // not awaited.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert("ERROR", message, "OK");
            });
        }

        public async Task GoToNewRootAsync(Page newRootPage)
        {
            // Inserting below the current bottom page and then popping to root leaves newRootPage
            // as the only page in the stack.
            Navigation.InsertPageBefore(newRootPage, Navigation.NavigationStack.First());
            await Navigation.PopToRootAsync();
        }
    }
}
