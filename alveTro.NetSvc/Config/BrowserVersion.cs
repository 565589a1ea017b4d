using System;
using Microsoft.Win32;

namespace alveTro.NetSvc.Config
{
    /// <summary>
    /// Reads the installed browsers' versions from the local machine registry; "-1" stands for a
    /// browser that is not installed. Each method must run before its Version property is read.
    /// </summary>
    public class BrowserVersion
    {
        private string valFirefox = "-1";
        private string valInternetExplorer = "-1";
        private string valOpera = "-1";

        public string VersionFirefox
        {
            get { return valFirefox; }
        }
        public string VersionInternetExplorer
        {
            get { return valInternetExplorer; }
        }
        public string VersionOpera
        {
            get { return valOpera; }
        }

        public void Firefox()
        {
            valFirefox = ReadVersion(@"SOFTWARE\Mozilla\Mozilla Firefox", "CurrentVersion");
        }

        public void InternetExplorer()
        {
            valInternetExplorer = ReadVersion(@"SOFTWARE\Microsoft\Internet Explorer", "Version");
        }

        public void Opera()
        {
            valOpera = ReadVersion(@"SOFTWARE\Opera Software", "Version");
        }

        private static string ReadVersion(string key, string name)
        {
            using (RegistryKey RegLM = Registry.LocalMachine.OpenSubKey(key))
            {
                object value = RegLM == null ? null : RegLM.GetValue(name);
                return value == null ? "-1" : value.ToString();
            }
        }
    }
}
