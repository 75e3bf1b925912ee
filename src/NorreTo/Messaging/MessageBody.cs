using NorreTo.Serialization;

namespace NorreTo.Messaging
{
    /// <summary>
    /// A message written as one object of keyed members. Members start at their initial values,
    /// and members a reader does not know are skipped.
    /// </summary>
    public abstract class MessageBody
    {
        protected MessageBody()
        {
            InitializeMembers();
        }

        /// <summary>
        /// Sets every member to the value it has when it is absent from the stream.
        /// </summary>
        protected virtual void InitializeMembers()
        {
        }

        protected abstract void WriteMembers(IObjectWriter writer);

        /// <summary>
        /// Reads the value of the member at <see cref="IObjectReader.MemberKey"/>, or leaves it to
        /// be skipped.
        /// </summary>
        protected abstract void ReadMember(IObjectReader reader);

        public void WriteTo(IObjectWriter writer)
        {
            writer.WriteStartObject();
            WriteMembers(writer);
            writer.WriteEndObject();
        }

        public void ReadFrom(IObjectReader reader)
        {
            InitializeMembers();
            if (reader.ReadStartObject())
            {
                while (reader.ReadNextMemberKey())
                {
                    ReadMember(reader);
                }

                reader.ReadEndObject();
            }
        }
    }
}
