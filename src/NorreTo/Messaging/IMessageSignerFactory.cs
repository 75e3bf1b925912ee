/*
 * Factory whose CreateInstance returns a message signer.
 */
namespace NorreTo.Messaging
{
    public interface IMessageSignerFactory
    {
        IMessageSigner CreateInstance();
    }
}
