/*
 * Pins down FileNameUtil.Safe, Unique and FormatBytes with table and single-case tests. The Unique
 * test builds throwaway files in a fresh temp folder and deletes the folder in finally.
 */
using System;
using System.IO;
using PriteTra;
using Xunit;

namespace DownloadLinks.Tests
{
    // Rules of jobs 3 and 4: safe and free file names, and sizes.
    public class FileNameUtilTests
    {
        /// <summary>
        /// The slash and the control character become underscores, trailing dots and spaces are
        /// trimmed, and a name with nothing left becomes the fallback text.
        /// </summary>
        [Theory]
        [InlineData("a/b\u0001c", "a_b_c")]
        [InlineData("name.. ", "name")]
        [InlineData(" . ", "file")]
        public void SafeReplacesTrimsAndFillsIn(string name, string safe)
        {
            Assert.Equal(safe, FileNameUtil.Safe(name));
        }

        [Fact]
        public void SafeCutsAt200()
        {
            // The 254-character name is cut to its first 200 characters, and the extension is lost
            // with the rest.
            Assert.Equal(new string('x', 200), FileNameUtil.Safe(new string('x', 250) + ".zip"));
        }

        [Fact]
        public void UniqueSkipsTakenFilesAndPartFiles()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string path = Path.Combine(dir, "a.zip");
                File.WriteAllText(path, "");
                File.WriteAllText(Path.Combine(dir, "a (1).zip.part"), "");
                File.WriteAllText(Path.Combine(dir, "a (2).zip"), "");
                // Here (1) is skipped because its .part file exists and (2) because the file
                // itself exists, so numbering lands on (3).
                Assert.Equal(Path.Combine(dir, "a (3).zip"), FileNameUtil.Unique(path));
            }
            finally { Directory.Delete(dir, true); }
        }

        /// <summary>
        /// Values below 1024 print as whole bytes. Larger values step up by 1024 per unit with one
        /// decimal and stop at TB, so 2048 TB stays 2048.0 TB. A negative size gives empty text.
        /// </summary>
        [Theory]
        [InlineData(-1, "")]
        [InlineData(1023, "1023 B")]
        [InlineData(1048576, "1.0 MB")]
        [InlineData(3.5 * 1024 * 1024 * 1024, "3.5 GB")]
        [InlineData(2048.0 * 1024 * 1024 * 1024 * 1024, "2048.0 TB")]
        public void FormatBytesSteps(double bytes, string text)
        {
            Assert.Equal(text, JobTests.Invariant(() => FileNameUtil.FormatBytes(bytes)));
        }
    }
}
