namespace IISManager.SiteProvisioning
{
    using Microsoft.Win32;
    using System;
    using System.DirectoryServices;

    /// <summary>
    /// The installed IIS version, and the IIS 6 path over ADSI (IIS://localhost/W3SVC). There each
    /// site is an IIsWebServer node named by its ServerComment, with ServerBindings "ip:port:host"
    /// (one per domain), ServerAutoStart, and a ROOT IIsWebVirtualDir holding its Path.
    /// </summary>
    internal static class SiteProvisioner
    {
        /// <summary>
        /// The 绑定域名 preference: every domain is also bound with "www." in front.
        /// </summary>
        public static bool VerboseLogging;

        /// <summary>
        /// The major version of the installed IIS, or 0 when IIS is absent.
        /// </summary>
        public static int GetInstalledIisVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\InetStp"))
            {
                return key == null ? 0 : Convert.ToInt32(key.GetValue("MajorVersion", 0));
            }
        }

        public static DirectoryEntry GetW3svcRoot()
        {
            return new DirectoryEntry("IIS://localhost/W3SVC");
        }

        /// <summary>
        /// The site's ROOT virtual directory, or null.
        /// </summary>
        public static DirectoryEntry OpenEntryByName(DirectoryEntry site)
        {
            foreach (DirectoryEntry child in site.Children)
            {
                if (child.SchemaClassName.Equals("IIsWebVirtualDir") && child.Name.Equals("ROOT", StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a site under the next free numeric id.
        /// </summary>
        public static void CreateSite(string name, string dir, string domains, string port, string ip, bool serverAutoStart)
        {
            DirectoryEntry w3svc = GetW3svcRoot();
            int id = 1;
            foreach (DirectoryEntry child in w3svc.Children)
            {
                int childId;
                if (int.TryParse(child.Name, out childId) && childId >= id)
                {
                    id = childId + 1;
                }
            }
            DirectoryEntry site = w3svc.Children.Add(id.ToString(), "IIsWebServer");
            UpdateSite(site, name, dir, domains, port, ip, serverAutoStart);
        }

        /// <summary>
        /// Updates the site whose ServerComment is keyName, or creates it when there is none.
        /// </summary>
        public static void ProvisionSite(string keyName, string name, string dir, string domains, string port, bool serverAutoStart)
        {
            DirectoryEntry site = FindSite(keyName);
            if (site == null)
            {
                CreateSite(name, dir, domains, port, "", serverAutoStart);
            }
            else
            {
                UpdateSite(site, name, dir, domains, port, "", serverAutoStart);
            }
        }

        public static void DeleteWebSite(string name)
        {
            DirectoryEntry site = FindSite(name);
            if (site != null)
            {
                site.DeleteTree();
            }
        }

        private static DirectoryEntry FindSite(string name)
        {
            foreach (DirectoryEntry child in GetW3svcRoot().Children)
            {
                if (child.SchemaClassName.Equals("IIsWebServer") && string.Equals(Convert.ToString(child.Properties["ServerComment"].Value), name, StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the name, bindings and start mode, then points the ROOT virtual directory, made
        /// when missing, at dir. Domains are separated by commas or spaces; with none the site
        /// answers every host name.
        /// </summary>
        private static void UpdateSite(DirectoryEntry site, string name, string dir, string domains, string port, string ip, bool serverAutoStart)
        {
            site.Properties["ServerComment"].Value = name;
            site.Properties["ServerAutoStart"].Value = serverAutoStart;
            PropertyValueCollection bindings = site.Properties["ServerBindings"];
            bindings.Clear();
            foreach (string domain in domains.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                bindings.Add(string.Format("{0}:{1}:{2}", ip, port, domain));
                if (VerboseLogging && !domain.ToLower().StartsWith("www."))
                {
                    bindings.Add(string.Format("{0}:{1}:www.{2}", ip, port, domain));
                }
            }
            if (bindings.Count == 0)
            {
                bindings.Add(string.Format("{0}:{1}:", ip, port));
            }
            site.CommitChanges();
            DirectoryEntry root = OpenEntryByName(site) ?? site.Children.Add("ROOT", "IIsWebVirtualDir");
            root.Properties["Path"].Value = dir;
            root.Properties["AccessRead"].Value = true;
            root.CommitChanges();
        }
    }
}
