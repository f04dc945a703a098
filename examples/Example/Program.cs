/*
 * Shows the library in use from a caller's side. It parses each command-line argument as a sport
 * time and prints its seconds and two formatted forms. It then copies a fixed byte sequence into a
 * ByteBuffer, prints the frames cut at the two-byte signature and prints the bytes left over.
 * Last, it saves an XmlSettings subclass to a temporary file, loads it back and deletes the file.
 */
using System;
using System.IO;
using BRARETEC.Buffer;
using BRARETEC.Settings;
using SportTimeValue = BRARETEC.SportTime.SportTime;
using Precision = BRARETEC.SportTime.Precision;

namespace Example
{
    /// <summary>
    /// Its two public properties are the values this example saves and prints after loading.
    /// </summary>
    public class ExampleSettings : XmlSettings
    {
        public string Competition { get; set; }
        public int Lanes { get; set; }
    }

    /// <summary>
    /// Uses the library as a caller would: parses and formats the times given as arguments, cuts a
    /// byte stream into frames and saves and loads a settings file.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            foreach (string text in args)
            {
                SportTimeValue time = SportTimeValue.Parse(text);
                Console.WriteLine("{0} -> {1} s, {2}, {3}", text, time.TotalSeconds, time.ToFormattedString(Precision.h, true), time.ToFullString(Precision.th));
            }

            var buffer = new ByteBuffer(new ByteBufferSettings { Signature = new byte[] { 13, 10 } });
            byte[] received = { 65, 49, 13, 10, 66, 50, 13, 10, 67 };
            // Analyze reads only what is already in ReceiveBuffer, so the bytes must be copied
            // there first and their count passed in.
            received.CopyTo(buffer.ReceiveBuffer, 0);
            // The two signature occurrences end two frames; the final byte has no signature after
            // it, so Buffer keeps it for the next receive.
            foreach (byte[] frame in buffer.Analyze(received.Length))
                Console.WriteLine("frame: {0}", BitConverter.ToString(frame));
            Console.WriteLine("kept for the next receive: {0}", BitConverter.ToString(buffer.Buffer));

            string path = Path.Combine(Path.GetTempPath(), "braretec-example.xml");
            new ExampleSettings { Competition = "Club race", Lanes = 8 }.Save(path);
            ExampleSettings loaded = XmlSettings.Load<ExampleSettings>(path);
            Console.WriteLine("settings from {0}: {1}, {2} lanes", loaded.FilePath, loaded.Competition, loaded.Lanes);
            File.Delete(path);
        }
    }
}
