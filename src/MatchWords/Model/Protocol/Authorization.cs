/*
 * Wraps a non-null token byte array: the constructor rejects null, and GetBytes returns the same
 * array reference it was given.
 */
using System;
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchWords.Model.Protocol;

public sealed class Authorization
{
    public Authorization(byte[] tokenBytes)
    {
        if (tokenBytes == null) 
            throw new ArgumentNullException(nameof(tokenBytes));
        _tokenBytes = tokenBytes;
    }
    
    public byte[] GetBytes()
    {
        return _tokenBytes;
    }
    
    byte[] _tokenBytes;
}
