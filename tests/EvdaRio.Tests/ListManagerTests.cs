/*
 * Checks ListManager's output in a fresh temp folder. Writes count only between Start and Stop,
 * one Start makes one file with a timestamp name, and Start fails where the path is a file.
 */
using System.IO;
using EvdaRioLib;
using Xunit;

namespace EvdaRio.Tests
{
    public class ListManagerTests
    {
        /// <summary>
        /// A random name under the temp folder; nothing is created here.
        /// </summary>
        private static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        [Fact]
        public void StartWriteStopDelete()
        {
            var list = new ListManager();
            list.Path = NewFolder();

            list.Write("before");
            // A Write before Start writes nothing and creates no folder.
            Assert.False(Directory.Exists(list.Path));

            Assert.True(list.Start());
            list.Write("ABC");
            list.Write("DEF");
            list.Stop();
            list.Write("after");

            string[] files = Directory.GetFiles(list.Path);
            Assert.Single(files);
            // The name is 8 digits, an underscore, 6 digits and ".txt".
            Assert.Matches(@"^\d{8}_\d{6}\.txt$", Path.GetFileName(files[0]));
            // Holds only the two lines written between Start and Stop, in order.
            Assert.Equal(new[] { "ABC", "DEF" }, File.ReadAllLines(files[0]));

            list.Delete();
            Assert.False(Directory.Exists(list.Path));
        }

        [Fact]
        public void StartFailsWhereAFileStands()
        {
            string file = Path.GetTempFileName();
            var list = new ListManager();
            list.Path = file;

            // The path is an existing file, so Start returns false.
            Assert.False(list.Start());
            list.Dispose();
            File.Delete(file);
        }
    }
}
