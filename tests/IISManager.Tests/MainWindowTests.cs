/*
 * Drives Form1 through its buttons, menu items, check boxes and grid, then checks the IIS
 * configuration by loading ConfigPath after each action. Start, RunBatch, WithDialogs, Answer and
 * Pump come from TestEnvironment and give a fresh window, run its batch buttons and answer the
 * dialogs it opens. The local helpers each read one site, pool or location element by name from
 * the file, so assertions see what was saved rather than the window's own state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using MyServices;
using Xunit;
using static IISManager.Tests.TestEnvironment;

namespace IISManager.Tests
{
    /// <summary>
    /// The main window's jobs, run through its own controls over the stand-in IIS config.
    /// </summary>
    public class MainWindowTests
    {
        /// <summary>
        /// The output directory, to which "WWWRoot" and "IIS_SITE.TXT" are appended by plain string
        /// concatenation.
        /// </summary>
        private static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Each helper reloads the file, so it sees the last save. SingleOrDefault gives null for a
        /// missing name and throws if the name appears twice.
        /// </summary>
        private static XElement Site(string name)
        {
            return XDocument.Load(ConfigPath).Descendants("site").SingleOrDefault(s => (string)s.Attribute("name") == name);
        }

        private static XElement Pool(string name)
        {
            // Pools are the add elements directly under applicationPools.
            return XDocument.Load(ConfigPath).Descendants("applicationPools").Elements("add").SingleOrDefault(p => (string)p.Attribute("name") == name);
        }

        private static string[] Bindings(XElement site)
        {
            // Each binding as "protocol information", for example "http *:8080:one.test".
            return site.Descendants("binding").Select(b => (string)b.Attribute("protocol") + " " + (string)b.Attribute("bindingInformation")).ToArray();
        }

        private static string ServerAutoStart(string site)
        {
            // A site's serverAutoStart is read from the location element whose path is the site
            // name; Single throws when the run wrote none or more than one.
            XElement location = XDocument.Load(ConfigPath).Root.Elements("location").Single(l => (string)l.Attribute("path") == site);
            return (string)location.Element("system.applicationHost").Element("sites").Attribute("serverAutoStart");
        }

        private static void Create(Form1 form, params string[] lines)
        {
            // Lines are joined with CRLF, as the text box holds them, and Button2 runs the create
            // batch over them.
            form.tbInfo.Text = string.Join("\r\n", lines);
            RunBatch(form, form.Button2);
        }

        private static DataGridViewRow Row(Form1 form, string site)
        {
            // The grid row whose siteName cell equals the site; Single throws when it is absent.
            return form.DataGridView1.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["siteName"].Value == site);
        }

        [Fact]
        public void StartShowsTheVersionTheGuideAndTheSiteList()
        {
            Run(() =>
            {
                Form1 form = Start();
                // The label shows the major version read at start, the tab title shows the site
                // count, and the only row shows port 80, no domains and the default path.
                Assert.Equal("IIS版本：10", form.Label1.Text);
                Assert.StartsWith("IIS版本:使用方法", form.tbInfo.Text);
                Assert.True(form.CheckBox1.Visible);
                Assert.Equal("站长列表(1)", form.TabPage2.Text);
                DataGridViewRow row = Row(form, "Default Web Site");
                Assert.Equal("80", row.Cells["sitePort"].Value);
                Assert.Equal("", row.Cells["siteDomains"].Value);
                Assert.Equal(@"%SystemDrive%\inetpub\wwwroot", row.Cells["sitePath"].Value);
            });
        }

        [Fact]
        public void StartTakesTheIis6PathAtVersion6AndHidesExeModeWithoutTheKeys()
        {
            Run(() =>
            {
                try
                {
                    // Sets version 6 for this start. The finally block writes 10 back under both
                    // the native and the Wow6432Node keys, so the next Start reads 10 again.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp", true))
                    {
                        key.SetValue("MajorVersion", 6);
                    }
                    Form1 form = Start();
                    Assert.Equal("IIS版本：6", form.Label1.Text);
                    // ADSI cannot run here: the IIS 6 list stays empty and a create run logs its failure.
                    Assert.Equal(0, form.DataGridView1.Rows.Count);
                    Create(form, "six.test");
                    Assert.Contains("DirectoryServices", File.ReadAllText(ErrorLog));
                    Assert.Null(Site("six.test"));

                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\InetStp");
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\Microsoft\InetStp");
                    form = Start();
                    // With both keys gone the version reads 0, the exe-mode check box is hidden
                    // and the guide says so.
                    Assert.Equal("IIS版本：0", form.Label1.Text);
                    Assert.False(form.CheckBox1.Visible);
                    Assert.Contains("EXE模式不可用", form.tbInfo.Text);
                }
                finally
                {
                    foreach (string path in new[] { @"SOFTWARE\Microsoft\InetStp", @"SOFTWARE\Wow6432Node\Microsoft\InetStp" })
                    {
                        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                        {
                            key.SetValue("MajorVersion", 10);
                        }
                    }
                }
            });
        }

        private static Action<Form> PickFiles(params string[] files)
        {
            return dialog =>
            {
                // Finds the file dialog's name box, a plain ComboBox (derived types excluded) with
                // the editable style. Several quoted names separated by spaces pick several files,
                // and the accept button confirms them.
                ComboBox name = dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown && c.GetType() == typeof(ComboBox));
                name.Text = string.Join(" ", files.Select(f => "\"" + f + "\""));
                ((Button)dialog.AcceptButton).PerformClick();
            };
        }

        [Fact]
        public void ImportAppendsFilesReadInTheirEncodingAndAsksBeforeClearingOtherText()
        {
            Run(() =>
            {
                // One file is UTF-8 without a byte order mark and the other UTF-16 with one, so
                // matching text from both shows each file's encoding was read correctly.
                string utf8 = Path.Combine(Scratch, "utf8.txt");
                string utf16 = Path.Combine(Scratch, "utf16.txt");
                File.WriteAllText(utf8, "中文站点|c:\\web\\中文\r\n", new UTF8Encoding(false));
                File.WriteAllText(utf16, "第二个站点\r\n", Encoding.Unicode);
                Form1 form = Start();

                // The guide goes without a question.
                Assert.Single(WithDialogs(() => form.Button1.PerformClick(), PickFiles(utf8, utf16)));
                // The files are appended in the order they were picked, and no question comes
                // first.
                Assert.Equal("中文站点|c:\\web\\中文\r\n第二个站点\r\n", form.tbInfo.Text);

                // Other text is asked about: No keeps it, Yes clears it.
                WithDialogs(() => form.Button1.PerformClick(), Answer(DialogResult.No), PickFiles(utf16));
                // After No, the file's text is appended after what is already there, so its line
                // appears twice.
                Assert.Equal("中文站点|c:\\web\\中文\r\n第二个站点\r\n第二个站点\r\n", form.tbInfo.Text);
                WithDialogs(() => form.Button1.PerformClick(), Answer(DialogResult.Yes), PickFiles(utf8));
                Assert.Equal("中文站点|c:\\web\\中文\r\n", form.tbInfo.Text);
            });
        }

        [Fact]
        public void CreateRunMakesOrUpdatesSitesBindingsDirectoriesPoolsAndStartMode()
        {
            Run(() =>
            {
                string dir1 = Path.Combine(Scratch, "web", "one");
                string dir3 = Path.Combine(Scratch, "web", "renamed");
                Form1 form = Start();
                form.CheckBox4.Checked = true;
                // The three lines use three forms: all six fields, a name alone, and a seventh
                // field that renames the existing default site.
                Create(form,
                    "one.test|" + dir1 + "|8080|one.test|true|true",
                    "two.test",
                    "Default Web Site|" + dir3 + "|81|renamed.test|false|false|Renamed Site");

                Assert.Equal(new[] { "http *:8080:one.test", "http *:8080:www.one.test" }, Bindings(Site("one.test")));
                Assert.Equal(dir1, (string)Site("one.test").Descendants("virtualDirectory").Single().Attribute("physicalPath"));
                Assert.Equal("true", (string)Pool("one.test").Attribute("enable32BitAppOnWin64"));
                Assert.Equal("one.test", (string)Site("one.test").Element("application").Attribute("applicationPool"));
                Assert.Equal("true", ServerAutoStart("one.test"));

                Assert.Equal(new[] { "http *:80:two.test", "http *:80:www.two.test" }, Bindings(Site("two.test")));
                Assert.True(Directory.Exists(Path.Combine(Base + "WWWRoot", "two.test")));
                Assert.Equal("false", ServerAutoStart("two.test"));
                Assert.Equal("false", (string)Pool("two.test").Attribute("enable32BitAppOnWin64"));

                // The seventh field renamed the default site instead of adding one, and its pool
                // takes the new name.
                Assert.Null(Site("Default Web Site"));
                Assert.Equal(new[] { "http *:81:renamed.test", "http *:81:www.renamed.test" }, Bindings(Site("Renamed Site")));
                Assert.Equal(dir3, (string)Site("Renamed Site").Descendants("virtualDirectory").Single().Attribute("physicalPath"));
                Assert.Equal("false", (string)Pool("Renamed Site").Attribute("enable32BitAppOnWin64"));
                Assert.Equal("false", ServerAutoStart("Renamed Site"));
                Assert.True(Directory.Exists(dir1) && Directory.Exists(dir3));

                // The grid is refreshed to three rows, and the two flag fields show as true in the
                // ppath and p32 cells.
                Assert.Equal(3, form.DataGridView1.Rows.Count);
                Assert.Equal("8080", Row(form, "one.test").Cells["sitePort"].Value);
                Assert.Equal("one.test", Row(form, "one.test").Cells["siteDomains"].Value);
                Assert.Equal(true, Row(form, "one.test").Cells["ppath"].Value);
                Assert.Equal(true, Row(form, "one.test").Cells["p32"].Value);
                Assert.False(File.Exists(ErrorLog));

                // 停止创建, clicked while a run goes on, stops it before its next line.
                form.tbInfo.Text = "stop1.test\r\nstop2.test";
                form.Button2.PerformClick();
                // The first wait lasts until the run has disabled the text box, so the stop click
                // lands during the run; the second lasts until the run has ended and enabled it
                // again.
                Pump(() => !form.tbInfo.Enabled);
                form.Button4.PerformClick();
                Pump(() => form.tbInfo.Enabled);
                // Only stop2.test is checked, since stop1.test may already be finished before the
                // click arrives.
                Assert.Null(Site("stop2.test"));
            });
        }

        [Fact]
        public void CreateRunSkipsEmptyNamesMendsBadPortsAndLogsBadBindingsWithoutStopping()
        {
            Run(() =>
            {
                Form1 form = Start();
                // The nameless line is skipped and "abc" as a port becomes 80. The "bad:host"
                // binding fails with an ArgumentException, which is logged, and the run still goes
                // on to after.test.
                Create(form,
                    "|" + Scratch + "|80|nameless.test|false|false",
                    "port.test|" + Scratch + "|abc|port.test|false|false",
                    "bad.test|" + Scratch + "|80|bad:host|false|false",
                    "after.test");
                Assert.Equal(new[] { "http *:80:port.test" }, Bindings(Site("port.test")));
                Assert.Null(Site("bad.test"));
                Assert.NotNull(Site("after.test"));
                Assert.Contains("ArgumentException", File.ReadAllText(ErrorLog));
                // Three sites remain: the default site, port.test and after.test.
                Assert.Equal(3, XDocument.Load(ConfigPath).Descendants("site").Count());
            });
        }

        [Fact]
        public void BatchDeleteRemovesTheSiteAndThePoolNamedByEachLine()
        {
            Run(() =>
            {
                Form1 form = Start();
                Create(form, "gone.test", "kept.test");
                // Only each line's first field is used and blank lines are skipped. The default
                // site is removed but DefaultAppPool stays, because no pool is named "Default Web
                // Site".
                form.tbInfo.Text = "gone.test|whatever|80\r\n\r\nDefault Web Site";
                RunBatch(form, form.Button3);
                Assert.Null(Site("gone.test"));
                Assert.Null(Pool("gone.test"));
                Assert.Null(Site("Default Web Site"));
                Assert.NotNull(Site("kept.test"));
                Assert.NotNull(Pool("DefaultAppPool"));
                // The tab title counts the one site left, kept.test.
                Assert.Equal("站长列表(1)", form.TabPage2.Text);
            });
        }

        [Fact]
        public void SaveWritesEveryRowBack()
        {
            Run(() =>
            {
                string dir = Path.Combine(Scratch, "edited");
                Form1 form = Start();
                DataGridViewRow row = Row(form, "Default Web Site");
                // Editing the cells and clicking the save menu writes the name, path, port, domain
                // and 32-bit flag back to the file.
                row.Cells["siteName"].Value = "Edited Site";
                row.Cells["sitePath"].Value = dir;
                row.Cells["sitePort"].Value = "8081";
                row.Cells["siteDomains"].Value = "edited.test";
                row.Cells["p32"].Value = true;
                form.保存修改ToolStripMenuItem.PerformClick();

                XElement site = Site("Edited Site");
                Assert.Equal(new[] { "http *:8081:edited.test" }, Bindings(site));
                Assert.Equal(dir, (string)site.Descendants("virtualDirectory").Single().Attribute("physicalPath"));
                // The application's pool follows the new site name.
                Assert.Equal("Edited Site", (string)site.Element("application").Attribute("applicationPool"));
                Assert.Equal("true", (string)Pool("Edited Site").Attribute("enable32BitAppOnWin64"));
                Assert.Equal("8081", Row(form, "Edited Site").Cells["sitePort"].Value);
            });
        }

        [Fact]
        public void DeleteMenusRemoveTheCurrentTheSelectedAndAllSitesAfterYes()
        {
            Run(() =>
            {
                Form1 form = Start();
                Create(form, "current.test", "selected.test");
                // The delete menus act on the grid tab's current row, then on the selected rows,
                // then on all rows; each one asks first, and No leaves the site in place.
                form.TabControl1.SelectedTab = form.TabPage2;
                form.DataGridView1.CurrentCell = Row(form, "current.test").Cells["siteName"];
                WithDialogs(() => form.删除ToolStripMenuItem.PerformClick(), Answer(DialogResult.No));
                Assert.NotNull(Site("current.test"));
                WithDialogs(() => form.删除ToolStripMenuItem.PerformClick(), Answer(DialogResult.Yes));
                Assert.Null(Site("current.test"));
                Assert.Null(Pool("current.test"));

                form.DataGridView1.ClearSelection();
                Row(form, "selected.test").Selected = true;
                WithDialogs(() => form.删除选中的ToolStripMenuItem.PerformClick(), Answer(DialogResult.Yes));
                Assert.Null(Site("selected.test"));
                Assert.NotNull(Site("Default Web Site"));

                // Every site goes, the default one included, and the grid empties.
                WithDialogs(() => form.全部删除ToolStripMenuItem.PerformClick(), Answer(DialogResult.Yes));
                Assert.Empty(XDocument.Load(ConfigPath).Descendants("site"));
                Assert.Equal(0, form.DataGridView1.Rows.Count);
            });
        }

        [Fact]
        public void ExportWritesLinesThatCreateTheSameSitesAgain()
        {
            Run(() =>
            {
                // The list file is deleted and every site is removed from the config first, so the
                // export holds only the two sites created here.
                string list = Base + "IIS_SITE.TXT";
                File.Delete(list);
                XDocument config = XDocument.Load(ConfigPath);
                config.Descendants("site").Remove();
                config.Save(ConfigPath);
                Form1 form = Start();
                Create(form, "a.test|" + Path.Combine(Scratch, "a") + "|8083|a.test|true|false", "b.test");
                string before = File.ReadAllText(ConfigPath);

                form.导出ToolStripMenuItem.PerformClick();
                // Exported lines use the six-field form, with flags written as True or False and
                // b.test's full default path under WWWRoot.
                string exported = "a.test|" + Path.Combine(Scratch, "a") + "|8083|a.test|True|False\r\n"
                    + "b.test|" + Base + "WWWRoot\\b.test|80|b.test|False|False\r\n";
                Assert.Equal(exported, form.tbInfo.Text);
                Assert.Equal(exported, File.ReadAllText(list));

                form = Start();
                // Feeding the exported lines to a new window's create run leaves the config text
                // byte for byte the same, so the lines rebuild the same sites.
                Create(form, exported.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
                Assert.Equal(before, File.ReadAllText(ConfigPath));
            });
        }

        [Fact]
        public void PreferencesAreSavedAtOnceAndRestoredAtTheNextStart()
        {
            Run(() =>
            {
                Form1 form = Start();
                form.CheckBox1.Checked = true;
                form.CheckBox2.Checked = true;
                form.CheckBox4.Checked = true;
                // Each check box change is written to the ini file at once, before any other
                // action.
                Assert.Equal("True", IniFile.ReadValue("SET", "NEEDADDWWW"));
                form = Start();
                Assert.True(form.CheckBox1.Checked && form.CheckBox2.Checked && form.CheckBox4.Checked);
                form.CheckBox2.Checked = false;
                form = Start();
                Assert.True(form.CheckBox1.Checked && form.CheckBox4.Checked);
                Assert.False(form.CheckBox2.Checked);
            });
        }

        [Fact]
        public void TheTrialProcessesFiveLinesPerStart()
        {
            Run(() =>
            {
                Form1 form = Start();
                // Seven lines leave six sites, the default site included, so only five lines are
                // processed. A later run in the same window creates nothing, and the progress bar
                // tops out at five.
                Create(form, "t1.test", "t2.test", "t3.test", "t4.test", "t5.test", "t6.test", "t7.test");
                Assert.Equal(6, XDocument.Load(ConfigPath).Descendants("site").Count());
                Assert.Null(Site("t6.test"));
                Create(form, "t8.test");
                Assert.Null(Site("t8.test"));
                Assert.Equal(5, form.pbinfo.Maximum);
            });
        }

        [Fact]
        public void AnInvalidLicenceShowsTheRegisterButtonWhichOpensTheRegisterForm()
        {
            Run(() =>
            {
                Form1 form = Start();
                Assert.False(form.BT_register.Visible);
                // What CheckRegist does on the UI thread when the licence has expired.
                typeof(Form1).GetMethod("ShowLicenseInvalid", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
                Assert.True(form.BT_register.Visible);
                Assert.Contains("授权码不正确", form.tbInfo.Text);
                // The register dialog is closed with its cancel button. Its single label mentions
                // 5, and it is hidden afterwards.
                Form shown = WithDialogs(() => form.BT_register.PerformClick(), dialog => ((Register)dialog).CancelButton.PerformClick()).Single();
                Assert.IsType<Register>(shown);
                Assert.Contains("5", shown.Controls.OfType<Label>().Single().Text);
                Assert.False(shown.Visible);
            });
        }

        [Fact]
        public void F1OpensTheAboutDialogAndItsButtonClosesIt()
        {
            Run(() =>
            {
                Form1 form = Start();
                // The dialog shown for F1 is the same object that MyHost.Forms.GetDialog returns,
                // and its Button1 hides it.
                Form shown = WithDialogs(() => SendF1(form), dialog => ((Dialog)dialog).Button1.PerformClick()).Single();
                Assert.Same(MyHost.Forms.GetDialog(), shown);
                Assert.False(shown.Visible);
            });
        }

        private static void SendF1(Form1 form)
        {
            // WM_KEYDOWN for F1, as the text box with the focus gets it.
            Message message = Message.Create(form.tbInfo.Handle, 0x100, (IntPtr)Keys.F1, IntPtr.Zero);
            // PreProcessMessage runs the text box's key preprocessing, as the message loop would,
            // without a real keystroke.
            form.tbInfo.PreProcessMessage(ref message);
        }
    }
}
