/*
 * Exercises the admin EcoSpace against the server at TestServer.Url. It covers storing an
 * application record and reading it back through a second space, choosing the SSL or non-SSL
 * endpoint configuration and the client credentials, pooling spaces through Borrow and the two
 * return calls, the build date, and the application checksum. Common keeps the server URL
 * statically, so most tests set it first, before any mapper is built. Connect and
 * ConnectAndReadCredentials see the WCF channel factory by subscribing to WCFFactoryCreated before
 * the space is activated and refreshed.
 */
using System;
using System.Linq;
using System.ServiceModel.Description;
using AppCompleteGeneric;
using AppCompleteGenericCommon;
using Eco.Services;
using Eco.Wcf.Client;
using Xunit;

namespace AppComplete.Tests
{
    public class AdminTests
    {
        [Fact]
        public void AdminSpacePersistsThroughTheAdminService()
        {
            Common.SetServerUrl(TestServer.Url);
            AppCompleteAdminEcoSpace first = new AppCompleteAdminEcoSpace() { Active = true };
            // Refresh runs before EnsureApp so that an A1 application already on the server is
            // loaded first.
            first.Refresh();
            ACApplication app = ACApplication.EnsureApp(first, DatabaseIdentity.A1);
            app.ServerMode = ServerMode.ModeAHistory;
            first.UpdateDatabase();
            // An empty dirty list after UpdateDatabase shows every change was written to the
            // server.
            Assert.Empty(first.DirtyList.AllDirtyObjects());

            // A fresh space has no objects of its own, so finding A1 here shows the record and its
            // ServerMode were stored.
            AppCompleteAdminEcoSpace second = new AppCompleteAdminEcoSpace() { Active = true };
            second.Refresh();
            ACApplication found = second.GetEcoService<IExtentService>().AllInstances<ACApplication>().Single(a => a.DatabaseIdentity == "A1");
            Assert.Equal(ServerMode.ModeAHistory, found.ServerMode);
            // EnsureApp hands back the existing A1 object rather than a new one.
            Assert.Same(found, ACApplication.EnsureApp(second, DatabaseIdentity.A1));

            string fullUri, usedUrl;
            // fullUri is the admin service path appended to the base URL, and usedUrl is the base
            // alone.
            second.GetTheUsedUrl(out fullUri, out usedUrl);
            Assert.Equal(TestServer.Url + "admin/AppCompleteGenericPMPWCF.svc", fullUri);
            Assert.Equal(TestServer.Url, usedUrl);
        }

        [Fact]
        public void AdminEndpointAndCredentials()
        {
            // The https scheme selects the SSL endpoint configuration, and each mapper keeps the
            // URL it was built with, so both mappers are built before the comparisons.
            Common.SetServerUrl("https://server.test/");
            PersistenceMapperWCFClient ssl = (PersistenceMapperWCFClient)new PMPForAdmin().PersistenceMapper;
            Common.SetServerUrl(TestServer.Url);
            PersistenceMapperWCFClient nossl = (PersistenceMapperWCFClient)new PMPForAdmin().PersistenceMapper;
            Assert.Equal("https://server.test/admin/AppCompleteGenericPMPWCF.svc", ssl.Uri);
            Assert.Equal("AppCompleteGeneric.AppCompleteGenericPMPWCF", ssl.EndpointConfigurationName);
            Assert.Equal("AppCompleteGeneric.AppCompleteGenericPMPWCF_nossl", nossl.EndpointConfigurationName);

            // With no user credentials set, the client sends the user name local and a locally
            // generated password.
            Assert.Equal("local:" + AppCompleteAdminEcoSpace.GetTheLocalGeneratedPWD(), ConnectAndReadCredentials(nossl));
            Assert.StartsWith("BasicHttps", Connect(ssl, f => f.Endpoint.Binding.GetType().Name));
            AppCompleteAdminEcoSpace.SetUserCredentials("anna", "secret");
            // Credentials are static, so the finally clears them even when the assertion fails.
            try
            {
                Assert.Equal("anna:secret", ConnectAndReadCredentials((PersistenceMapperWCFClient)new PMPForAdmin().PersistenceMapper));
            }
            finally
            {
                AppCompleteAdminEcoSpace.SetUserCredentials(null, null);
            }
        }

