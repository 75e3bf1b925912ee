using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

using NorreTo.Messaging;
using NorreTo.Serialization.PortableBinary;

namespace NorreTo.Cloud
{
    /// <summary>
    /// Sends a request message to a service by HTTP POST and reads its response message. A message
    /// is, in the portable binary form, the header object, the body object and the signature of the
    /// body's bytes (null when unsigned); the header goes first and unsigned, so that the receiver
    /// can tell from it which key signs the body.
    /// </summary>
    public sealed class MessageClient
    {
        private const int MaxSignatureLength = 1024;

        private static readonly HttpClient HttpClient = new HttpClient();

        private readonly Uri _endpoint;

        /// <summary>
        /// The paths that requests name are taken relative to the endpoint.
        /// </summary>
        public MessageClient(Uri endpoint)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException(nameof(endpoint));
            }

            _endpoint = endpoint;
        }

        /// <summary>
        /// Posts the request to the path and fills the response header and body from the reply.
        /// With a signer factory, the request body is signed and the response body's signature is
        /// checked, each with a new signer. Throws <see cref="HttpRequestException"/> for a failed
        /// exchange or an unsuccessful status.
        /// </summary>
        public async Task SendAsync(string path, MessageHeader requestHeader, MessageBody requestBody, MessageHeader responseHeader, MessageBody responseBody, IMessageSignerFactory signerFactory = null, CancellationToken cancellationToken = default)
        {
            var request = new MemoryStream();
            using (var signer = signerFactory?.CreateInstance())
            {
                WriteMessage(request, requestHeader, requestBody, signer);
            }

            using (var content = new ByteArrayContent(request.GetBuffer(), 0, (int)request.Length))
            {
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                using (var response = await HttpClient.PostAsync(new Uri(_endpoint, path), content, cancellationToken).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    var bytes = await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
                    using (var verifier = signerFactory?.CreateInstance())
                    {
                        ReadMessage(new MemoryStream(bytes), responseHeader, responseBody, () => verifier);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a message; the signer, when given, receives the body's bytes and signs them.
        /// </summary>
        public static void WriteMessage(Stream stream, MessageHeader header, MessageBody body, IMessageSigner signer)
        {
            var writer = new PortableBinaryObjectWriter(stream);
            header.WriteTo(writer);
            writer.Inspector = signer;
            body.WriteTo(writer);
            writer.Inspector = null;
            writer.WriteValue(signer?.Sign());
        }

        /// <summary>
        /// Reads a message. Once the header is read, <paramref name="createVerifier"/> gives the
        /// signer that checks the body's signature, or null to leave it unchecked.
        /// </summary>
        public static void ReadMessage(Stream stream, MessageHeader header, MessageBody body, Func<IMessageSigner> createVerifier)
        {
            var reader = new PortableBinaryObjectReader(stream);
            header.ReadFrom(reader);
            var verifier = createVerifier?.Invoke();
            reader.Inspector = verifier;
            body.ReadFrom(reader);
            reader.Inspector = null;
            var signature = reader.ReadValueAsBytes(MaxSignatureLength);
            verifier?.VerifySignature(signature);
        }
    }
}
