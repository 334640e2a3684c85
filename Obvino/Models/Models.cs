// Obvino data models: tunnel messages, QR texts, Zenvafen requests, account key tree, discovery configuration.
namespace Obvino.BlindApi.Models.BlindSession
{
    using Obvino.Proto;

    /// <summary>
    /// These tunnel bodies go over HTTP through ApiClient, whose options write their property names
    /// as camelCase JSON keys.
    /// </summary>
    public class MessageSendPollRequest : ProtoBase
    {
        public string Direction { get; set; }
        public string PubKey { get; set; }
        public string Message { get; set; }
        public int MessageNumber { get; set; }
        public int ExpectedResponseNumber { get; set; }
        public bool ExpectResponse { get; set; }
        public int PollingTimeout { get; set; }
    }

    public class MessageSendPollResponse : ProtoBase
    {
        public string Message { get; set; }
        public int MessageNumber { get; set; }
    }

    public class MessagePollRequest : ProtoBase
    {
        public string PubKey { get; set; }
        public int ExpectedNumber { get; set; }
    }

    public class MessagePollResponse : ProtoBase
    {
        public string Message { get; set; }
        public int MessageNumber { get; set; }
    }
}

namespace Obvino.Models.Data
{
    using System.Text.Json.Serialization;
    using Obvino.Proto;
    using Obvino.Proto.Crypto;

    /// <summary>QR text "qrs://" + base64 JSON; Create never throws.</summary>
    public class QrCommand : ProtoBase
    {
        public const string Prefix = "qrs://";

        /// <summary>
        /// Public fields rather than properties; ProtoBase.JsonOptions sets IncludeFields, so they
        /// are still serialized.
        /// </summary>
        public string Cmd;
        public string Server;
        public string ClientPub;
        public string SessionKey;

        /// <summary>
        /// Excluded from JSON, so ToQrString never writes it and parsed text cannot set it.
        /// </summary>
        [JsonIgnore]
        public string Error;

        [JsonIgnore]
        public bool IsValidCmd => string.IsNullOrEmpty(Error);

        public string ToQrString() => Prefix + GetBase64String();

        public static QrCommand Create(string text)
        {
            // Unlike QrBackupImage, the prefix is optional here: text without it is parsed whole
            // as base64. Null or non-base64 text makes TryParse return null instead of throwing.
            var qc = TryParse<QrCommand>(text != null && text.StartsWith(Prefix) ? text.Substring(Prefix.Length) : text);
            // All four fields must be non-empty; JSON that lacks, for example, SessionKey gives an
            // object whose only content is Error.
            if (string.IsNullOrEmpty(qc?.Cmd) || string.IsNullOrEmpty(qc.Server) || string.IsNullOrEmpty(qc.ClientPub) || string.IsNullOrEmpty(qc.SessionKey))
            {
                return new QrCommand { Error = "the text is not a QRS command (cmd, server, client key and session key)" };
            }

            // A parsed command returns with Error null, so IsValidCmd is true.
            return qc;
        }
    }

    /// <summary>QR text "qrs-backup:" + base64 JSON; other text gives an empty Key.</summary>
    public class QrBackupImage : ProtoBase
    {
        public const string Prefix = "qrs-backup:";

        public string Name;
        public string Key;

        /// <summary>
        /// Key is itself base64 of a PasswordEncryptedBytes JSON. A null or unreadable Key makes
        /// TryParse give null and the check false; Iterations is not checked.
        /// </summary>
        [JsonIgnore]
        public bool IsValidBackupImage => TryParse<PasswordEncryptedBytes>(Key) is { Salt: not null, Bytes: not null };

        public string ToQrString() => Prefix + GetBase64String();

        /// <summary>
        /// The prefix is required here; text without it, or with an unparsable rest, gives a new
        /// object whose Name and Key are null.
        /// </summary>
        public static QrBackupImage Create(string text) =>
            (text != null && text.StartsWith(Prefix) ? TryParse<QrBackupImage>(text.Substring(Prefix.Length)) : null) ?? new QrBackupImage();
    }
}

namespace Obvino.Proto.Zenvafen
{
    using System.Collections.Generic;

    /// <summary>
    /// A plain item, not a ProtoBase type, serialized only inside AssociatedData.
    /// </summary>
    public class AssociatedDataItem
    {
        public string Key;
        public string Value;
    }

    public class AssociatedData : ProtoBase
    {
        public string KekName;
        /// <summary>
        /// Starts as an empty list so items can be added at once, as the client example does before
        /// serializing.
        /// </summary>
        public List<AssociatedDataItem> AssociatedDataItems = new List<AssociatedDataItem>();

        /// <summary>
        /// Create and GetByteString are the two halves of one round trip: the object becomes UTF-8
        /// JSON bytes and is read back from them.
        /// </summary>
        public static AssociatedData Create(byte[] bytes) => Parse<AssociatedData>(bytes);

