/*
 * Pull-style reader for serialized data: start an object, step through ReadNextMemberKey and read
 * each value by MemberKey, then end it; arrays step through MoveToNextArrayValue the same way.
 * Byte and string reads take a byte quota, and an inspector can be attached.
 */
namespace NorreTo.Serialization
{
    public interface IObjectReader
    {
        ISerializationInspector Inspector
        {
            get;
            set;
        }

        int MemberKey { get; }

        bool ReadStartObject();

        bool ReadNextMemberKey();

        void ReadEndObject();

        bool ReadStartArray();

        bool MoveToNextArrayValue();

        void ReadEndArray();

        bool ReadValueAsBoolean();

        int ReadValueAsInt32();

        uint ReadValueAsUInt32();

        long ReadValueAsInt64();

        ulong ReadValueAsUInt64();

        float ReadValueAsSingle();

        double ReadValueAsDouble();

        byte[] ReadValueAsBytes(int byteQuota);

        string ReadValueAsString(int byteQuota);
    }
}
