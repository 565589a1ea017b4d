using System;
using alveTro.NetHook;

namespace alveTro.Examples
{
    /// <summary>
    /// Example: NetWatch [ActiveInterval in ms]
    /// Prints active or idle on each ActiveChange until Enter is pressed.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Hook hook = new Hook();
            if (args.Length > 0)
                hook.ActiveInterval = int.Parse(args[0]);
            hook.ActiveChange += delegate { Console.WriteLine(DateTime.Now.ToLongTimeString() + (hook.IsActive ? " active" : " idle")); };
            hook.Init();
            Console.WriteLine("Watching the network; press Enter to stop.");
            Console.ReadLine();
        }
    }
}
