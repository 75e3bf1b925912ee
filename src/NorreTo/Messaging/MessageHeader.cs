using NorreTo.Serialization;

namespace NorreTo.Messaging
{
    /// <summary>
    /// The header sent before a <see cref="MessageBody"/>, written as one object of keyed members.
    /// Reading sets only the members present; members a reader does not know are skipped.
    /// </summary>
    public abstract class MessageHeader
    {
        protected abstract void WriteMembers(IObjectWriter writer);

        protected abstract void ReadMember(IObjectReader reader);

        public void WriteTo(IObjectWriter writer)
        {
            writer.WriteStartObject();
            WriteMembers(writer);
            writer.WriteEndObject();
        }

        public void ReadFrom(IObjectReader reader)
        {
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
