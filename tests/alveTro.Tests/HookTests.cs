using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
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
            Thread.Sleep(1000);

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                using (Socket server = listener.AcceptSocket())
                    client.GetStream().Write(new byte[64 * 1024], 0, 64 * 1024);
            }
            listener.Stop();

            // An idle change can come first: the dormant timer runs from Init on.
            bool state;
            do Assert.True(changes.TryTake(out state, 5000)); while (!state);
            Assert.True(changes.TryTake(out state, 5000));
            Assert.False(state);
        }
    }
}
