/*
 * Checks how HTTPS bindings on the default site turn into SSL bindings of the HTTP Server API.
 * Each test edits bindings through a ServerManager, commits, then asks HttpServiceConfig about
 * each endpoint. Most tests run inside TestEnvironment.Run. They build a new ServerManager after
 * each commit, and its constructor loads the saved file, so each step starts from what was written
 * rather than from the previous in-memory document. The API is also tested on its own for one
 * binding per endpoint, the default store name and hex text, and bindings are tested for their
 * ToString form.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using CertificateHelpers;
using Microsoft.Web.Administration;
using Xunit;
using static IISManager.Tests.TestEnvironment;

namespace IISManager.Tests
{
    /// <summary>
    /// HTTPS bindings: the certificate changes queued on the bindings and applied through the HTTP
    /// Server API (its stand-in here) when the server manager commits.
    /// </summary>
    public class CertificateBindingTests
    {
        /// <summary>
        /// Twenty bytes counting 1 to 20, used as the certificate hash throughout and compared byte
        /// for byte with what the API returns.
        /// </summary>
        private static readonly byte[] Hash = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();

        /// <summary>
        /// The wildcard address on a port, which is the endpoint the assertions query after a
        /// binding of the form '*:port:' is committed.
        /// </summary>
        private static IPEndPoint Any(int port)
        {
            return new IPEndPoint(IPAddress.Any, port);
        }

        /// <summary>
        /// The default site's only https binding; Single throws when there is none or more than
        /// one, so each step of the first test relies on exactly one being present.
        /// </summary>
        private static Binding Https(ServerManager sm)
        {
            return sm.Sites["Default Web Site"].Bindings.Single(b => b.Protocol == "https");
        }

        [Fact]
        public void CertificatesAreBoundMovedFlaggedAndRemovedOnCommit()
        {
            Run(() =>
            {
                ServerManager sm = new ServerManager();
                // Adding with a hash and a store name queues a certificate bind, which reaches the
                // API only when CommitChanges runs.
                sm.Sites["Default Web Site"].Bindings.Add("*:443:", Hash, "MY");
                sm.CommitChanges();
                Assert.Equal(Hash, HttpServiceConfig.QueryBinding(Any(443), HttpServiceConfig.SslBindingProperty.CertHash));
                Assert.Equal("MY", HttpServiceConfig.QueryBinding(Any(443), HttpServiceConfig.SslBindingProperty.CertStoreName));

                // A new manager reloads the committed file, so the hash read below comes from the
                // saved binding and not from the queue.
                sm = new ServerManager();
                Assert.Equal(Hash, Https(sm).CertificateHash);
                // Changing the port moves the certificate: the commit deletes the binding at 443
                // and binds the same hash at 8443.
                Https(sm).BindingInformation = "*:8443:";
                sm.CommitChanges();
                Assert.Null(HttpServiceConfig.GetSslBinding(Any(443)));
                Assert.Equal(Hash, HttpServiceConfig.QueryBinding(Any(8443), HttpServiceConfig.SslBindingProperty.CertHash));

                sm = new ServerManager();
                // Turning the DS mapper on shows up on the existing certificate binding as a flags
                // value of 1 and as the boolean UseDsMapper property.
                Https(sm).UseDsMapper = true;
                sm.CommitChanges();
                Assert.Equal(1U, HttpServiceConfig.QueryBinding(Any(8443), HttpServiceConfig.SslBindingProperty.Flags));
                Assert.Equal(true, HttpServiceConfig.QueryBinding(Any(8443), HttpServiceConfig.SslBindingProperty.UseDsMapper));

                sm = new ServerManager();
                // Removing the binding deletes its certificate binding and also drops it from the
                // saved file, so no "https" text remains there.
                sm.Sites["Default Web Site"].Bindings.Remove(Https(sm));
                sm.CommitChanges();
                Assert.Null(HttpServiceConfig.GetSslBinding(Any(8443)));
                Assert.DoesNotContain("https", File.ReadAllText(ConfigPath));
            });
        }

        [Fact]
        public void AMainWindowUpdateReplacesAnHttpsBindingWithoutFailing()
        {
            Run(() =>
            {
                ServerManager sm = new ServerManager();
                // Two https bindings are created and committed, so both have certificate bindings
                // before the window runs.
                sm.Sites["Default Web Site"].Bindings.Add("*:4443:", Hash, "MY");
                sm.Sites["Default Web Site"].Bindings.Add("*:4444:", Hash, "MY");
                sm.CommitChanges();
                // One certificate binding is already gone: its removal is a missing one, ignored.
                HttpServiceConfig.DeleteSslBinding(Any(4444));

                Form1 form = Start();
                form.tbInfo.Text = "Default Web Site|" + Scratch + "|80|plain.test|false|false";
                // Button2 runs the create batch, which replaces the default site's bindings with a
                // single http one. The missing binding at 4444 must not be reported, so no error
                // log is written, and 4443 is unbound.
                RunBatch(form, form.Button2);
                Assert.False(File.Exists(ErrorLog));
                Assert.Null(HttpServiceConfig.GetSslBinding(Any(4443)));
                Assert.Equal(new[] { "*:80:plain.test" }, XDocument.Load(ConfigPath).Descendants("binding").Select(b => (string)b.Attribute("bindingInformation")));
            });
        }

        [Fact]
        public void AddingABindingDropsTheChangesQueuedForItBefore()
        {
            Run(() =>
            {
                HttpServiceConfig.BindCertHash(Any(7443), Hash, "MY");
                ServerManager sm = new ServerManager();
                BindingCollection bindings = sm.Sites["Default Web Site"].Bindings;
                // CreateElement makes a binding that is not yet in the collection, so its edits
                // queue changes before Add is called.
                Binding binding = bindings.CreateElement();
                binding.Protocol = "https";
                binding.BindingInformation = "*:7443:";
                // Moving it away from 7443 queues the removal of the certificate bound there...
                binding.BindingInformation = "*:7444:";
                binding.CertificateHash = Hash;
                // ...which adding it drops in favour of binding its own certificate.
                bindings.Add(binding);
                // After the commit, 7443 still holds its certificate because the queued removal
                // was dropped. 7444 is bound with HttpServiceConfig.DefaultAppId and the "MY"
                // store.
                sm.CommitChanges();
                Assert.NotNull(HttpServiceConfig.GetSslBinding(Any(7443)));
                Assert.Equal(HttpServiceConfig.DefaultAppId, HttpServiceConfig.QueryBinding(Any(7444), HttpServiceConfig.SslBindingProperty.AppId));
                Assert.Equal("MY", HttpServiceConfig.QueryBinding(Any(7444), HttpServiceConfig.SslBindingProperty.CertStoreName));
                HttpServiceConfig.DeleteSslBinding(Any(7443));
                HttpServiceConfig.DeleteSslBinding(Any(7444));
            });
        }

        [Fact]
        public void AFailedCommitStopsAtTheFailingChangeAndClearsTheQueue()
        {
            Run(() =>
            {
                ServerManager sm = new ServerManager();
                // The binding is committed at 9443 and then deleted directly in the API, so the
                // saved binding has no certificate binding left behind it.
                Binding binding = sm.Sites["Default Web Site"].Bindings.Add("*:9443:", Hash, "MY");
                sm.CommitChanges();
                HttpServiceConfig.DeleteSslBinding(Any(9443));
                // The DS-mapper flag has no certificate binding to go on, so the commit throws
                // before it reaches the later import at 9444.
                binding.UseDsMapper = true;
                sm.Sites["Default Web Site"].Bindings.Add("*:9444:", Hash, "MY");
                // The commit throws FileNotFoundException at the flag change, and the 9444 bind
                // queued after it is never applied.
                Assert.Throws<FileNotFoundException>(() => sm.CommitChanges());
                Assert.Null(HttpServiceConfig.GetSslBinding(Any(9444)));
                // A second commit binds nothing at 9444 either, so the failed commit emptied the
                // queue instead of leaving the change to be retried.
                sm.CommitChanges();
                Assert.Null(HttpServiceConfig.GetSslBinding(Any(9444)));
            });
        }

        [Fact]
        public void TheApiKeepsOneCertificateBindingPerEndPoint()
        {
            // This test calls the API directly without Run. The finally block deletes the binding
            // even when an assertion fails, and the last line checks that a second delete returns
            // false.
            HttpServiceConfig.BindCertHash(Any(5443), Hash, " ");
            try
            {
                // A blank store name is the personal store, and binding again replaces the old one.
                Assert.Equal("MY", HttpServiceConfig.QueryBinding(Any(5443), HttpServiceConfig.SslBindingProperty.CertStoreName));
                HttpServiceConfig.BindCertHash(Any(5443), new byte[] { 9 }, "WebHosting");
                Assert.Equal(new byte[] { 9 }, HttpServiceConfig.QueryBinding(Any(5443), HttpServiceConfig.SslBindingProperty.CertHash));
                // Unbound endpoints return null, whether on another port or on loopback at the
                // same port, because loopback is a separate endpoint from the wildcard address.
                Assert.Null(HttpServiceConfig.QueryBinding(Any(5444), HttpServiceConfig.SslBindingProperty.CertHash));
                Assert.Null(HttpServiceConfig.GetSslBinding(new IPEndPoint(IPAddress.Loopback, 5443)));
                // IPv6 loopback binds separately on the same port, and DeleteSslBinding returns
                // true when it removed a binding.
                HttpServiceConfig.BindCertHash(new IPEndPoint(IPAddress.IPv6Loopback, 5443), Hash, "MY");
                Assert.Equal(Hash, HttpServiceConfig.QueryBinding(new IPEndPoint(IPAddress.IPv6Loopback, 5443), HttpServiceConfig.SslBindingProperty.CertHash));
                Assert.True(HttpServiceConfig.DeleteSslBinding(new IPEndPoint(IPAddress.IPv6Loopback, 5443)));
            }
            finally
            {
                Assert.True(HttpServiceConfig.DeleteSslBinding(Any(5443)));
            }
            Assert.False(HttpServiceConfig.DeleteSslBinding(Any(5443)));
        }

        [Fact]
        public void HexTextConvertsBothWays()
        {
            // ToHexString writes uppercase pairs, and its offset-and-count overload takes 2 bytes
            // from index 1 to give "A1FF". FromHexString accepts mixed case, a "0x" prefix and
            // spaces between pairs.
            Assert.Equal("00A1FF", HttpServiceConfig.ToHexString(new byte[] { 0x00, 0xA1, 0xFF }));
            Assert.Equal("A1FF", HttpServiceConfig.ToHexString(new byte[] { 0x00, 0xA1, 0xFF, 0x10 }, 1, 2));
            Assert.Equal(new byte[] { 0x00, 0xA1, 0xFF }, HttpServiceConfig.FromHexString("00a1Ff"));
            Assert.Equal(new byte[] { 0xA1, 0xB2 }, HttpServiceConfig.FromHexString("0xA1B2"));
            Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3 }, HttpServiceConfig.FromHexString("A1 B2 C3"));
        }

        [Fact]
        public void BindingsDescribeThemselves()
        {
            Run(() =>
            {
                BindingCollection bindings = new ServerManager().Sites["Default Web Site"].Bindings;
                // Http bindings print their ip, port and hostname. Both "*:443:*" and the
                // port-only "*:8080" show an empty hostname, while net.tcp prints its protocol and
                // raw binding information.
                Assert.Equal("[ip='*', port='443', hostname='']", bindings.Add("*:443:*", "http").ToString());
                Assert.Equal("[protocol='net.tcp', bindingInformation='808:*']", bindings.Add("808:*", "net.tcp").ToString());
                Assert.Equal("[ip='*', port='8080', hostname='']", bindings.Add("*:8080", "http").ToString());
            });
        }
    }
}
