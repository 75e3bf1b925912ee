/*
 * Message signer fed content through the inherited AddContent, producing or checking a signature;
 * disposable.
 */
using System;

using NorreTo.Serialization;

namespace NorreTo.Messaging
{
    public interface IMessageSigner : ISerializationInspector, IDisposable
    {
        byte[] Sign();
        void VerifySignature(byte[] signature);
    }
}
