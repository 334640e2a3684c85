/*
 * Gives every message type one JSON form: GetByteArray serializes the runtime type, fields
 * included, to UTF-8, GetBase64String wraps that in base64, Parse reverses both, and TryParse maps
 * bad base64, bad JSON or null text to null.
 */
namespace Obvino.Proto
{
    using System;
    using System.Text.Json;

    /// <summary>
    /// Base of every serializable message: JSON bytes and base64.
    /// </summary>
    public class ProtoBase
    {
        /// <summary>
        /// Default, not web, options: names stay PascalCase and matching is case-sensitive.
        /// </summary>
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };

        public byte[] GetByteArray() => JsonSerializer.SerializeToUtf8Bytes(this, GetType(), JsonOptions);

        public string GetBase64String() => Convert.ToBase64String(GetByteArray());

        public static T Parse<T>(byte[] bytes) where T : ProtoBase => JsonSerializer.Deserialize<T>(bytes, JsonOptions);

        public static T Parse<T>(string base64) where T : ProtoBase => Parse<T>(Convert.FromBase64String(base64));

        public static T TryParse<T>(string base64) where T : ProtoBase
        {
            try
            {
                return Parse<T>(base64);
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is ArgumentNullException)
            {
                return null;
            }
        }
    }
}
