using System.Collections.Generic;

namespace NorreTo.Serialization
{
    /// <summary>
    /// Base of the readers, with the array reads built on the single value reads.
    /// </summary>
    public abstract class ObjectReader : IObjectReader
    {
        public abstract ISerializationInspector Inspector { get; set; }

        public abstract int MemberKey { get; }

        public abstract bool ReadStartObject();

        public abstract bool ReadNextMemberKey();

        public abstract void ReadEndObject();

        public abstract bool ReadStartArray();

        public abstract bool MoveToNextArrayValue();

        public abstract void ReadEndArray();

        public abstract bool ReadValueAsBoolean();

        public abstract int ReadValueAsInt32();

        public abstract uint ReadValueAsUInt32();

        public abstract long ReadValueAsInt64();

        public abstract ulong ReadValueAsUInt64();

        public abstract float ReadValueAsSingle();

        public abstract double ReadValueAsDouble();

        public abstract byte[] ReadValueAsBytes(int byteQuota);

        public abstract string ReadValueAsString(int byteQuota);

        /// <summary>
        /// The same as <see cref="ReadNextMemberKey"/>.
        /// </summary>
        public bool MoveToNextMember()
        {
            return ReadNextMemberKey();
        }

        /// <summary>
        /// Reads an array of integers; null when the value is not an array.
        /// </summary>
        public int[] ReadValueAsInt32Array()
        {
            return ReadValueAsInt32List()?.ToArray();
        }

        public List<int> ReadValueAsInt32List()
        {
            if (!ReadStartArray())
            {
                return null;
            }

            var list = new List<int>();
            while (MoveToNextArrayValue())
            {
                list.Add(ReadValueAsInt32());
            }

            ReadEndArray();
            return list;
        }

        /// <summary>
        /// Reads an array of strings, each within the quota; null when the value is not an array.
        /// </summary>
        public string[] ReadValueAsStringArray(int perStringQuota)
        {
            if (!ReadStartArray())
            {
                return null;
            }

            var list = new List<string>();
            while (MoveToNextArrayValue())
            {
                list.Add(ReadValueAsString(perStringQuota));
            }

            ReadEndArray();
            return list.ToArray();
        }
    }
}