        public byte[] GetByteString() => GetByteArray();
    }
}

namespace Obvino.Proto.Zenvafen.Api
{
    using Obvino.Proto.Crypto;

    public class WrapKeyRequest : ProtoBase
    {
        public CryptoKey UnwrappedKey;
        /// <summary>
        /// Holds the AssociatedData JSON bytes; System.Text.Json writes a byte[] as a base64
        /// string.
        /// </summary>
        public byte[] AssociatedData;
    }

    public class WrapKeyResponse : ProtoBase
    {
        public SymEncryptedBytes WrappedKey;
        public byte[] AssociatedData;
    }

    public class UnwrapKeyRequest : ProtoBase
    {
        public SymEncryptedBytes WrappedKey;
        public byte[] AssociatedData;
    }

    public class UnwrapKeyResponse : ProtoBase
    {
        public CryptoKey UnwrappedKey;
    }

    public class PairingRequest : ProtoBase
    {
        public CryptoKey PubKey;
        public string KeyHashId;
        public string PairingCode;

        public static PairingRequest Create(CryptoKey pubKey, string keyHashId, string pairingCode) => new PairingRequest { PubKey = pubKey, KeyHashId = keyHashId, PairingCode = pairingCode };

        /// <summary>
        /// Unlike the other overload, this one parses the JSON bytes of an existing request.
        /// </summary>
        public static PairingRequest Create(byte[] bytes) => Parse<PairingRequest>(bytes);
    }

    public class KeySpec : ProtoBase
    {
        public string KeyAlgo;
    }
}

namespace Obvino.Proto.Discovery
{
    /// <summary>
    /// Not a ProtoBase type; it travels only nested inside ObvinoConfiguration.
    /// </summary>
    public class ZenvafenConfiguration
    {
        public string BlindServiceUri { get; set; }
    }

    public class ObvinoConfiguration : ProtoBase
    {
        public ZenvafenConfiguration ZenvafenConfiguration { get; set; }
    }
}

namespace Obvino.Models.KeyData
{
    using System.Collections.Generic;
    using Obvino.Proto;

    public class UserKey
    {
        public bool IsInsert;
        public string Id;
        public string KeyName;
        public string KeyColor;
        /// <summary>
        /// Lev is the depth in UserKeyTree, overwritten by AddChild.
        /// </summary>
        public int Lev;
        public string WrappedKey;
    }

    public class UserKeyNode
    {
        public UserKey UserKey;
        public TypedData KeyObject;
        public List<UserKeyNode> Children = new List<UserKeyNode>();
    }

    /// <summary>Account key tree: the first key added is the root, later ones are its children.</summary>
    public class UserKeyTree
    {
        public UserKeyNode Root;

        /// <summary>
        /// Add never nests deeper than one level: the first key becomes the root with the Lev it
        /// already had (0 by default), and each later key becomes a root child with the root's Lev
        /// plus one. Duplicate keys are not detected.
        /// </summary>
        public UserKeyNode Add(UserKey key)
        {
            var node = new UserKeyNode { UserKey = key };
            if (Root == null)
            {
                SetRoot(node);
            }
            else
            {
                AddChild(node, Root);
            }

            return node;
        }

        /// <summary>
        /// Only the child's own Lev is reset; Lev values further down its subtree keep their old
        /// numbers. The parent's UserKey must not be null.
        /// </summary>
        public void AddChild(UserKeyNode child, UserKeyNode parent)
        {
            child.UserKey.Lev = parent.UserKey.Lev + 1;
            parent.Children.Add(child);
        }

        public void SetRoot(UserKeyNode root)
        {
            // Replacing the root drops the old tree and changes no Lev values.
            Root = root;
        }
    }
}

namespace Obvino.MobileApi.Models.ExistingUser
{
    using Obvino.Proto;

    /// <summary>
    /// These types have no members, so each serializes as {}.
    /// </summary>
    public class GetParametersRequest : ProtoBase { }
    public class GetParametersResponse : ProtoBase { }
    public class GetEncryptedUserDataRequest : ProtoBase { }
    public class GetEncryptedUserDataResponse : ProtoBase { }
}

namespace Obvino.MobileApi.Models.NewUser
{
    using Obvino.Proto;

    /// <summary>
    /// No members here either; each step body serializes as {}.
    /// </summary>
    public class Step1Request : ProtoBase { }
    public class Step1Response : ProtoBase { }
    public class Step2Request : ProtoBase { }
    public class Step2Response : ProtoBase { }
    public class Step3Request : ProtoBase { }
    public class Step3Response : ProtoBase { }
    public class Step4Request : ProtoBase { }
    public class Step4Response : ProtoBase { }
}
