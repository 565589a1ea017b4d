using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace alveTro.Tests
{
    static class Forms
    {
        // Mono posts every window's BeginInvoke work to the thread that made the first window, so all
        // windows of the tests live on this one thread, as they live on a program's main thread.
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Forms()
        {
            Thread ui = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        // Runs a test's window code on that thread and waits for it; its failure is the test's.
        internal static void Run(Action test)
        {
            ExceptionDispatchInfo failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { test(); }
                    catch (Exception ex) { failure = ExceptionDispatchInfo.Capture(ex); }
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null) failure.Throw();
        }

        // A control of the form, by its name, as the designer code names it.
        internal static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }
    }
}
