/*
 * Checks the Serializer, the settings base classes and Compression through round trips and
 * fallbacks. Serializer tests write through a helper and read back in text encodings, object
 * formats and the Begin/End asynchronous pairs. They also check that damaged input returns null
 * rather than throwing. Settings tests derive small classes from XmlSettings, JsonSettings and
 * BinarySettings. Each is saved into a temporary folder that the constructor creates and Dispose
 * deletes, then loaded from good, missing and damaged files. Compression tests pack a repetitive
 * buffer and require it back byte for byte, synchronously and through Begin/End callbacks.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Xunit;
using BRARETEC.Compression;
using BRARETEC.Serialization;
using BRARETEC.Settings;

namespace BRARETEC.Tests
{
    /// <summary>
    /// [Serializable] serves the Binary mode and [DataContract] with [DataMember] serves
    /// DataContractXML. The public setters let the XML and Json modes fill both properties.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Sample
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Count { get; set; }
    }

    public class SerializerTests
    {
        private readonly Serializer _serializer = new Serializer();

        /// <summary>
        /// The type passed along is data.GetType(), so data must not be null. ToArray copies the
        /// whole written buffer whatever the stream position.
        /// </summary>
        private byte[] Serialize(object data, SerializationMode mode)
        {
            var stream = new MemoryStream();
            _serializer.Serialize(stream, data, mode, data.GetType());
            return stream.ToArray();
        }

        [Fact]
        public void TextEncodingsGoThereAndBack()
        {
            // Each of these modes must carry the umlaut, the sharp s and the punctuation both ways
            // without loss.
            foreach (SerializationMode mode in new[] { SerializationMode.ANSI, SerializationMode.UTF8, SerializationMode.UTF7, SerializationMode.UTF32, SerializationMode.Unicode, SerializationMode.BigEndianUnicode })
            {
                byte[] bytes = Serialize("Grüße 1:02.3", mode);
                // Decoding with ToEncoding(mode) proves the bytes are plain text in that encoding.
                // TrimStart drops a U+FEFF byte-order mark in case a preamble was written.
                Assert.Equal("Grüße 1:02.3", Serializer.ToEncoding(mode).GetString(bytes).TrimStart('\uFEFF'));
                Assert.Equal("Grüße 1:02.3", _serializer.Deserialize(bytes, mode, null));
            }
            // ASCII cannot hold ü or ß, so each becomes '?' and the round trip loses them.
            Assert.Equal("Gr??e", _serializer.Deserialize(Serialize("Grüße", SerializationMode.ASCII), SerializationMode.ASCII, null));
            // In ANSI mode ü is a single byte with no preamble in front of it.
            Assert.Equal(new byte[] { 0xFC }, Serialize("ü", SerializationMode.ANSI));
        }

        [Fact]
        public void ObjectFormatsGoThereAndBack()
        {
            var sample = new Sample { Name = "Grüße", Count = 3 };
            foreach (SerializationMode mode in new[] { SerializationMode.Binary, SerializationMode.XML, SerializationMode.DataContractXML, SerializationMode.Json })
            {
                // The non-ASCII name checks that every object format keeps Unicode text intact.
                var copy = (Sample)_serializer.Deserialize(new MemoryStream(Serialize(sample, mode)), mode, typeof(Sample));
                Assert.Equal("Grüße", copy.Name);
                Assert.Equal(3, copy.Count);
            }
            var stream = new MemoryStream();
            // With mode None the call hands back the very stream it was given.
            Assert.Same(stream, _serializer.Deserialize(stream, SerializationMode.None, null));
        }

        [Fact]
        public void JsonCreatesTheGivenTypeNotTypeNamesInTheText()
        {
            // The JSON names Sample in a "$type" member, but asking for object must not yield a
            // Sample, so the requested type decides what is created, not the text.
            byte[] json = Encoding.UTF8.GetBytes("{\"$type\":\"BRARETEC.Tests.Sample, BRARETEC.Tests\",\"Name\":\"x\"}");
            Assert.IsNotType<Sample>(_serializer.Deserialize(json, SerializationMode.Json, typeof(object)));
        }

        [Fact]
        public void InvalidDataGivesTheFallback()
        {
            byte[] junk = Encoding.ASCII.GetBytes("not serialized");
            // None of the four readers throws on bytes that are not their format; each returns
            // null.
            Assert.Null(_serializer.DeserializeDataBinary(junk));
            Assert.Null(_serializer.DeserializeDataXML(junk, typeof(Sample)));
            Assert.Null(_serializer.Deserialize(junk, SerializationMode.DataContractXML, typeof(Sample)));
            Assert.Null(_serializer.Deserialize(junk, SerializationMode.Json, typeof(Sample)));
            // Writing the Serializer instance itself in binary reports false instead of throwing.
            Assert.False(_serializer.SerializeDataBinary(new MemoryStream(), _serializer));
        }

        [Fact]
        public void SerializesAndDeserializesAsynchronously()
        {
            var done = new ManualResetEventSlim();
            Stream written = null;
            var stream = new MemoryStream();
            _serializer.BeginSerialize(stream, new Sample { Name = "async", Count = 7 }, SerializationMode.Json, typeof(Sample), r =>
            {
                // EndSerialize runs inside the callback and returns the stream that was written
                // to. The 30-second wait fails the test if the callback never comes.
                written = _serializer.EndSerialize(r);
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.Same(stream, written);

            // The same event is reused, so it is reset before the second operation.
            done.Reset();
            object read = null;
            // Serialization left the position at the end, and the stream is rewound so
            // deserialization reads from the first byte.
            stream.Position = 0;
            _serializer.BeginDeserialize(stream, SerializationMode.Json, typeof(Sample), r =>
            {
                read = _serializer.EndDeserialize(r);
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(7, ((Sample)read).Count);
        }
    }

    public class AppXmlSettings : XmlSettings
    {
        public string Name { get; set; }
        /// <summary>
        /// Load falls back to an instance on which Init has run, which is how the missing and
        /// damaged cases below end up with "initialised".
        /// </summary>
        public override void Init()
        {
            Name = "initialised";
        }
    }

    /// <summary>
    /// No Init override here, so a fallback instance keeps Name at null.
    /// </summary>
    public class AppJsonSettings : JsonSettings
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// [Serializable] is needed on the derived class too, because binary serialization checks each
    /// type in the hierarchy.
    /// </summary>
    [Serializable]
    public class AppBinarySettings : BinarySettings
    {
        public string Name { get; set; }
    }

    public class SettingsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "braretec-settings-" + Guid.NewGuid());

        public SettingsTests()
        {
            // Save writes into this folder, and because the constructor always creates it, Dispose
            // can delete it without checking first.
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void XmlSettingsSaveLoadAndFallBackToInit()
        {
            string path = Path.Combine(_folder, "app.xml");
            var settings = new AppXmlSettings { Name = "saved" };
            settings.Save(path);
            // Save(path) records the path in FilePath, and Load also sets FilePath to the file it
            // read.
            Assert.Equal(path, settings.FilePath);

            var loaded = XmlSettings.Load<AppXmlSettings>(path);
            Assert.Equal("saved", loaded.Name);
            Assert.Equal(path, loaded.FilePath);

            // A missing file and a damaged one both produce the Init defaults rather than an
            // exception.
            Assert.Equal("initialised", XmlSettings.Load<AppXmlSettings>(Path.Combine(_folder, "missing.xml")).Name);
            File.WriteAllText(path, "<damaged");
            Assert.Equal("initialised", XmlSettings.Load<AppXmlSettings>(path).Name);
        }

        [Fact]
        public void JsonSettingsSaveLoadAndFallBack()
        {
            string path = Path.Combine(_folder, "app.json");
            new AppJsonSettings { Name = "saved" }.Save(path);

            var loaded = JsonSettings.Load<AppJsonSettings>(path);
            Assert.Equal("saved", loaded.Name);
            loaded.Name = "saved again";
            // The parameterless Save writes back to the FilePath that Load set, which the reload
            // on the next line confirms.
            loaded.Save();
            Assert.Equal("saved again", JsonSettings.Load<AppJsonSettings>(path).Name);

            // For JSON, a missing or damaged file still returns an object, with Name left at its
            // default null.
            Assert.Null(JsonSettings.Load<AppJsonSettings>(Path.Combine(_folder, "missing.json")).Name);
            File.WriteAllText(path, "{ damaged");
            Assert.Null(JsonSettings.Load<AppJsonSettings>(path).Name);
        }

        [Fact]
        public void BinarySettingsSaveLoadAndFallBack()
        {
            string path = Path.Combine(_folder, "app.bin");
            new AppBinarySettings { Name = "saved" }.Save(path);

            var loaded = BinarySettings.Load<AppBinarySettings>(path);
            Assert.Equal("saved", loaded.Name);
            Assert.Equal(path, loaded.FilePath);

            // The binary loader falls back the same way: it returns an object with Name null, not
            // null itself.
            Assert.Null(BinarySettings.Load<AppBinarySettings>(Path.Combine(_folder, "missing.bin")).Name);
            File.WriteAllText(path, "damaged");
            Assert.Null(BinarySettings.Load<AppBinarySettings>(path).Name);
        }
    }

    public class CompressionTests
    {
        /// <summary>
        /// A thousand identical characters compress well, so the packed result is certainly shorter
        /// than the input.
        /// </summary>
        private static readonly byte[] Data = Encoding.UTF8.GetBytes(new string('x', 1000) + "end");

        [Fact]
        public void CompressesAndDecompresses()
        {
            var compression = new Compression.Compression();
            var input = new MemoryStream(Data);
            // The position is moved to 10, yet the decompressed result equals all of Data, so
            // Compress reads from the start of the stream.
            input.Position = 10;
            byte[] packed = compression.Compress(input);
            Assert.True(packed.Length < Data.Length);
            Assert.Equal(Data, compression.Decompress(new MemoryStream(packed)));
        }

        [Fact]
        public void CompressesAndDecompressesAsynchronously()
        {
            var compression = new Compression.Compression();
            byte[] packed = null, unpacked = null;
            var done = new ManualResetEventSlim();
            // EndCompress is called inside the callback, and its result feeds the asynchronous
            // decompression that follows.
            compression.BeginCompress(new MemoryStream(Data), r => { packed = compression.EndCompress(r); done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            done.Reset();
            compression.BeginDecompress(new MemoryStream(packed), r => { unpacked = compression.EndDecompress(r); done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(Data, unpacked);
        }

        [Fact]
        public void InvalidDataGivesAnEmptyArray()
        {
            // Input that is not compressed data yields an empty array rather than an exception.
            Assert.Empty(new Compression.Compression().Decompress(new MemoryStream(Encoding.ASCII.GetBytes("no gzip data"))));
        }
    }
}
