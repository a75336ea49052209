/*
 * Checks the configuration layer the site jobs build on: lookups by name ignore case and give null
 * when absent; edits stay in memory until CommitChanges writes applicationHost.config; attributes
 * come back typed; a location path can be renamed; and a malformed http binding is refused. Each
 * body runs through Run, which copies a fresh config to ConfigPath first, so one test's commit
 * never reaches the next. Tests that check saved state build a new ServerManager, so they read the
 * file rather than the live objects.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Web.Administration;
using Xunit;
using static IISManager.Tests.TestEnvironment;

namespace IISManager.Tests
{
    /// <summary>
    /// The rules of the configuration layer that the site jobs rest on.
    /// </summary>
    public class ServerManagerTests
    {
        [Fact]
        public void SitesAndPoolsAreFoundByNameIgnoringCaseAndAbsentOnesAreNull()
        {
            Run(() =>
            {
                ServerManager sm = new ServerManager();
                // Both casings give the same object, not two copies of one site.
                Assert.Same(sm.Sites["Default Web Site"], sm.Sites["default web site"]);
                Assert.Null(sm.Sites["Missing"]);
                Assert.Equal("DefaultAppPool", sm.ApplicationPools["defaultapppool"].Name);
                Assert.Null(sm.ApplicationPools["Missing"]);
                // Index 0 and the path "/" both reach the site's root application.
                Assert.Same(sm.Sites[0].Applications[0], sm.Sites[0].Applications["/"]);
                Assert.Null(sm.Sites[0].Applications["/other"]);
            });
        }

        [Fact]
        public void ChangesReachTheFileOnlyOnCommitAndReloadAsWritten()
        {
            Run(() =>
            {
                string original = File.ReadAllText(ConfigPath);
                ServerManager sm = new ServerManager();
                Site site = sm.Sites.Add("new.test", "http", "*:8080:new.test", "/srv/new");
                sm.ApplicationPools.Add("new.test").Enable32BitAppOnWin64 = true;
                sm.Sites.Remove(sm.Sites["Default Web Site"]);
                // Add, Remove and the pool flag have so far changed only memory, so the file still
                // matches what was copied in.
                Assert.Equal(original, File.ReadAllText(ConfigPath));
                sm.CommitChanges();

                // A fresh instance rereads the file, so each check below sees only what the commit
                // wrote.
                sm = new ServerManager();
                // Only new.test is left, because the default site was removed before the commit.
                Assert.Equal(1, sm.Sites.Count);
                site = sm.Sites["new.test"];
                Assert.Equal("2", (string)site["id"]);
                Assert.Equal("*:8080:new.test", site.Bindings[0].BindingInformation);
                Assert.Equal("/srv/new", site.Applications["/"].VirtualDirectories[0].PhysicalPath);
                Assert.True(sm.ApplicationPools["new.test"].Enable32BitAppOnWin64);
                // The flag set on the new pool does not carry over to a pool that was never
                // touched.
                Assert.False(sm.ApplicationPools["DefaultAppPool"].Enable32BitAppOnWin64);
            });
        }

        [Fact]
        public void AttributesReadTypedAndAbsentOnesReadAsFalseOrNull()
        {
            Run(() =>
            {
                ServerManager sm = new ServerManager();
                ConfigurationSection section = sm.GetApplicationHostConfiguration().GetSection("system.applicationHost/sites", "Default Web Site");
                // A missing attribute that the section knows reads as boxed false. An unknown name
                // like serverAutoStart2 reads as null and does not throw.
                Assert.Equal(false, section.GetAttributeValue("serverAutoStart"));
                Assert.Null(sm.Sites[0].GetAttributeValue("serverAutoStart2"));
                section.GetAttribute("serverAutoStart").Value = true;
                // The int 7 is saved as the text "7", as the check on the file below shows.
                sm.Sites[0]["id"] = 7;
                sm.CommitChanges();

                XDocument config = XDocument.Load(ConfigPath);
                // The value is written under the location element, not in the top-level sites
                // section.
                Assert.Equal("true", (string)config.Root.Element("location").Descendants("sites").Single().Attribute("serverAutoStart"));
                Assert.Equal("7", (string)config.Descendants("site").Single().Attribute("id"));
                Assert.Equal(true, new ServerManager().GetApplicationHostConfiguration().GetSection("system.applicationHost/sites", "default web site").GetAttributeValue("serverAutoStart"));
            });
        }

        [Fact]
        public void ARenamedLocationKeepsItsSettings()
        {
            Run(() =>
            {
                ServerManager sm = new ServerManager();
                Configuration config = sm.GetApplicationHostConfiguration();
                config.GetSection("system.applicationHost/sites", "Old").GetAttribute("serverAutoStart").Value = true;
                config.RenameLocationPath("Old", "New");
                // Renaming a path that has no location does nothing, so Single below still finds
                // exactly one.
                config.RenameLocationPath("Missing", "Other");
                sm.CommitChanges();
                XElement location = XDocument.Load(ConfigPath).Root.Elements("location").Single();
                Assert.Equal("New", (string)location.Attribute("path"));
                Assert.Equal(true, new ServerManager().GetApplicationHostConfiguration().GetSection("system.applicationHost/sites", "New").GetAttributeValue("serverAutoStart"));
            });
        }

        [Fact]
        public void AnHttpBindingThatDoesNotParseIsRefusedAndAddsNoSite()
        {
            Run(() =>
            {
                ServerManager sm = new ServerManager();
                // "port" is not a number, so Add throws, and the count check shows no half-built
                // site was left behind.
                Assert.Throws<System.ArgumentException>(() => sm.Sites.Add("bad.test", "http", "*:port:bad.test", "/srv/bad"));
                Assert.Equal(1, sm.Sites.Count);
                // The http format check is not applied to a net.tcp binding, which is stored as
                // given.
                Assert.Equal("808:*", sm.Sites[0].Bindings.Add("808:*", "net.tcp").BindingInformation);
            });
        }
    }
}
