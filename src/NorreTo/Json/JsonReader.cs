using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace NorreTo.Json
{
    /// <summary>
    /// Reads standard JSON member by member and value by value. A value that the caller does not
    /// read after a member or array position is skipped by the next move.
    /// </summary>
    public sealed class JsonReader
    {
        private readonly Stack<IEnumerator> _containers = new Stack<IEnumerator>();
        private JsonElement _value;

        /// <summary>
        /// Reads the whole text; empty text holds no value.
        /// </summary>
        public JsonReader(TextReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            var text = reader.ReadToEnd();
            if (!string.IsNullOrWhiteSpace(text))
            {
                using (var document = JsonDocument.Parse(text))
                {
                    _value = document.RootElement.Clone();
                }
            }
        }

        public string MemberKey { get; private set; }

        /// <summary>
        /// Returns false, and reads nothing, for a value that is not an object.
        /// </summary>
        public bool ReadStartObject()
        {
            if (_value.ValueKind != JsonValueKind.Object)
            {
                return false;
            }

            _containers.Push(_value.EnumerateObject());
            return true;
        }

        public bool MoveToNextMember()
        {
            var members = _containers.Peek();
            if (!members.MoveNext())
            {
                return false;
            }

            var member = (JsonProperty)members.Current;
            MemberKey = member.Name;
            _value = member.Value;
            return true;
        }

        public void ReadEndObject()
        {
            _containers.Pop();
        }

        public bool ReadStartArray()
        {
            if (_value.ValueKind != JsonValueKind.Array)
            {
                return false;
            }

            _containers.Push(_value.EnumerateArray());
            return true;
        }

        public bool MoveToNextArrayValue()
        {
            var values = _containers.Peek();
            if (!values.MoveNext())
            {
                return false;
            }

            _value = (JsonElement)values.Current;
            return true;
        }

        public void ReadEndArray()
        {
            _containers.Pop();
        }

        /// <summary>
        /// Returns null for a null value, and throws for a string longer than the quota in UTF-8
        /// bytes.
        /// </summary>
        public string ReadValueAsString(int byteQuota)
        {
            if (_value.ValueKind == JsonValueKind.Null)
            {
                return null;
            }

            var value = _value.GetString();
            if (Encoding.UTF8.GetByteCount(value) > byteQuota)
            {
                throw new InvalidDataException("Value exceeds its quota.");
            }

            return value;
        }

        public int ReadValueAsInt32()
        {
            return _value.GetInt32();
        }

        public long ReadValueAsInt64()
        {
            return _value.GetInt64();
        }
    }
}
