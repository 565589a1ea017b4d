using System;
using alveTro.NetSvc;

namespace alveTro.CLRLink
{
    /// <summary>
    /// Console entry point that maps one command-line switch to one call into the NetSvc library,
    /// then ends the process; only the first argument is read.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            NetSvc.Compatibility compatibility;

            try
            {
                // Building Compatibility doubles as the check that the library loads; if it
                // throws, the catch below ends the process before any switch is read.
                compatibility = new NetSvc.Compatibility();
                Console.BackgroundColor = ConsoleColor.DarkBlue;
                Console.ForegroundColor = ConsoleColor.White;
                Console.Clear();
                Console.Title = "CLRLink";
                Console.WriteLine("========================================================");
                Console.WriteLine("Web Informer - CLRLink (Shell-MSIL Class Link)");
                Console.WriteLine("Copyright (c) 2007 Example Works(r) Corp.");
                Console.WriteLine("Version 1.0");
                Console.WriteLine("========================================================");
                Console.WriteLine();
                Console.WriteLine();
                Console.WriteLine("This application is used to link shell commands with");
                Console.WriteLine("Microsoft Intermediate Language DLL classes.");
                Console.WriteLine();
                Console.WriteLine("Loaded Module(s): 'alveTro.NetSvc.dll' Version: '" + compatibility.Version + "'");
                Console.WriteLine();
                Console.WriteLine();
            }
            catch
            {
                Console.WriteLine("Could not load MSIL class 'alveTro.NetSvc.dll'! Terminating...");
                // Exit code 1 lets a caller tell a load failure from success.
                Environment.Exit(1);
                return;
            }

            string param = null;

            try
            {
                // With no arguments args[0] throws, and the catch turns that into an empty switch,
                // which falls through to the usage text.
                param = args[0].Trim().ToLower();
            }
            catch
            {
                 param = "";
            }

            // The switch is already trimmed and lower-cased above, so matching ignores case and
            // surrounding spaces.
            if (param == "/release")
            {
                Console.WriteLine("Linking...");
                Console.WriteLine("#EXEC: alveTro.NetSvc.Config.Release(bool SafeMode = true)");

                Release();
                return;
            }

            if (param == "/release-unsafe")
            {
                Console.WriteLine("Linking...");
                Console.WriteLine("#EXEC: alveTro.NetSvc.Config.Release(bool SafeMode = false)");
                
                ReleaseUnsafe();
                return;
            }
            
            if (param == "/activate")
            {
                Console.WriteLine("Linking...");
                Console.WriteLine("#EXEC: alveTro.NetSvc.Config.Activate(bool SafeMode = true)");
                
                Activate();
                return;
            }

            if (param == "/activate-unsafe")
            {
                Console.WriteLine("Linking...");
                Console.WriteLine("#EXEC: alveTro.NetSvc.Config.Activate(bool SafeMode = false)");
                
                ActivateUnsafe();
                return;
            }
            
            if (param == "/compatibility")
            {
                Console.WriteLine("Linking...");
                Console.WriteLine("#RTRN: alveTro.NetSvc.Config.BrowserVersion()");
                
                Compatibility();
                return;
            }

            if(param == "/gui-setup")
            {
                GUISetup();
                return;
            }

            if (param == "/gui-version")
            {
                GUICompat();
                return;
            }

            Console.WriteLine("Missing or invalid command argument.");
            Console.WriteLine("Usage: CLRLink /[void/function name]");
            Environment.Exit(0);
        }

        /// <summary>
        /// Opens frmCompatibility modally and returns after it closes; a failure is printed instead
        /// of thrown. Unlike the other handlers it does not call Environment.Exit, so Main returns
        /// normally.
        /// </summary>
        static void GUICompat()
        {
            try
            {
                Console.WriteLine("Linking...");
                Console.WriteLine("#FORM: alveTro.NetSvc.frmCompatibility.ShowDialog()");

                frmCompatibility frm = new frmCompatibility();
                frm.ShowDialog();
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Opens frmSetup modally; errors are printed, and the process ends when Main returns.
        /// </summary>
        static void GUISetup()
        {
            try
            {
                Console.WriteLine("Linking...");
                Console.WriteLine("#FORM: alveTro.NetSvc.frmSetup.ShowDialog()");

                frmSetup frm = new frmSetup();
                frm.ShowDialog();
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        static void Activate()
        {
            try
            {
                alveTro.NetSvc.Config.Activate act = new NetSvc.Config.Activate();
                // true selects safe mode and false unsafe mode, as the "#EXEC" line printed by
                // Main shows.
                act.All(true);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // Exit code 1 tells a calling script that All failed.
                Environment.Exit(1);
            }

            Environment.Exit(0);
        }

        static void ActivateUnsafe()
        {
            try
            {
                alveTro.NetSvc.Config.Activate act = new NetSvc.Config.Activate();
                act.All(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Environment.Exit(1);
            }

            Environment.Exit(0);
        }

        static void Compatibility()
        {
            try
            {
                NetSvc.Config.BrowserVersion bv = new NetSvc.Config.BrowserVersion();

                // Each of these calls runs before its Version property is read; the output lines
                // rely on that order.
                bv.Firefox();
                bv.InternetExplorer();
                bv.Opera();

                // A version of -1 prints as "<non-existant>". Replace acts on the text, so any
                // "-1" inside a longer value is also replaced.
                Console.WriteLine("> FIREFOX_ " + bv.VersionFirefox.Replace("-1", "<non-existant>"));
                Console.WriteLine("> IEXPLORE " + bv.VersionInternetExplorer.Replace("-1", "<non-existant>"));
                Console.WriteLine("> OPERA___ " + bv.VersionOpera.Replace("-1", "<non-existant>"));
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            Environment.Exit(0);
        }

        static void Release()
        {
            try
            {
                NetSvc.Config.Release rl = new NetSvc.Config.Release();
                rl.All(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Environment.Exit(1);
            }

            Environment.Exit(0);
        }

        static void ReleaseUnsafe()
        {
            try
            {
                NetSvc.Config.Release rl = new NetSvc.Config.Release();
                // false selects unsafe mode, as the "#EXEC" line printed by Main shows.
                rl.All(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Environment.Exit(1);
            }

            Environment.Exit(0);
        }
    }
}
