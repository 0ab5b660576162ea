using NUnit.Framework;
using quasanix.purifier_api.distillerdata;

namespace PurifierApi.Tests
{
    // The user's preferences: the search servers with their default, as the preferences dialog
    // replaces them.
    [TestFixture]
    public class PreferencesTests
    {
        [Test]
        public void ServerList_RefilledWithFewerServersHasADefault()
        {
            var servers = new MascotServers();
            servers.Add(new MascotServer { URL = "http://one.invalid/cgi/" });
            servers.Add(new MascotServer { URL = "http://two.invalid/cgi/" });
            servers.SetDefaultServer(new MascotServer { URL = "http://three.invalid/cgi/" });

            servers.Clear();
            var only = new MascotServer { URL = "http://four.invalid/cgi/" };
            servers.Add(only);
            Assert.AreSame(only, servers.DefaultServer);
        }
    }
}
