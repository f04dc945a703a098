/*
 * Exercises the logging types against a temporary folder that belongs to one test class instance.
 * LogFile is checked for its level threshold, its Log event, forwarding from added sources,
 * multi-line exception entries and starting a new file after 5000 lines. TimingLogFile,
 * SpecialChars and ExceptionWrapper are checked for the texts they produce. Each test disposes its
 * logs before it reads any file back. xUnit then calls Dispose, which removes the folder and
 * everything written into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using BRARETEC.Exceptions;
using BRARETEC.Logging;

namespace BRARETEC.Tests
{
    /// <summary>
    /// xUnit creates a fresh instance for every test, so each test gets its own folder and its own
    /// cleanup.
    /// </summary>
    public class LoggingTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix keeps the log files of different tests and runs apart inside the shared
        /// temp directory.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "braretec-log-" + Guid.NewGuid());

        public void Dispose()
        {
            // Directory.Delete throws on a missing directory, so the check covers any test that
            // never caused the folder to be created; the true argument removes the log files
            // inside it as well.
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Path.Combine returns its second argument unchanged when that argument is rooted, so this
        /// works whether FullFileName is a bare name or a full path.
        /// </summary>
        private string[] Lines(string fileName)
        {
            return File.ReadAllLines(Path.Combine(_folder, fileName));
        }

        private static ExceptionWrapper Wrapper()
        {
            // The context text, the owner and both exception messages are distinct words, so the
            // logging and wrapper tests can find each of them in the output.
            return new ExceptionWrapper(new InvalidOperationException("outer", new Exception("inner")), "while testing", "owner");
        }

        [Fact]
        public void LogFileWritesEntriesFromItsThresholdOnAndRaisesLogForAll()
        {
            var log = new LogFile(null, _folder, "app", LogLevel.Warning);
            var raised = new List<LogLevel>();
            // The handler records every level it receives, so the final assertion shows which
            // calls raise Log regardless of what reaches the file.
            log.Log += (t, level, message) => raised.Add(level);

            log.DoLog(LogLevel.Error, "error entry");
            log.DoLog(LogLevel.Information, "information entry");
            // A fixed timestamp makes lines[2] exactly predictable: its time part renders as
            // 08:30:00.0000, followed by " Level: message".
            log.DoLog(new DateTime(2026, 1, 1, 8, 30, 0), LogLevel.Warning, "warning entry");
            // The trailing false keeps this entry out of the file, but the raised list shows it
            // still raises Log.
            log.DoLog(LogLevel.Warning, "not written", false);
            log.DoLog(LogLevel.Debug, "debug entry");
            log.Dispose();

            string[] lines = Lines(log.FullFileName);
            // Three lines are one leading line that is not inspected here, plus the Error and
            // Warning entries. Information and Debug fall below the Warning threshold, and "not
            // written" is suppressed.
            Assert.Equal(3, lines.Length);
            Assert.EndsWith(" Error: error entry", lines[1]);
            Assert.Equal("08:30:00.0000 Warning: warning entry", lines[2]);
            Assert.Equal(new[] { LogLevel.Error, LogLevel.Information, LogLevel.Warning, LogLevel.Warning, LogLevel.Debug }, raised.ToArray());
        }

        [Fact]
        public void LogFileAtDebugThresholdWritesEveryLevel()
        {
            var log = new LogFile(null, _folder, "debug", LogLevel.Debug);
            foreach (LogLevel level in new[] { LogLevel.Error, LogLevel.Warning, LogLevel.Information, LogLevel.Debug })
                log.DoLog(level, "entry");
            log.Dispose();

            string[] lines = Lines(log.FullFileName);
            // At the Debug threshold all four entries follow the leading line, giving five lines;
            // the Information entry, the third written, lands at index 3.
            Assert.Equal(5, lines.Length);
            Assert.EndsWith(" Information: entry", lines[3]);
        }

        [Fact]
        public void LogFileWritesItsSourcesUntilRemoved()
        {
            var log = new LogFile(null, _folder, "sink");
            var source = new LogFile(null, _folder, "source");
            log.AddLogSource(source);
            source.DoLog(LogLevel.Error, "from source");
            // After removal, the source's later entry must not reach the sink, so the sink holds
            // only its leading line and "from source".
            log.RemoveLogSource(source);
            source.DoLog(LogLevel.Error, "after removal");
            log.Dispose();
            source.Dispose();

            string[] lines = Lines(log.FullFileName);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" Error: from source", lines[1]);
        }

        [Fact]
        public void LogFileWritesExceptionsWithInnerExceptionsAndOwner()
        {
            var log = new LogFile(null, _folder, "errors");
            log.DoLog(Wrapper());
            log.Dispose();

            // The whole text is read because the exception entry spans several lines joined by
            // "\n": context, then " :: ", outer and " -> " inner, then the stack trace and an
            // owner part.
            string text = File.ReadAllText(Path.Combine(_folder, log.FullFileName));
            Assert.Contains(" Error: while testing :: outer -> inner\n StackTrace: ", text);
            Assert.Contains(" :: Owner - owner", text);
        }

        [Fact]
        public void LogFileStartsANewFileAfter5000Lines()
        {
            var log = new LogFile(null, _folder, "many");
            var created = new List<string>();
            // The handler is attached after construction, so anything raised while the constructor
            // ran is not recorded; for this run it fires once and names the file that is current
            // at the end.
            log.NewLogFileCreated += created.Add;
            for (int i = 0; i < 5000; i++)
                log.DoLog(LogLevel.Error, "line " + i);
            log.Dispose();

            Assert.Equal(new[] { log.FullFileName }, created);
        }

        [Fact]
        public void TimingLogFileWritesControlCharactersReadably()
        {
            var log = new TimingLogFile(null, _folder, "timing");
            var raised = new List<string>();
            log.Log += (t, level, message) => raised.Add(level + " " + message);

            // 123 ms renders as four fraction digits (.1230), and control characters are written
            // by name.
            log.DoLog(new DateTime(2026, 1, 1, 12, 0, 0, 123), "\u0002A1 12:00:00.1\r");
            log.Dispose();

            // A timing file has no leading line. Its one line puts the readable text between "·"
            // characters, while the Log event gets Information and the text without them.
            Assert.Equal(new[] { "12:00:00.1230·<STX>A1 12:00:00.1<CR>·" }, Lines(log.FullFileName));
            Assert.Equal(new[] { "Information <STX>A1 12:00:00.1<CR>" }, raised);
        }

        [Fact]
        public void SpecialCharsNamesEveryControlCharacter()
        {
            // Every character from 0x00 to 0x1F and 0x7F becomes its bracketed name; space, '~'
            // and non-ASCII letters pass through unchanged.
            Assert.Equal("<NUL><LF><US><DEL> ~ä", SpecialChars.ToReadable("\u0000\n\u001F\u007F ~ä"));
        }

        [Fact]
        public void ExceptionWrapperTexts()
        {
            ExceptionWrapper wrapper = Wrapper();
            // ToString joins the owner, a colon and both messages, separated by single spaces.
            Assert.Equal("owner: outer inner", wrapper.ToString());
            // DetailInfo uses Environment.NewLine, unlike the "\n" seen in the LogFile exception
            // entry. Its first line is the timestamp and owner, followed by the messages and the
            // stack trace heading.
            string[] detail = wrapper.DetailInfo.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(wrapper.TimeStamp + " | owner", detail[0]);
            Assert.Equal(new[] { "outer", " -> inner", "StackTrace:" }, new[] { detail[1], detail[2], detail[3] });
        }
    }
}
