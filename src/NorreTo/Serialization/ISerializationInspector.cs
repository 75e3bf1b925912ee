/*
 * Receives raw byte ranges of serialized content for inspection.
 */
namespace NorreTo.Serialization
{
    public interface ISerializationInspector
    {
        void AddContent(byte[] bytes, int offset, int count);
    }
}
