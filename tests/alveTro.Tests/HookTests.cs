using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using alveTro.NetHook;
using Xunit;

namespace alveTro.Tests
{
    public class HookTests
    {
        [Fact]
        public void ActiveChange_FiresActiveOnTrafficThenIdleAfterTheInterval()
        {
            Hook hook = new Hook { ActiveInterval = 1500 };
            BlockingCollection<bool> changes = new BlockingCollection<bool>();
            hook.ActiveChange += () => changes.Add(hook.IsActive);
            hook.Init();

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                using (Socket server = listener.AcceptSocket())
                    client.GetStream().Write(new byte[64 * 1024], 0, 64 * 1024);
            }
            listener.Stop();

            // The test host's own traffic on this machine may add changes of its own, so the test
            // waits for an idle change that follows an active one.
            bool state, sawActive = false, idleAfterActive = false;
            while (!idleAfterActive && changes.TryTake(out state, 5000))
            {
                idleAfterActive = sawActive && !state;
                sawActive |= state;
            }
            Assert.True(idleAfterActive);
        }
    }
}
