/*
 * Tests Common's static state: server URL normalisation and history, slot identity conversions,
 * the logging hook and remembered errors, the app bridge, the embedded type dictionary, and the
 * title and path settings. Common is shared by every test, so the assembly-wide CollectionBehavior
 * turns off parallel runs. Tests restore the server URL or the bridge before they finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppCompleteGenericCommon;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppComplete.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ServerAddressGetsSlashSslAndHistory()
        {
            // The count is read first because other tests have already added entries.
            int before = Common.GetUrlHistory().Count;
            Common.SetServerUrl("http://localhost:8181");
            Common.SetServerUrl("http://localhost:8181");
            // A trailing slash is added.
            Assert.Equal("http://localhost:8181/", Common.GetServerUrl());
            Assert.False(Common.ServerUsesSSL());
            // A file URL is replaced by the local https address, which then counts as SSL.
            Common.SetServerUrl("file:///C:/app/index.html");
            Assert.Equal("https://localhost:44301/", Common.GetServerUrl());
            Assert.True(Common.ServerUsesSSL());
            // The three calls add two history entries, and the one at before + 1 records the file
            // URL.
            Assert.Equal(before + 2, Common.GetUrlHistory().Count);
            Assert.EndsWith("newurl:file:///C:/app/index.html", Common.GetUrlHistory()[before + 1]);
            // Restores the shared URL for later tests.
            Common.SetServerUrl(TestServer.Url);
        }

        [Fact]
        public void SlotIdentities()
        {
            // Each slot identity survives a round trip through its string form.
            foreach (DatabaseIdentity dbid in Common.GetDBIdentitiesAsArray())
                Assert.Equal(dbid, Common.GetDatabaseIdFromString(Common.GetDBIdentityString(dbid)));
            Assert.Equal(new[] { DatabaseIdentity.A0, DatabaseIdentity.A1, DatabaseIdentity.A2 }, Common.GetDBIdentitiesAsArray());
            Assert.Equal("admin", Common.GetDBIdentityString(DatabaseIdentity.Admin));
            // A3 is not a slot, so it maps to Unknown without an error; turning Unknown back into
            // a string throws.
            Assert.Equal(DatabaseIdentity.Unknown, Common.GetDatabaseIdFromString("A3"));
            Assert.Throws<Exception>(() => Common.GetDBIdentityString(DatabaseIdentity.Unknown));
        }

        [Fact]
        public void EveryLoggingFormReachesTheHook()
        {
            Exception x = new InvalidOperationException("boom");
            // Each logging call must reach LoggingHook once, in call order.
            List<LoggingEventArgs> seen = TestServer.CaptureLog(() =>
            {
                Common.CentralLogging("text");
                Common.CentralLogging(x);
                Common.CentralLogging("intro", x);
                Common.CentralLogging("dbg", null, true);
                Common.DebugInfo("info");
            });
            // An exception logged on its own is introduced by its type name and message.
            Assert.Equal(new[] { "text", "InvalidOperationException boom", "intro", "dbg", "info" }, seen.ConvertAll(e => e.Intro));
            Assert.Same(x, seen[1].E);
            Assert.True(seen[3].Debug);
            // The stored entry ends with a space and the message, so some prefix is put in front
            // of it.
            Common.RememberThisError("disk full");
            Assert.EndsWith(" disk full", Common.GetRememberdErros()[Common.GetRememberdErros().Count - 1]);
        }

        /// <summary>
        /// Records each void bridge call as text so the order can be checked; the sync-block call
        /// returns a string built from its arguments.
        /// </summary>
        class RecordingBridge : IAppBridge
        {
            public List<string> Calls = new List<string>();
            public void EnsureVersioningTablesInDB(string dbidstr) { Calls.Add("versioning " + dbidstr); }
            public void EnsureMDrivenServerSynk(string dbidstr) { Calls.Add("synk " + dbidstr); }
            public string GetSpecificSyncBlockForDebug(string appslot, int id) { return "block " + appslot + id; }
            public void GetModelFromMaster(string appslot) { Calls.Add("master " + appslot); }
            public void UseWindowsAuthentication() { Calls.Add("windows"); }
            public void UseFormsAuthentication() { Calls.Add("forms"); }
        }

        [Fact]
        public void AppBridgeGetsTheCallsAndNoBridgeDoesNothing()
        {
            // With no bridge installed these calls do nothing, and the sync block comes back
            // empty.
            Common.InstallAppBridge(null);
            Common.EnsureMDrivenServerSynk("A0");
            Common.UseWindowsAuthentication();
            Assert.Equal("", Common.GetSpecificSyncBlockForDebug("A0", 1));

            RecordingBridge bridge = new RecordingBridge();
            Common.InstallAppBridge(bridge);
            try
            {
                Common.EnsureMDrivenServerSynk("A0");
                Common.EnsureVersioningTablesInDB("A1");
                Common.GetModelFromMaster("A2");
                Common.UseWindowsAuthentication();
                Common.UseFormsAuthentication();
                // The bridge's answer is passed through unchanged: A0 and 7 give block A07.
                Assert.Equal("block A07", Common.GetSpecificSyncBlockForDebug("A0", 7));
                // Each call reaches the bridge in the order made, with its slot string unchanged.
                Assert.Equal(new[] { "synk A0", "versioning A1", "master A2", "windows", "forms" }, bridge.Calls);
            }
            finally
            {
                // The bridge is static, so it is removed even if an assertion fails.
                Common.InstallAppBridge(null);
            }
        }

        [Fact]
        public void DataTypeDictionaryIsEmbedded()
        {
            Eco.ModelLayer.TypeDictionary td = Common.LoadTypeDictionary();
            // The dictionary maps model type names to CLR types.
            Assert.Equal(typeof(string), td["String"]);
            Assert.Equal(typeof(byte[]), td["Blob"]);
        }

        [Fact]
        public void AppSettings()
        {
            // With no AppName the title is the bare default, and a name is put in front of it with
            // a dash.
            Common.AppName = null;
            Assert.Equal("MDrivenServer", Common.GetAppTitle());
            Common.AppName = "Shop";
            Assert.Equal("Shop-MDrivenServer", Common.GetAppTitle());
            Assert.Equal(Path.GetTempPath(), Common.DirectoryForTempAss());
            Assert.Equal("Data Source=|DataDirectory|DatabaseCompact.sdf", Common.GetConnectionStringToBuildInCE());
            // App_Data lies under the current directory, and one level up once SetInServiceScope
            // has run.
            Assert.Equal(Directory.GetCurrentDirectory() + "\\App_Data", Common.GetFilePathToAppData());
            Common.SetInServiceScope();
            Assert.Equal(Directory.GetCurrentDirectory() + "\\..\\App_Data", Common.GetFilePathToAppData());
        }
    }
}
