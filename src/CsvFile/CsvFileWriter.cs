using System;
using System.Collections.Generic;
using System.IO;

namespace BRARETEC.CsvFile {
    /// <summary>
    ///     Writes rows of fields to a CSV file or stream.
    /// </summary>
    public class CsvFileWriter : CsvFileCommon, IDisposable {
        private readonly StreamWriter _writer;

        public CsvFileWriter(Stream stream) {
            _writer = new StreamWriter(stream);
        }

        public CsvFileWriter(string path) {
            _writer = new StreamWriter(path);
        }

        /// <summary>
        ///     Writes the fields joined by <see cref="CsvFileCommon.Delimiter" />, then a line break. A field holding a
        ///     delimiter, quote or line break is written between quotes, with its quotes doubled.
        /// </summary>
        public void WriteRow(List<string> columns) {
            string quote = Quote.ToString();
            for (int i = 0; i < columns.Count; i++) {
                if (i > 0) {
                    _writer.Write(Delimiter);
                }
                string column = columns[i];
                if (column.IndexOfAny(SpecialChars) >= 0) {
                    column = quote + column.Replace(quote, quote + quote) + quote;
                }
                _writer.Write(column);
            }
            _writer.WriteLine();
        }

        public void Dispose() {
            _writer.Dispose();
        }
    }
}
