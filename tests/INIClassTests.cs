/*
 * Runs INIClass against a real file in the temp folder: it writes a key and reads it back,
 * rewrites keys in a file with several sections, and reads keys that are absent. xUnit builds a
 * new instance for each test, so every test gets its own GUID-named path, and Dispose removes that
 * file afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace RenneRo.Tests
{
    public class INIClassTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");

        public void Dispose()
        {
            // File.Delete does not throw when the file is missing, so a test that never wrote the
            // file still cleans up without error.
            File.Delete(path);
        }

        [Fact]
        public void WrittenValueReadsBack()
        {
            INIClass ini = new INIClass(path);
            // The file does not exist yet, so Write appends a new [AutoUpdate] section holding the
            // key.
            ini.Write("HashFileUpdate", "pack", "AutoUpdate");

            Assert.True(ini.KeyExists("HashFileUpdate", "AutoUpdate"));
            Assert.Equal("pack", ini.ReadString("HashFileUpdate", "AutoUpdate", 255, ""));
            // Как GetPrivateProfileString: не больше size-1 символов
            Assert.Equal("pa", ini.ReadString("HashFileUpdate", "AutoUpdate", 3, ""));
        }

        [Fact]
        public void RewriteKeepsOneEntryAndOtherLines()
        {
            // Two sections hold HashFileUpdate, so the expected output checks that Write replaces
            // the key only inside the named section.
            File.WriteAllLines(path, new[] { "[Login]", "Login=user", "[AutoUpdate]", "HashFileUpdate=old", "LastUpdateDate=1", "[Other]", "HashFileUpdate=keep" });
            INIClass ini = new INIClass(path);

            ini.Write("HashFileUpdate", "new", "AutoUpdate");
            // Pass is absent from [Login], so it goes right after Login=user, the last non-empty
            // line of that section, ahead of [AutoUpdate].
            ini.Write("Pass", "secret", "Login");

            Assert.Equal(new[] { "[Login]", "Login=user", "Pass=secret", "[AutoUpdate]", "HashFileUpdate=new", "LastUpdateDate=1", "[Other]", "HashFileUpdate=keep" },
                         File.ReadAllLines(path));
        }

        [Fact]
        public void AbsentKeyGivesDefault()
        {
            INIClass ini = new INIClass(path);
            Assert.False(ini.KeyExists("HashFileUpdate", "AutoUpdate"));
            Assert.Equal("none", ini.ReadString("HashFileUpdate", "AutoUpdate", 255, "none"));

            // The key now exists, but only in [Other], so it must still count as absent for
            // [AutoUpdate].
            ini.Write("HashFileUpdate", "pack", "Other");
            Assert.False(ini.KeyExists("HashFileUpdate", "AutoUpdate"));
            Assert.Equal("none", ini.ReadString("HashFileUpdate", "AutoUpdate", 255, "none"));
        }
    }
}
