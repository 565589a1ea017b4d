using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Timers;

namespace alveTro.Debug {
   class Program {

      // ===========
      // EXECUTABLES
      // ===========
      static Timer timerCheck = new Timer();
      /// <summary>
      /// The adapter list is read once at startup, so adapters that appear later are never shown.
      /// </summary>
      static NetworkInterface[] nicArray = NetworkInterface.GetAllNetworkInterfaces();
      static List<long> intSent = new List<long>();

      // ========================
      // MISCELLANEOUS PROCEDURES
      // ========================
      static void Main(string[] args) {
         Console.Title = "Web Watcher - NIC Debugger";
         Console.BackgroundColor = ConsoleColor.DarkBlue;
         Console.ForegroundColor = ConsoleColor.White;

         // Pre-populate the sent byte array
         foreach (NetworkInterface n in nicArray) {
            intSent.Add(n.GetIPv4Statistics().BytesSent);
         }

         // Setup the timer
         timerCheck.Elapsed += new ElapsedEventHandler(OnCheckTimedEvent);
         // 250 ms gives the four redraws per second; Elapsed runs on a thread-pool thread, so a
         // slow redraw can overlap the next one.
         timerCheck.Interval = 250;
         timerCheck.Enabled = true;
         timerCheck.Start();

         // Bookend the main thread to keep the informer alive
         Console.ReadLine();
      }

      // ===================
      // EVENTS - TIMED OUTS
      // ===================
      private static void OnCheckTimedEvent(Object source, ElapsedEventArgs e) {
         // The screen is cleared and fully rewritten on every tick rather than updated in place.
         Header();

         // Output the relevant network adapter traffic
         for (int i = 0; i < (nicArray.GetUpperBound(0) + 1); i++) {
            // Loopback is matched by a case-insensitive substring of the name, so any adapter
            // whose name contains "loopback" is hidden.
            if (!nicArray[i].Name.ToLower().Contains("loopback")) {
               Console.WriteLine();
               Console.WriteLine("    " + nicArray[i].Name.ToUpper());
               // These are running IPv4 totals read fresh on each tick, not the change since the
               // last tick.
               Console.WriteLine("    Bytes Sent: " + nicArray[i].GetIPv4Statistics().BytesSent.ToString());
               Console.WriteLine("    Bytes Received: " + nicArray[i].GetIPv4Statistics().BytesReceived.ToString());
            }
         }
      }

      // ========================
      // MISCELLANEOUS PROCEDURES
      // ========================
      private static void Header() {
         Console.Clear();
         Console.WriteLine("========================================================");
         Console.WriteLine("Web Informer - NIC Debugger");
         Console.WriteLine("Copyright (c) 2007 Sample Systems(r) Inc.");
         Console.WriteLine("Version 1.0");
         Console.WriteLine("========================================================");
         Console.WriteLine();
      }
   }
}
