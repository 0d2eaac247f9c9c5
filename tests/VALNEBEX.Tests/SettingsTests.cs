/*
 * Checks that Settings saves and reads back its file, keeps its defaults when no file exists, and
 * that CompressDirectory writes a gzip stream in a set layout. xUnit makes a new instance for each
 * test, so each test gets its own temporary folder and config variable, and Dispose deletes the
 * folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using VALNEBEX.Data;
using Xunit;

namespace VALNEBEX.Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly string tempDir;

        public SettingsTests()
        {
            // ApplicationData on Linux is XDG_CONFIG_HOME, used only when it exists; the settings
            // folder is made beside it.
            tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(tempDir, "config"));
            // Setting the variable affects the whole process, so the settings file is written
            // under the temporary folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(tempDir, "config"));
        }

        public void Dispose()
        {
            Directory.Delete(tempDir, true);
        }

        [Fact]
        public void SettingsFile_IsSavedAndReadBack()
        {
            Settings saved = new Settings();
            saved.autoSearch = false;
            saved.comName = "COM7";
            saved.language = new Language("English (US)", "en-US");
            saved.car.Mark = "Skoda";
            saved.car.FuelType.id = 4;
            saved.currentMark = "Skoda";
            Settings.serializeToXML(saved);

            Settings read = new Settings();
            Settings.deserializeFromXML(ref read);

            // The read object is a new instance, so the asserts compare values that came from the
            // file.
            Assert.NotSame(saved, read);
            Assert.False(read.autoSearch);
            Assert.Equal("COM7", read.comName);
            Assert.Equal("en-US", read.language.cultName);
            Assert.Equal("Skoda", read.car.Mark);
            Assert.Equal(4, read.car.FuelType.id);
            Assert.Equal("Skoda", read.currentMark);
        }

        [Fact]
        public void SettingsFile_MissingKeepsTheDefaults()
        {
            Settings settings = new Settings();
            Settings defaults = settings;

            // With no file, the same object comes back with its default port COM1.
            Settings.deserializeFromXML(ref settings);

            Assert.Same(defaults, settings);
            Assert.Equal("COM1", settings.comName);
        }

        [Fact]
        public void CompressDirectory_WritesNameLengthCharsCrLfContentLengthContent()
        {
            string logDir = Path.Combine(tempDir, "logs");
            Directory.CreateDirectory(logDir);
            File.WriteAllText(Path.Combine(logDir, "a.txt"), ">ATZ");
            string zipFile = Path.Combine(tempDir, "valnebex.zip");

            Settings.CompressDirectory(logDir, zipFile);

            MemoryStream unzipped = new MemoryStream();
            using (GZipStream zip = new GZipStream(File.OpenRead(zipFile), CompressionMode.Decompress))
                zip.CopyTo(unzipped);
            // One file gives 24 bytes: a 4-byte name length, 10 bytes of UTF-16 name, CR LF, a
            // 4-byte content length and 4 content bytes.
            byte[] expected = new byte[4 + 10 + 2 + 4 + 4];
            // The length counts the name's 5 characters, not its 10 bytes.
            BitConverter.GetBytes(5).CopyTo(expected, 0);
            Encoding.Unicode.GetBytes("a.txt").CopyTo(expected, 4);
            expected[14] = (byte)'\r';
            expected[15] = (byte)'\n';
            BitConverter.GetBytes(4).CopyTo(expected, 16);
            // File.WriteAllText wrote ">ATZ" as 4 single-byte characters, so the content length is
            // 4.
            Encoding.ASCII.GetBytes(">ATZ").CopyTo(expected, 20);
            Assert.Equal(expected, unzipped.ToArray());
        }
    }
}
