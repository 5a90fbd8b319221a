/*
 * Wraps a string re-encoded through the given encoding, together with that encoding and a media
 * type, as read-only values.
 */
using System.Text;

namespace WindowsSyranexInstaller.src.com.SyriNia.Analytics
{
    class StringContent
    {
        public string Content { get; }

        public Encoding Encoding { get; }

        public string MediaType { get; }

        public StringContent(string content, Encoding encoding, string mediaType)
        {
            Encoding = encoding;
            // Encoding and then decoding the text means characters the encoding cannot represent
            // come back as whatever its fallback produces.
            byte[] bytes = encoding.GetBytes(content);
            Content = encoding.GetString(bytes, 0, bytes.Length);
            MediaType = mediaType;
        }
    }
}
