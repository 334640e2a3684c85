// Typed envelopes and small value objects of the Obvino protocol.
namespace Obvino.Proto
{
    /// <summary>
    /// MessageType names the payload and MessageBytes holds its JSON; the two are not checked
    /// against each other.
    /// </summary>
    public class TypedMessage : ProtoBase
    {
        public string MessageType;
        public byte[] MessageBytes;

        public static TypedMessage Create(string messageType, ProtoBase message) => Create(messageType, message.GetByteArray());

        public static TypedMessage Create(string messageType, byte[] messageBytes) => new TypedMessage { MessageType = messageType, MessageBytes = messageBytes };

        public static TypedMessage Create(byte[] bytes) => Parse<TypedMessage>(bytes);

        /// <summary>
        /// Parses the bytes as T whatever MessageType says, so choosing the type is the caller's
        /// task.
        /// </summary>
        public T Create<T>() where T : ProtoBase => Parse<T>(MessageBytes);
    }

    public class TypedData : ProtoBase
    {
        public string DataType;
        public byte[] DataBytes;

        /// <summary>
        /// DataType is the runtime type's short name without namespace, for example "CryptoKey".
        /// </summary>
        public static TypedData Create(ProtoBase data) => new TypedData { DataType = data.GetType().Name, DataBytes = data.GetByteArray() };

        public static TypedData Create(string base64) => Parse<TypedData>(base64);
    }

    public class StringObject : ProtoBase
    {
        /// <summary>
        /// A new StringObject() serializes with a null Value; the client example sends one as a
        /// body that carries only its message type.
        /// </summary>
        public string Value { get; set; }

        public static StringObject CreateWithString(string value) => new StringObject { Value = value };

        public static StringObject Create(byte[] bytes) => Parse<StringObject>(bytes);
    }

    public class BytesObject : ProtoBase
    {
        public byte[] Bytes;
    }
}
