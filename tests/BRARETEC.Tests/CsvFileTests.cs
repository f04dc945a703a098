/*
 * Round-trips rows through CsvFileWriter and CsvFileReader, using a temporary file and memory
 * streams. It checks quoting of special characters, each EmptyLineBehavior on a blank line, and a
 * custom delimiter used for both writing and reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;
using BRARETEC.CsvFile;

namespace BRARETEC.Tests
{
    public class CsvFileTests
    {
        private static string[][] ReadAll(CsvFileReader reader)
        {
            var rows = new List<string[]>();
            var columns = new List<string>();
            // ReadRow clears and refills the same list, so each row is copied with ToArray before
            // the next call.
            while (reader.ReadRow(columns))
                rows.Add(columns.ToArray());
            return rows.ToArray();
        }

        private static string[][] Read(string text, EmptyLineBehavior behavior)
        {
            using (var reader = new CsvFileReader(new MemoryStream(Encoding.UTF8.GetBytes(text)), behavior))
                return ReadAll(reader);
        }

        [Fact]
        public void RowsWithSpecialCharactersGoThroughAFile()
        {
            string path = Path.GetTempFileName();
            // The fields hold the default delimiter, quotes, an LF, a CRLF and an empty string,
            // which are the cases that need quoting or must survive reading.
            var rows = new List<List<string>>
            {
                new List<string> { "plain", "semi;colon", "say \"hi\"", "two\nlines", "cr\r\nlf", "" },
                new List<string> { "second", "\"quoted\"" }
            };
            try
            {
                using (var writer = new CsvFileWriter(path))
                    rows.ForEach(writer.WriteRow);
                // A plain field is written as it is; "say "hi"" is quoted with its inner quotes
                // doubled.
                Assert.StartsWith("plain;\"semi;colon\";\"say \"\"hi\"\"\";", File.ReadAllText(path));
                using (var reader = new CsvFileReader(path))
                    Assert.Equal(rows.ConvertAll(r => r.ToArray()).ToArray(), ReadAll(reader));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void BlankLineFollowsTheEmptyLineBehavior()
        {
            // The input is a row, a blank line, and a row ended by a bare LF, so both break forms
            // are read.
            const string text = "a;b\r\n\r\nc\n";
            Assert.Equal(new[] { new[] { "a", "b" }, new string[0], new[] { "c" } }, Read(text, EmptyLineBehavior.NoColumns));
            Assert.Equal(new[] { new[] { "a", "b" }, new[] { "" }, new[] { "c" } }, Read(text, EmptyLineBehavior.EmptyColumn));
            Assert.Equal(new[] { new[] { "a", "b" }, new[] { "c" } }, Read(text, EmptyLineBehavior.Ignore));
            // EndOfFile stops reading at the blank line, so "c" is never returned.
            Assert.Equal(new[] { new[] { "a", "b" } }, Read(text, EmptyLineBehavior.EndOfFile));
        }

        [Fact]
        public void DelimiterIsUsedForWritingAndReading()
        {
            var stream = new MemoryStream();
            // With ',' as delimiter, ';' is no longer special, so "a;b" stays unquoted and the
            // empty last field leaves a trailing comma.
            using (var writer = new CsvFileWriter(stream) { Delimiter = ',' })
                writer.WriteRow(new List<string> { "a;b", "c,d", "" });
            byte[] bytes = stream.ToArray();
            // A byte-order mark is trimmed and CRLF is turned into LF, so the check holds with
            // either encoding preamble or platform newline.
            Assert.Equal("a;b,\"c,d\",\n", Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF').Replace("\r\n", "\n"));

            using (var reader = new CsvFileReader(new MemoryStream(bytes)) { Delimiter = ',' })
                Assert.Equal(new[] { new[] { "a;b", "c,d", "" } }, ReadAll(reader));
        }
    }
}
