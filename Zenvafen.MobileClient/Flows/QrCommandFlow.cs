/*
 * Tracks one QR command exchange. Init resets it with the scanned command, the app context fills
 * Payload, PairingRequest and ErrorMessage as polling goes on, and ParsePayload turns the payload
 * into a wrap or unwrap request according to the command name. HasPayload, HasPairing and HasError
 * let callers tell which outcome was reached.
 */
namespace Zenvafen.MobileClient.Flows
{
    using System.Text;
    using Obvino.Models.Data;
    using Obvino.Proto;
    using Obvino.Proto.Zenvafen;
    using Obvino.Proto.Zenvafen.Api;

    public class QrCommandFlow
    {
#pragma warning disable 649
        public QrCommand QrCommand;
        public string ManualQrCodeString;

        public string ErrorMessage;
        public TypedMessage Payload;
        public WrapKeyRequest WrapKeyRequest;
        public UnwrapKeyRequest UnwrapKeyRequest;
        public PairingRequest PairingRequest;
#pragma warning restore 649
        public AssociatedData AssociatedData { get; set; }

        /// <summary>
        /// ClearRequest runs first so that no request, payload or error from an earlier command
        /// survives; only here are QrCommand and ManualQrCodeString set.
        /// </summary>
        public void Init(QrCommand qrCommand)
        {
            ClearRequest();
            QrCommand = qrCommand;
            ManualQrCodeString = string.Empty;
        }

        public void ClearRequest()
        {
            ErrorMessage = string.Empty;
            Payload = null;
            WrapKeyRequest = null;
            UnwrapKeyRequest = null;
            PairingRequest = null;
            AssociatedData = null;
        }

        /// <summary>
        /// Reports only whether the associated data and the two requests are set, not what they
        /// contain.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("AssociatedData: ");
            sb.AppendLine(AssociatedData == null ? "null" : "NOT null");
            sb.Append("WrapKeyRequest: ");
            sb.AppendLine(WrapKeyRequest == null ? "null" : "NOT null");
            sb.Append("UnwrapKeyRequest: ");
            sb.AppendLine(UnwrapKeyRequest == null ? "null" : "NOT null");
            return sb.ToString();
        }

        public bool HasPayload() => Payload is not null;

        public bool HasPairing() => PairingRequest is not null;

        /// <summary>
        /// A message of only whitespace counts as no error, and ClearRequest sets an empty one.
        /// </summary>
        public bool HasError() => !string.IsNullOrWhiteSpace(ErrorMessage);

        /// <summary>
        /// Needs Payload and QrCommand set. The command name match is exact, and an unknown name
        /// sets ErrorMessage and leaves both requests null. kekName is used only for wrapkey, where
        /// it becomes the AssociatedData.KekName that WrapKey returns.
        /// </summary>
        public void ParsePayload(string kekName)
        {
            switch (QrCommand.Cmd) {
                case "wrapkey":
                    WrapKeyRequest = Payload.Create<WrapKeyRequest>();
                    AssociatedData = AssociatedData.Create(WrapKeyRequest.AssociatedData);
                    AssociatedData.KekName = kekName;
                    return;
                case "unwrapkey":
                    UnwrapKeyRequest = Payload.Create<UnwrapKeyRequest>();
                    AssociatedData = AssociatedData.Create(UnwrapKeyRequest.AssociatedData);
                    return;
                default:
                    ErrorMessage = "QR code contains unsupported cmd='" + QrCommand.Cmd + "'";
                    return;
            }
        }
    }
}
