using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace alveTro.NetSvc.Config
{
    /// <summary>
    /// Points the installed browsers at the Web Informer's NetSvc proxy, or takes that setting out
    /// again, leaving the rest of each browser's settings as they were.
    /// </summary>
    internal static class Proxy
    {
        // NetSvc listens on this machine.
        internal const string Host = "127.0.0.1";
        internal const int Port = 8080;
        internal static readonly string Address = Host + ":" + Port;

        private static readonly string[] FirefoxPrefs =
        {
            "user_pref(\"network.proxy.type\", 1);",
            "user_pref(\"network.proxy.http\", \"" + Host + "\");",
            "user_pref(\"network.proxy.http_port\", " + Port + ");"
        };
        private static readonly string[] OperaPrefs = { "Use HTTP=1", "HTTP server=" + Address };

        /// <summary>
        /// Sets (on) or removes the proxy for every installed browser. Safe mode leaves a running
        /// browser untouched; unsafe mode closes it first.
        /// </summary>
        internal static void All(bool on, bool safeMode)
        {
            BrowserVersion bv = new BrowserVersion();
            bv.Firefox();
            bv.InternetExplorer();
            bv.Opera();

            if (bv.VersionInternetExplorer != "-1" && MayChange("iexplore", safeMode))
                InternetExplorer(on);
            if (bv.VersionFirefox != "-1" && MayChange("firefox", safeMode))
                Firefox(on);
            if (bv.VersionOpera != "-1" && MayChange("opera", safeMode))
                Opera(on);
        }

        //A browser may be changed when it is not running, or once it is closed in unsafe mode.
        private static bool MayChange(string processName, bool safeMode)
        {
            Process[] running = Process.GetProcessesByName(processName);
            if (safeMode)
                return running.Length == 0;

            foreach (Process proc in running)
            {
                proc.Kill();
                proc.WaitForExit();
            }
            return true;
        }

        private static void InternetExplorer(bool on)
        {
            using (RegistryKey RegCU = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings"))
            {
                if (on)
                {
                    RegCU.SetValue("ProxyEnable", 1, RegistryValueKind.DWord);
                    RegCU.SetValue("ProxyServer", Address);
                }
                else if (Address.Equals(RegCU.GetValue("ProxyServer")))
                {
                    RegCU.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
                    RegCU.DeleteValue("ProxyServer", false);
                }
            }
        }

        private static void Firefox(bool on)
        {
            string profiles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "Firefox", "Profiles");
            if (!Directory.Exists(profiles))
                return;

            foreach (string profile in Directory.GetDirectories(profiles))
                Edit(Path.Combine(profile, "user.js"), null, FirefoxPrefs, on);
        }

        private static void Opera(bool on)
        {
            Edit(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Opera", "Opera", "operaprefs.ini"), "[Proxy]", OperaPrefs, on);
        }

        //Takes our lines out of a settings file and, when on, writes them again at the end of the
        //file or right below their section header, which is added when missing.
        private static void Edit(string file, string section, string[] ours, bool on)
        {
            if (!Directory.Exists(Path.GetDirectoryName(file)))
                return;

            List<string> lines = File.Exists(file) ? new List<string>(File.ReadAllLines(file)) : new List<string>();
            lines.RemoveAll(l => Array.IndexOf(ours, l.Trim()) >= 0);

            if (on)
            {
                int at = lines.Count;
                if (section != null)
                {
                    at = lines.FindIndex(l => l.Trim().Equals(section, StringComparison.OrdinalIgnoreCase)) + 1;
                    if (at == 0)
                    {
                        lines.Add(section);
                        at = lines.Count;
                    }
                }
                lines.InsertRange(at, ours);
            }

            if (on || File.Exists(file))
                File.WriteAllLines(file, lines.ToArray());
        }
    }
}
