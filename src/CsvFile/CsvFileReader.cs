using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BRARETEC.CsvFile {
    /// <summary>
    ///     Reads rows of fields from a CSV file or stream.
    /// </summary>
    public class CsvFileReader : CsvFileCommon, IDisposable {
        private readonly StreamReader _reader;
        private readonly EmptyLineBehavior _emptyLineBehavior;

        public CsvFileReader(Stream stream, EmptyLineBehavior emptyLineBehavior = EmptyLineBehavior.NoColumns) {
            _reader = new StreamReader(stream);
            _emptyLineBehavior = emptyLineBehavior;
        }

        public CsvFileReader(string path, EmptyLineBehavior emptyLineBehavior = EmptyLineBehavior.NoColumns) {
            _reader = new StreamReader(path);
            _emptyLineBehavior = emptyLineBehavior;
        }

        /// <summary>
        ///     Clears <paramref name="columns" /> and fills it with the fields of the next row.
        /// </summary>
        /// <remarks>
        ///     A field that starts with <see cref="CsvFileCommon.Quote" /> runs to its closing quote and may hold
        ///     delimiters and line breaks; a doubled quote inside it is one quote.
        /// </remarks>
        /// <returns>False at the end of the data, or at a blank line with <see cref="EmptyLineBehavior.EndOfFile" />.</returns>
        public bool ReadRow(List<string> columns) {
            columns.Clear();
            while (IsLineBreak(_reader.Peek())) {
                ReadLineBreak(_reader.Read());
                switch (_emptyLineBehavior) {
                    case EmptyLineBehavior.NoColumns:
                        return true;
                    case EmptyLineBehavior.EmptyColumn:
                        columns.Add("");
                        return true;
                    case EmptyLineBehavior.EndOfFile:
                        return false;
                }
            }
            if (_reader.Peek() < 0) {
                return false;
            }

            StringBuilder field = new StringBuilder();
            bool quoted = false, fieldStart = true;
            int c;
            while ((c = _reader.Read()) >= 0) {
                if (quoted) {
                    if (c != Quote) {
                        field.Append((char)c);
                    } else if (_reader.Peek() == Quote) {
                        field.Append((char)_reader.Read());
                    } else {
                        quoted = false;
                    }
                } else if (c == Quote && fieldStart) {
                    quoted = true;
                } else if (c == Delimiter) {
                    columns.Add(field.ToString());
                    field.Clear();
                    fieldStart = true;
                    continue;
                } else if (IsLineBreak(c)) {
                    ReadLineBreak(c);
                    break;
                } else {
                    field.Append((char)c);
                }
                fieldStart = false;
            }
            columns.Add(field.ToString());
            return true;
        }

        private static bool IsLineBreak(int c) {
            return c == '\r' || c == '\n';
        }

        /// <summary>
        ///     Consumes the '\n' of a "\r\n" line break whose '\r' was read.
        /// </summary>
        private void ReadLineBreak(int c) {
            if (c == '\r' && _reader.Peek() == '\n') {
                _reader.Read();
            }
        }

        public void Dispose() {
            _reader.Dispose();
        }
    }
}
