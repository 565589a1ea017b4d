using System;
using System.Collections.Generic;
using System.Linq;

namespace alveTro.NetHook
{
    public class Hook
    {
        /// <summary>
        /// NetActive boolean value
        /// </summary>
        bool intNetActive = false;
        /// <summary>
        /// Increment timer for NetActive probe
        /// </summary>
        System.Timers.Timer timerCheck = new System.Timers.Timer();
        /// <summary>
        /// Dormant timer for NetActive probe
        /// </summary>
        System.Timers.Timer timerDormant = new System.Timers.Timer();
        /// <summary>
        /// List of network interfaces
        /// </summary>
        System.Net.NetworkInformation.NetworkInterface[] nicArray = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
        /// <summary>
        /// List of bytes of network interfaces at last probe
        /// </summary>
        List<long> intSent = new List<long>();
        /// <summary>
        /// Local variable for returning and setting dormant value for timerDormant
        /// </summary>
        int varDormant = 3000;
        /// <summary>
        /// Lock shared by both timer handlers, which run on separate pool threads
        /// </summary>
        object varLock = new object();
        /// <summary>
        /// Time of the last restart of timerDormant
        /// </summary>
        DateTime varRestart = DateTime.MinValue;
        /// <summary>
        /// Initializes network interface statistics
        /// </summary>
        public void Init()
        {
            //Setting initial interface byte values
            for (int i = 0; i < nicArray.Count(); i++)
            {
                // Read after Init, so the first tick compares against the counters taken here
                // rather than zero.
                intSent.Add(nicArray[i].GetIPv4Statistics().BytesSent); //Adding new initial value for next interface
            }
            //Setting timer parameters, enabling, and starting
            timerCheck.Elapsed += new System.Timers.ElapsedEventHandler(OnCheckTimedEvent);
            timerCheck.Interval = 750;
            timerCheck.Enabled = true;
            timerCheck.Start();
            //Setting timer parameters and enabling
            timerDormant.Elapsed += new System.Timers.ElapsedEventHandler(OnDormantTimedEvent);
            // The dormant timer is enabled here without any traffic; when it elapses while the
            // network is still idle, it raises no event.
            timerDormant.Interval = varDormant;
            timerDormant.Enabled = true;
        }
        /// <summary>
        /// Main function to run when the check timer increments
        /// </summary>
        void OnCheckTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            // Indices line up with intSent because both are filled from the same nicArray in one
            // pass, in the same order; NICUpdate rebuilds them together to keep that so.
            for (int i = 0; i < nicArray.GetUpperBound(0) + 1; i++) //Scan of all network interfaces
            {
                if (!nicArray[i].Name.ToLower().Contains("loopback")) //Discard 'loopback' interface from being monitored
                {
                    try //Try without updating NIC array
                    {
                        // The delta is measured from the value stored at the previous tick, every
                        // 750 ms, so less than 64 bytes sent in one tick never marks the network
                        // active. Example: 1000 then 1070 gives 70, which counts.
                        if (nicArray[i].GetIPv4Statistics().BytesSent - intSent[i] >= 64) //If the byte difference is at least 64 bytes (to discount broadcasting or routing protocols)
                        lock (varLock) //The dormant handler may not run in between
                        {
                            if (!intNetActive) //If the network was not previously active
                            {
                                intNetActive = true; //Change the network status to active
                                if (ActiveChange != null) ActiveChange(); //Raise the change event
                            }
                            // Every qualifying tick restarts the dormant countdown, so the idle
                            // event fires only after varDormant ms pass with no tick reaching the
                            // threshold.
                            timerDormant.Stop(); //Stop timer
                            // Reassigning the interval here applies any new ActiveInterval value
                            // from the next restart on.
                            timerDormant.Interval = varDormant; //Reset timer to initial value
                            timerDormant.Start(); //Restart timer
                            varRestart = DateTime.Now;
                        }
                        // Stored even when under the threshold, so small amounts never add up
                        // across ticks.
                        intSent[i] = nicArray[i].GetIPv4Statistics().BytesSent; //Setting new byte value
                    }
                    catch //On exception, update NIC array
                    {
                        // Rebuilding both lists inside the loop means later iterations read the
                        // new arrays; an index past the new count throws again and rebuilds again.
                        NICUpdate();
                    }
                }
            }
        }
        /// <summary>
        /// Update bound NIC array and reset byte arrays
        /// </summary>
        void NICUpdate()
        {
            intSent = new List<long>(); //Null byte array
            nicArray = null; //Null NIC array
            nicArray = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces(); //Re-acquire NIC array
            for (int i = 0; i < nicArray.Count(); i++) //Populate byte array with latest value
            {
                intSent.Add(nicArray[i].GetIPv4Statistics().BytesSent);
            }
        }
        /// <summary>
        /// Main function to run when the dormant timer increments
        /// </summary>
        void OnDormantTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a timer thread, the same as the check handler; both take varLock around the
            // flag, so the events follow the status changes in order.
            lock (varLock)
            {
                // An elapse signalled before the last restart is stale; the restarted countdown
                // runs on and raises the idle change when it is due.
                if (e.SignalTime <= varRestart)
                    return;
                if (intNetActive) //Only a change from active raises the event
                {
                    intNetActive = false; //Setting status to inactive
                    if (ActiveChange != null) ActiveChange(); //Raising event
                }
                timerDormant.Stop(); //Stopping timer
            }
        }
        /// <summary>
        /// Event delegate
        /// </summary>
        public delegate void EventHandler();
        /// <summary>
        /// Raise an event when the network changes between active and idle
        /// </summary>
        public event EventHandler ActiveChange;
        /// <summary>
        /// Status of whether the network is active or idle
        /// </summary>
        public bool IsActive
        {
            get
            {
                return intNetActive;
            }
        }
        /// <summary>
        /// Amount of time in ms without traffic after which the network is considered <b>idle</b>.
        /// </summary>
        public int ActiveInterval
        {
            get
            {
                return varDormant;
            }
            set
            {
                // Only read when the dormant timer is next restarted; the running countdown keeps
                // the old interval.
                varDormant = value;
            }
        }
    }
}
