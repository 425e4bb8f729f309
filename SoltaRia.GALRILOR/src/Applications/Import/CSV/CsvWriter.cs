using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SoltaRia.GALRILOR.Applications.Import.CSV
{
    /// <summary>
    /// Writes CSV records to a file. A value holding the separator, the delimiter, a line break or
    /// blanks at either end is put between delimiters, with each delimiter inside it doubled.
    /// </summary>
    public sealed class CsvWriter : IDisposable
    {
        private readonly TextWriter writer;

        public CsvWriter(string path)
        {
            this.writer = new StreamWriter(path, false, Encoding.UTF8);
        }

        public char ValueSeparator { get; set; } = ',';

        public char ValueDelimiter { get; set; } = '"';

        public string NewLine
        {
            get { return this.writer.NewLine; }
            set { this.writer.NewLine = value; }
        }

        public void WriteHeaderRecord(params string[] header)
        {
            this.WriteDataRecord(header);
        }

        public void WriteDataRecord(params string[] values)
        {
            var fields = new List<string>();
            foreach (var value in values)
            {
                fields.Add(this.Delimit(value ?? string.Empty));
            }
            this.writer.WriteLine(string.Join(this.ValueSeparator.ToString(), fields));
        }

        private string Delimit(string value)
        {
            var delimiter = this.ValueDelimiter.ToString();
            if (value.IndexOfAny(new[] { this.ValueSeparator, this.ValueDelimiter, '\r', '\n' }) < 0 && value.Trim() == value)
            {
                return value;
            }
            return delimiter + value.Replace(delimiter, delimiter + delimiter) + delimiter;
        }

        public void Dispose()
        {
            this.writer.Dispose();
        }
    }
}
