/*
 * Checks IniFile against the preferences file at IniFile.FilePath, inside TestEnvironment.Run, by
 * comparing the file's exact lines after each write and the values read back.
 */
using System.IO;
using Xunit;
using static IISManager.Tests.TestEnvironment;

namespace IISManager.Tests
{
    /// <summary>
    /// The preferences file's rules: sections, keys, and a missing file or value.
    /// </summary>
    public class IniFileTests
    {
        [Fact]
        public void ValuesAreWrittenInTheirSectionAndReadBackIgnoringCase()
        {
            Run(() =>
            {
                // Before anything is written, a read of a missing file gives an empty string.
                Assert.Equal("", IniFile.ReadValue("SET", "EXEMODEL"));
                IniFile.WriteValue("SET", "EXEMODEL", "True");
                IniFile.WriteValue("OTHER", "EXEMODEL", "other");
                IniFile.WriteValue("SET", "APPPOOL32BIT", "False");
                IniFile.WriteValue("SET", "EXEMODEL", "False");
                // Writing an existing key again changes its line in place. A new key goes after
                // the last key of its section, and a new section is added at the end of the file.
                Assert.Equal(new[] { "[SET]", "EXEMODEL=False", "APPPOOL32BIT=False", "[OTHER]", "EXEMODEL=other" }, File.ReadAllLines(IniFile.FilePath));
                Assert.Equal("other", IniFile.ReadValue("other", "ExeModel"));
                Assert.Equal("False", IniFile.ReadValue("set", "exemodel"));
                Assert.Equal("", IniFile.ReadValue("SET", "NEEDADDWWW"));
                Assert.Equal("", IniFile.ReadValue("MISSING", "EXEMODEL"));
            });
        }

        [Fact]
        public void AHandWrittenFileIsReadAndKeptAsItIs()
        {
            Run(() =>
            {
                // The comment, the padded key and value, and the blank line all survive the write.
                // The new key is inserted after the section's last key and before the blank line.
                File.WriteAllLines(IniFile.FilePath, new[] { "; preferences", "[SET]", " NEEDADDWWW = True ", "", "[NEXT]" });
                Assert.Equal("True", IniFile.ReadValue("SET", "NEEDADDWWW"));
                IniFile.WriteValue("SET", "EXEMODEL", "True");
                Assert.Equal(new[] { "; preferences", "[SET]", " NEEDADDWWW = True ", "EXEMODEL=True", "", "[NEXT]" }, File.ReadAllLines(IniFile.FilePath));
            });
        }
    }
}
