/*
 * A Nancy response that sends a byte array as its body, with application/octet-stream as the
 * content type when none is given.
 */
using System.IO;
using Nancy;

namespace Jalreren.Core.Service.Extension
{
    public class ByteArrayResponse : Response
    {
        public ByteArrayResponse(byte[] body, string contentType = null)
        {
            ContentType = contentType ?? "application/octet-stream";

            // Nancy runs this delegate when it writes the body; the bytes go out with no length
            // prefix, and disposing the writer closes the stream.
            Contents = stream =>
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        writer.Write(body);
                    }
                };
        }
    }
}
