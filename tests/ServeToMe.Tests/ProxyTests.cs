using System.Collections.Generic;
using ServeToMe.Server.Proxy;
using Xunit;

namespace ServeToMe.Tests
{
    public class ProxyTests : FreshSetup
    {
        [Fact]
        public void FollowsTheServerFromNotInstalledToConnectedAndBack()
        {
            int port = FreePort();
            WriteActiveSettings(port);
            Assert.Equal("NotInstalled", UiContext.Proxy.GetType().Name);
            using (new StandInServer())
            {
                Assert.True(UiContext.WaitFor(() => GlobalParent.Instance.ServerProxy.IsRunning));
                Assert.Equal(port, UiContext.Run(() => GlobalParent.Instance.ServerProxy.Settings.ServerPort));
                Dictionary<string, object> ipv4 = UiContext.Run(() => GlobalParent.Instance.ServerProxy.Status.IPv4AddressesByAdapterName);
                Assert.Equal(new List<object>() { "127.0.0.1" }, ipv4["lo"]);

                UiContext.Run(() => GlobalParent.Instance.ServerProxy.Cancel());
                Assert.True(UiContext.WaitFor(() => !GlobalParent.Instance.ServerProxy.IsRunning));
                Assert.Equal("NotInstalled", UiContext.Proxy.GetType().Name);
            }
        }
    }
}
