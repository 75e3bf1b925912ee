/*
 * Builds HMAC-SHA256 signers. Create joins the app secret and an optional proof key into one key,
 * and the factory hands that key to every signer it makes. Each signer then hashes the content
 * added to it. Sign and VerifySignature both finish the hash and reset it, so one signer can go on
 * to the next message.
 */
using System;
using System.Security.Cryptography;

namespace NorreTo.Messaging
{
    /// <summary>
    /// Signs message content with HMAC-SHA256, keyed by the app secret followed by the proof key
    /// when one is given.
    /// </summary>
    public sealed class MessageSignerService : IMessageSignerService
    {
        public IMessageSignerFactory Create(byte[] appSecret)
        {
            return Create(appSecret, null);
        }

        public IMessageSignerFactory Create(byte[] appSecret, byte[] proofKey)
        {
            if (appSecret == null)
            {
                throw new ArgumentNullException(nameof(appSecret));
            }

            // A 10-byte secret and a 32-byte proof key give a 42-byte key, secret first; with no
            // proof key, the key is a copy of the secret.
            var key = new byte[appSecret.Length + (proofKey?.Length ?? 0)];
            appSecret.CopyTo(key, 0);
            proofKey?.CopyTo(key, appSecret.Length);
            return new SignerFactory(key);
        }

        private sealed class SignerFactory : IMessageSignerFactory
        {
            private readonly byte[] _key;

            public SignerFactory(byte[] key)
            {
                _key = key;
            }

            /// <summary>
            /// Each signer gets its own hash state; only the key array is shared.
            /// </summary>
            public IMessageSigner CreateInstance()
            {
                return new Signer(_key);
            }
        }

        private sealed class Signer : IMessageSigner
        {
            private readonly IncrementalHash _hash;

            public Signer(byte[] key)
            {
                _hash = IncrementalHash.CreateHMAC(HashAlgorithmName.SHA256, key);
            }

            public void AddContent(byte[] bytes, int offset, int count)
            {
                _hash.AppendData(bytes, offset, count);
            }

            public byte[] Sign()
            {
                return _hash.GetHashAndReset();
            }

            /// <summary>
            /// Throws <see cref="CryptographicException"/> unless the signature is that of the
            /// content received.
            /// </summary>
            public void VerifySignature(byte[] signature)
            {
                // Computes the signature over the content so far and compares in fixed time; a
                // null or different-length signature also fails.
                if (signature == null || !CryptographicOperations.FixedTimeEquals(Sign(), signature))
                {
                    throw new CryptographicException("The message signature does not match its content.");
                }
            }

            public void Dispose()
            {
                _hash.Dispose();
            }
        }
    }
}
