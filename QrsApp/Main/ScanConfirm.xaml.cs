/*
 * Drives the confirmation step for a scanned QR key command, using the shared
 * Context.QrCommandFlow as its state. DownloadStarting clears the previous request and shows a
 * loading message. DownloadCompleted or DownloadCompletedWithError follows: on success it either
 * shows an error or fills the command data view for the "wrapkey" or "unwrapkey" command and
 * reveals the Yes/No buttons. Yes runs PerformCommand, which builds the wrap or unwrap response
 * through Context and sends it back. No leaves without sending anything.
 */
using QrsApp.Controls;
using QrsApp.Data;
using Obvino.Models.Data;
using Obvino.Models.Http;
using Obvino.Proto;
using Obvino.Proto.Zenvafen;
using Obvino.Proto.Zenvafen.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanConfirmPage : QrsScrollPage
    {
        public ScanConfirmPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // An error already recorded in the flow when the page appears is shown on the main
            // thread and the app returns to the main page; the alert is not awaited, so navigation
            // is requested right after it is displayed.
            var err = Context.QrCommandFlow.ErrorMessage;
            if (!string.IsNullOrWhiteSpace(err))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("ERROR", err, "OK");
                    App.GotoMainPage();
                });
            }
        }

        async void No_Clicked(object sender, EventArgs e)
        {
            App.GotoMainPage();
        }

        async void Yes_Clicked(object sender, EventArgs e)
        {
            // Any exception keeps the user on this page with the error shown; a BouncyCastle
            // cipher-text failure gets a message pointing at the master key.
            try
            {
                await PerformCommand();
            }
            catch (Org.BouncyCastle.Crypto.InvalidCipherTextException ex)
            {
                ShowError("Error while performing a cryptographic operation - may be caused by decrypting with the wrong Master Key. Original error is: " + ex.Message);
                return;
            }
            catch (Exception ex)
            {
                ShowError(ex.Message ?? "");
                return;
            }

            // Also reached when PerformCommand showed an unsuccessful send result, because that
            // path returns normally instead of throwing.
            App.GotoMainPage();
        }

        async Task PerformCommand()
        {
            // Each branch builds the response locally and then sends it; a non-success reply is
            // shown and ends the method without throwing. An unsupported cmd throws, and
            // Yes_Clicked catches it.
            var qrCommand = Context.QrCommandFlow.QrCommand;
            switch (qrCommand.Cmd)
            {
                case "wrapkey":
                    var wrapKeyResponse = Context.WrapKey();
                    var wrapKeyInitResponse = await Context.QrCommandSendResponseAsync(wrapKeyResponse);
                    if (!wrapKeyInitResponse.IsSuccess())
                    {
                        ShowError(wrapKeyInitResponse.Message);
                        return;
                    }

                    break;
                case "unwrapkey":
                    var unwrapKeyResponse = Context.UnwrapKey();
                    var unwrapKeyInitResponse = await Context.QrCommandSendResponseAsync(unwrapKeyResponse);
                    if (!unwrapKeyInitResponse.IsSuccess())
                    {
                        ShowError(unwrapKeyInitResponse.Message);
                        return;
                    }

                    break;
                default:
                    throw new ApplicationException("QR code contains unsupported cmd='" + qrCommand.Cmd + "'");
            }
        }

        public void DownloadCompletedWithError()
        {
            // Ends the loading state and leaves without showing any message.
            IsLoading = false;
            App.GotoMainPage();
        }

        public void DownloadCompleted()
        {
            IsLoading = false;
            // An error recorded in the flow takes precedence over the command dispatch, so no
            // command data is shown in that case.
            if (Context.QrCommandFlow.HasError())
            {
                DisplayErrorMessage();
                return;
            }

            var qrCommand = Context.QrCommandFlow.QrCommand;
            switch (qrCommand.Cmd)
            {
                case "wrapkey":
                    DisplayWrapRequestData();
                    break;
                case "unwrapkey":
                    DisplayUnwrapRequestData();
                    break;
                default:
                    // Unlike PerformCommand, nothing here catches this, so it propagates to
                    // whoever reported the completed download.
                    throw new ApplicationException("QR code contains unsupported cmd='" + qrCommand.Cmd + "'");
            }
        }

        public void ShowButtons()
        {
            btnYes.IsVisible = true;
            btnNo.IsVisible = true;
        }

        public void HideButtons()
        {
            btnYes.IsVisible = false;
            btnNo.IsVisible = false;
        }

        public void DisplayErrorMessage()
        {
            // Only the word ERROR is shown, and the buttons are hidden so the failed request
            // cannot be confirmed.
            var str = new FormattedString();
            str.Spans.Add(new Span { Text = "ERROR", });
            lblMessage.FormattedText = str;
            lblMessage.IsVisible = true;
            HideButtons();
        }

        void AddAssociatedData(List<CommandDataItem> commandData, AssociatedData associatedData)
        {
            // Copies the pairs in their existing order; an empty item collection adds no rows.
            foreach (var associatedDataItem in associatedData.AssociatedDataItems)
            {
                var commandDataItem = new CommandDataItem();
                commandDataItem.Key = associatedDataItem.Key;
                commandDataItem.Value = associatedDataItem.Value;
                commandData.Add(commandDataItem);
            }
        }

        void AddTunnelServer(List<CommandDataItem> commandData)
        {
            var commandDataItem = new CommandDataItem();
            commandDataItem.Key = "Tunnel Server";
            // The first row shows the server the command goes through, taken from the blind
            // client's base URL.
            commandDataItem.Value = Context.BlindClient.BaseUrl;
            commandData.Add(commandDataItem);
        }

        public void DisplayUnwrapRequestData()
        {
            // Rows appear in this order: tunnel server, operation description, then the associated
            // data. The "Please Confirm" text is set but the label stays hidden.
            var associatedData = Context.QrCommandFlow.AssociatedData;
            var commandData = new List<CommandDataItem>();
            AddTunnelServer(commandData);
            commandData.Add(new CommandDataItem() { Key = "Key Operation", Value = "UNWRAP (to READ/WRITE your DATA)" });
            AddAssociatedData(commandData, associatedData);
            ctrCommandDataView.CommandDataItems = commandData;
            var str = new FormattedString();
            str.Spans.Add(new Span { Text = "Please Confirm", });
            lblMessage.FormattedText = str;
            lblMessage.IsVisible = false;
            ShowButtons();
        }

        public void DisplayWrapRequestData()
        {
            // Same layout as the unwrap view; only the operation description differs.
            var associatedData = Context.QrCommandFlow.AssociatedData;
            var commandData = new List<CommandDataItem>();
            AddTunnelServer(commandData);
            commandData.Add(new CommandDataItem() { Key = "Key Operation", Value = "WRAP (to STORE your DEK key)" });
            AddAssociatedData(commandData, associatedData);
            ctrCommandDataView.CommandDataItems = commandData;
            var str = new FormattedString();
            str.Spans.Add(new Span { Text = "Please Confirm", });
            lblMessage.FormattedText = str;
            lblMessage.IsVisible = false;
            ShowButtons();
        }

        public void DownloadStarting()
        {
            // Clearing the flow first makes the following DownloadCompleted see only the new
            // request's data or error.
            Context.QrCommandFlow.ClearRequest();
            lblMessage.Text = "Loading...";
            lblMessage.IsVisible = true;
            IsLoading = true;
        }
    }
}
