using System;
using NUnit.Framework;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.settings;

namespace PurifierApi.Tests
{
    // The user's preferences: the search servers with their default, as the preferences dialog
    // replaces them, and the logins they hold; and the program's own settings.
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

        [Test]
        public void PasswordManager_HoldsTheLoginOfEachServerInThePreferences()
        {
            // Preferences read before the password manager is set up become its source of logins.
            var preferences = new DistillerData2(false);
            try
            {
                // The password as the preferences store it, already encrypted.
                preferences.MascotServers.Add(new MascotServer { URL = "http://secure.invalid/cgi/", Username = "jane", Password = " 104 97" });
                var manager = (PurifierPasswordManager)Activator.CreateInstance(typeof(PurifierPasswordManager), true);

                var login = manager.GetPassword(PasswordType_e.MASCOT_SECURITY, "http://secure.invalid", "", false);
                Assert.IsNotNull(login);
                Assert.AreEqual("jane", login.Username);
            }
            finally
            {
                PurifierPasswordManager.RSTPreferences = null;
            }
        }

        [Test]
        public void Settings_RemoteDesktopSwitchAndVirtualMachineModelsAreApart()
        {
            var settings = new PurifierSettings();
            string text;
            // The switch is held as a bool, off; the models as text.
            Assert.IsFalse(settings.TryGetStringValue(PurifierSettings.SettingsNames_e.ForceRDPMode, out text), text);
            Assert.IsTrue(settings.TryGetStringValue(PurifierSettings.SettingsNames_e.VMModelIDText, out text));
            Assert.AreEqual("Virtual Machine,VMware Virtual Platform,VirtualBox", text);
        }
    }
}
