/*
 * Disposable session cipher contract: encrypt or decrypt the session key, set or generate an IV,
 * and wrap streams for reading or writing.
 */
using System;
using System.IO;

namespace NorreTo.Messaging
{
    public interface IEncryptedSession : System.IDisposable
    {
        byte[] IV { get; set; }

        byte[] EncryptSessionKey();

        void DecryptSessionKey(byte[] encryptedSessionKey);

        void GenerateIV();

        Stream CreateStreamForRead(Stream stream);

        Stream CreateStreamForWrite(Stream stream);
    }
}