        /// <summary>Connects the client through an admin EcoSpace and gives what the factory it created reads.</summary>
        static string Connect(PersistenceMapperWCFClient client, Func<System.ServiceModel.ChannelFactory, string> read)
        {
            string result = null;
            // The handler must be attached before activation; result stays null if no factory is
            // created while the space connects.
            client.WCFFactoryCreated += (s, e) => result = read(e.Factory);
            AppCompleteAdminEcoSpace es = new AppCompleteAdminEcoSpace();
            es.SetPMapperForValidation(client);
            es.Active = true;
            es.Refresh();
            return result;
        }

        /// <summary>
        /// Joins the user name and password from the factory's ClientCredentials behaviour as
        /// user:password.
        /// </summary>
        static string ConnectAndReadCredentials(PersistenceMapperWCFClient client)
        {
            return Connect(client, f =>
            {
                ClientCredentials cc = f.Endpoint.Behaviors.Find<ClientCredentials>();
                return cc.UserName.UserName + ":" + cc.UserName.Password;
            });
        }

        [Fact]
        public void AdminPoolBorrowsReturnsAndDestructs()
        {
            Common.SetServerUrl(TestServer.Url);
            // DestructAllFree empties the pool so the Borrow calls below start with no free
            // spaces.
            AppCompleteAdminEcoSpace.DestructAllFree();
            AppCompleteAdminEcoSpace a = AppCompleteAdminEcoSpace.Borrow();
            AppCompleteAdminEcoSpace b = AppCompleteAdminEcoSpace.Borrow();
            Assert.NotSame(a, b);
            Assert.True(a.Active);
            AppCompleteAdminEcoSpace.BorrowedReturn(a);
            // A returned space is handed out again by the next Borrow.
            Assert.Same(a, AppCompleteAdminEcoSpace.Borrow());

            // BorrowedReturnAndDestruct deactivates the space instead of pooling it.
            AppCompleteAdminEcoSpace.BorrowedReturnAndDestruct(b);
            Assert.False(b.Active);

            // Back-dating the private creation time by 11 minutes makes BorrowedReturn deactivate
            // a, so the next Borrow has to build a new space.
            typeof(AppCompleteAdminEcoSpace).GetField("_creationTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(a, DateTime.Now.AddMinutes(-11));
            AppCompleteAdminEcoSpace.BorrowedReturn(a);
            Assert.False(a.Active);
            AppCompleteAdminEcoSpace c = AppCompleteAdminEcoSpace.Borrow();
            Assert.NotSame(a, c);

            AppCompleteAdminEcoSpace.BorrowedReturn(c);
            AppCompleteAdminEcoSpace.DestructAllFree();
            Assert.False(c.Active);
        }

        [Fact]
        public void BuildDateComesFromTheAutoNumberedVersion()
        {
            // BuildDate is formatted yyyyMMdd HH:mm, and the test allows up to two days between
            // the build and the run.
            DateTime built = DateTime.ParseExact(AppCompleteAdminEcoSpace.BuildDate(), "yyyyMMdd HH:mm", null);
            Assert.True(Math.Abs((DateTime.Now - built).TotalDays) < 2, built.ToString());
        }

        [Fact]
        public void ApplicationChecksumFollowsTheCurrentVersion()
        {
            AppCompleteAdminEcoSpace es = new AppCompleteAdminEcoSpace() { Active = true };
            ACApplication app = ACApplication.EnsureApp(es, DatabaseIdentity.A0);
            // An application with no current version gives an empty checksum string.
            Assert.Equal("", app.GetCurrentCheckSumstring());
            app.CurrentVersion = new ACApplicationVersion(es) { ModlrFile = TestServer.Model() };
            string v1 = app.GetCurrentCheckSumstring();
            app.CurrentVersion = new ACApplicationVersion(es) { ModlrFile = TestServer.Model("Extra") };
            // A model with one extra class gives a different checksum, so the checksum follows the
            // current version's model file.
            Assert.NotEqual(v1, app.GetCurrentCheckSumstring());
            // Unknown is not a slot, so EnsureApp throws.
            Assert.Throws<Exception>(() => ACApplication.EnsureApp(es, DatabaseIdentity.Unknown));
        }
    }
}
