/*
 * Maps the member-oriented writer calls onto a Utf8JsonWriter that writes into a memory buffer.
 * Flush pushes the buffered UTF-8 out, decodes it, writes the text to the TextWriter and then
 * empties the buffer. Structure checks are left to Utf8JsonWriter, so writes out of order throw
 * there.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;

namespace NorreTo.Json
{
    /// <summary>
    /// Writes standard JSON; the text reaches the underlying writer at <see cref="Flush"/>.
    /// </summary>
    public sealed class JsonWriter
    {
        private readonly TextWriter _textWriter;
        private readonly MemoryStream _buffer = new MemoryStream();
        private readonly Utf8JsonWriter _writer;

        public JsonWriter(TextWriter textWriter)
        {
            if (textWriter == null)
            {
                throw new ArgumentNullException(nameof(textWriter));
            }

            _textWriter = textWriter;
            _writer = new Utf8JsonWriter(_buffer);
        }

        public void WriteStartObject()
        {
            _writer.WriteStartObject();
        }

        public void WriteEndObject()
        {
            _writer.WriteEndObject();
        }

        /// <summary>
        /// Starts a member whose value is written next, by an object or array write.
        /// </summary>
        public void WriteStartMember(string key)
        {
            _writer.WritePropertyName(key);
        }

        /// <summary>
        /// Empty because Utf8JsonWriter needs no marker after a property's value; it exists so
        /// callers can pair it with WriteStartMember.
        /// </summary>
        public void WriteEndMember()
        {
        }

        public void WriteStartArray()
        {
            _writer.WriteStartArray();
        }

        public void WriteEndArray()
        {
            _writer.WriteEndArray();
        }

        public void WriteMember(string key, string value)
        {
            _writer.WriteString(key, value);
        }

        public void WriteMember(string key, int value)
        {
            _writer.WriteNumber(key, value);
        }

        public void WriteMember(string key, long value)
        {
            _writer.WriteNumber(key, value);
        }

        public void Flush()
        {
            _writer.Flush();
            // GetBuffer returns the whole underlying array, which can be longer than the data, so
            // only Length bytes are decoded.
            _textWriter.Write(Encoding.UTF8.GetString(_buffer.GetBuffer(), 0, (int)_buffer.Length));
            // Emptying the buffer keeps the next Flush from writing the same text again.
            _buffer.SetLength(0);
            _textWriter.Flush();
        }
    }
}
