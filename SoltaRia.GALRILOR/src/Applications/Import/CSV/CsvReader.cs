using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SoltaRia.GALRILOR.Applications.Import.CSV
{
    /// <summary>
    /// One record of a CSV file.
    /// </summary>
    public class DataRecord
    {
        public DataRecord(IList<string> values)
        {
            Values = values;
        }

        public IList<string> Values { get; }
    }

    /// <summary>
    /// Reads CSV records: values are split by ValueSeparator; a value wrapped in ValueDelimiter may hold
    /// separators and line breaks, and a doubled delimiter inside it stands for one. A record ends at CR, LF or CRLF.
    /// </summary>
    public class CsvReader : IDisposable
    {
        private readonly TextReader reader;

        public CsvReader(Stream stream)
        {
            reader = new StreamReader(stream, Encoding.UTF8, true);
        }

        public char ValueSeparator { get; set; } = ',';

        public char ValueDelimiter { get; set; } = '"';

        /// <summary>
        /// Returns the next record, or null at the end of the data.
        /// </summary>
        public DataRecord ReadDataRecord()
        {
            if (reader.Peek() < 0)
            {
                return null;
            }
            var values = new List<string>();
            var value = new StringBuilder();
            var quoted = false;
            int c;
            while ((c = reader.Read()) >= 0)
            {
                var ch = (char)c;
                if (quoted)
                {
                    if (ch != ValueDelimiter)
                    {
                        value.Append(ch);
                    }
                    else if (reader.Peek() == ValueDelimiter)
                    {
                        value.Append((char)reader.Read());
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (ch == ValueDelimiter)
                {
                    quoted = true;
                }
                else if (ch == ValueSeparator)
                {
                    values.Add(value.ToString());
                    value.Clear();
                }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && reader.Peek() == '\n')
                    {
                        reader.Read();
                    }
                    break;
                }
                else
                {
                    value.Append(ch);
                }
            }
            values.Add(value.ToString());
            return new DataRecord(values);
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
