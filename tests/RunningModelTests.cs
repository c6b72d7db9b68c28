/*
 * Tests the running-model EcoSpaces that serve each slot's published model. It covers per-slot
 * settings, the pool keyed by model checksum, history mode that versions classes, type systems
 * loaded from the started application, the mapping between slots and EcoSpace types, endpoint and
 * credential choice, the late-bound method service, and the non-UI separator. Most tests first
 * publish a model with TestServer.Publish and use the checksum it returns to borrow a space, which
 * is given back with ReturnEcoSpace. Static settings such as ServerMode, credentials and the
 * server URL are restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Description;
using System.Windows.Forms;
using AppCompleteGeneric;
using AppCompleteGenericCommon;
using Eco.ModelLayer;
using Eco.ObjectRepresentation;
using Eco.Services;
using Eco.UmlRt;
using Eco.Wcf.Client;
using EcoSpaceGenericx;
using Xunit;

namespace AppComplete.Tests
{
    public class RunningModelTests
    {
        [Fact]
        public void SlotSettingsOnePerSlotWithDefaults()
        {
            AppSlotSettings a2 = AppSlotSettings.GetAppSlotSettings(DatabaseIdentity.A2);
            // Settings are kept once per slot, so a second call returns the same object.
            Assert.Same(a2, AppSlotSettings.GetAppSlotSettings(DatabaseIdentity.A2));
            Assert.NotSame(a2, AppSlotSettings.GetAppSlotSettings(DatabaseIdentity.A0));
            Assert.Equal(DatabaseIdentity.A2, a2.DBId);
            // Defaults are an HTTPS connection, plain ModeA and the built-in CE connection string.
            Assert.Equal(ConnectionType.ModeHTTPS, a2.Conntype);
            Assert.Equal(ServerMode.ModeA, a2.ServerMode);
            Assert.Equal(Common.GetConnectionStringToBuildInCE(), a2.Connstr);
        }

        [Fact]
        public void PoolBuildsReusesAndDropsOldChecksums()
        {
            // Publish returns the checksum of A0's current model, and Borrow uses it to reuse or
            // build a matching space.
            string v1 = TestServer.Publish(DatabaseIdentity.A0, TestServer.Model());
            RunningModelEcoSpaceBase first = RunningModelEcoSpaceBase.Borrow(v1, TestServer.Model(), DatabaseIdentity.A0);
            // The slot decides the concrete EcoSpace type.
            Assert.IsType<RunningModelEcoSpace_A0>(first);
            Assert.True(first.Active);
            Assert.Equal(v1, first.CreationChecksum);
            // The slot name is the path segment in the service URL.
            Assert.Equal(TestServer.Url + "A0/AppCompleteGenericPMPWCF.svc", ((PersistenceMapperWCFClient)first.PersistenceMapper).Uri);
            RunningModelEcoSpaceBase.ReturnEcoSpace(first);
            // Returning deactivates the space but keeps it for the next Borrow with the same
            // checksum.
            Assert.False(first.Active);
            Assert.Same(first, RunningModelEcoSpaceBase.Borrow(v1, TestServer.Model(), DatabaseIdentity.A0));
            RunningModelEcoSpaceBase.ReturnEcoSpace(first);

            string v2 = TestServer.Publish(DatabaseIdentity.A0, TestServer.Model("Order"));
            // A different checksum gets a different space.
            RunningModelEcoSpaceBase second = RunningModelEcoSpaceBase.Borrow(v2, TestServer.Model("Order"), DatabaseIdentity.A0);
            Assert.NotSame(first, second);
            // freeWithFirst is the free count while first is still pooled.
            int freeWithFirst = RunningModelEcoSpaceBase.FreeEcoSpaceCount;
            RunningModelEcoSpaceBase.ReturnEcoSpace(second);
            RunningModelEcoSpaceBase third = RunningModelEcoSpaceBase.Borrow(v1, TestServer.Model(), DatabaseIdentity.A0);
            Assert.NotSame(first, third);
            // Returning second adds one free space, and borrowing v1 gives a new space yet leaves
            // the count at freeWithFirst, so first was taken out of the pool rather than reused.
            Assert.Equal(freeWithFirst, RunningModelEcoSpaceBase.FreeEcoSpaceCount);
            RunningModelEcoSpaceBase.ReturnEcoSpace(third);

            string cargo = TestServer.Publish(DatabaseIdentity.A0, TestServer.Model("Cargo"));
            TestServer.Publish(DatabaseIdentity.A0, TestServer.Model());
            // Cargo's version has been replaced by a later publish, yet borrowing with its
            // checksum and bytes still builds a space whose model has the Cargo class.
            RunningModelEcoSpaceBase older = RunningModelEcoSpaceBase.Borrow(cargo, TestServer.Model("Cargo"), DatabaseIdentity.A0);
            Assert.Contains("Cargo", ((EcoTypeSystem)older.GetEcoService<ITypeSystemService>().TypeSystem).Classes.Select(c => c.Name));
            RunningModelEcoSpaceBase.ReturnEcoSpace(older);
        }

        [Fact]
        public void HistorySlotVersionsEveryClass()
        {
            // The slot mode is shared state, so the finally puts it back to ModeA even if building
            // fails.
            AppSlotSettings.GetAppSlotSettings(DatabaseIdentity.A1).ServerMode = ServerMode.ModeAHistory;
            string v = TestServer.Publish(DatabaseIdentity.A1, TestServer.Model("Invoice"));
            List<string> log;
            try
            {
                log = TestServer.CaptureLog(() =>
                {
                    RunningModelEcoSpaceBase es = RunningModelEcoSpaceBase.Borrow(v, TestServer.Model("Invoice"), DatabaseIdentity.A1);
                    Assert.IsType<RunningModelEcoSpace_A1>(es);
                    RunningModelEcoSpaceBase.ReturnEcoSpace(es);
                }).ConvertAll(e => e.Intro);
            }
            finally
            {
                AppSlotSettings.GetAppSlotSettings(DatabaseIdentity.A1).ServerMode = ServerMode.ModeA;
            }
            // Building the A1 space logs a VERSIONED SET line for the model's Person class and the
            // added Invoice class, and none for Address.
            Assert.Contains("VERSIONED SET ON Person", log);
            Assert.Contains("VERSIONED SET ON Invoice", log);
            Assert.DoesNotContain("VERSIONED SET ON Address", log);
        }

        [Fact]
        public void TypeSystemOfSlotComesFromTheStartedApplication()
        {
            Common.SetServerUrl(TestServer.Url);
            // Without a started application for A2 no type system can be got, and the message
            // names the slot.
            Exception x = Assert.Throws<Exception>(() => RunningModelEcoSpace_A2.GetTypeSystemService());
            Assert.StartsWith("Cannot get a TypeSystem for slot A2", x.Message);
            // B7 is not a slot string, so it fails too.
            Assert.ThrowsAny<Exception>(() => { ITypeSystemService none; RunningModelEcoSpaceBase.EnsureETSandTSSForAX("B7", out none); });

            TestServer.Publish(DatabaseIdentity.A2, TestServer.Model("Ship"));
            ITypeSystemService tss = RunningModelEcoSpace_A2.GetTypeSystemService();
            Assert.Contains("Ship", ((EcoTypeSystem)tss.TypeSystem).Classes.Select(c => c.Name));
            // The service is cached and the same one is returned again.
            Assert.Same(tss, RunningModelEcoSpace_A2.GetTypeSystemService());
            // A type system maps back to its slot's string.
            Assert.Equal("A2", RunningModelEcoSpaceBase.GetTypestringFromTypeSystem(tss.TypeSystem));

            ITypeSystemService cached;
            // While A2's version is unchanged, EnsureETSandTSSForAX returns the cached type
            // system.
            Assert.Same(tss.TypeSystem, RunningModelEcoSpaceBase.EnsureETSandTSSForAX("A2", out cached));
            TestServer.Publish(DatabaseIdentity.A2, TestServer.Model("Boat"));
            // After Boat is published, it returns a type system built from the new model.
            IEcoTypeSystem next = RunningModelEcoSpaceBase.EnsureETSandTSSForAX("A2", out cached);
            Assert.Contains("Boat", ((EcoTypeSystem)next).Classes.Select(c => c.Name));
        }

        [Fact]
        public void SlotAndEcoSpaceType()
        {
            // Each slot maps to an EcoSpace type and back.
            foreach (DatabaseIdentity dbid in Common.GetDBIdentitiesAsArray())
                Assert.Equal(dbid, RunningModelEcoSpaceBase.GetDBIdFromType(RunningModelEcoSpaceBase.GetTypeFromDBId(dbid)));
            Assert.Equal(typeof(RunningModelEcoSpace_A1), RunningModelEcoSpaceBase.GetTypeFromDBId(DatabaseIdentity.A1));
            // The admin EcoSpace type maps to Admin, Admin has no running-model type, and an
            // unrelated type throws.
            Assert.Equal(DatabaseIdentity.Admin, RunningModelEcoSpaceBase.GetDBIdFromType(typeof(AppCompleteAdminEcoSpace)));
            Assert.Null(RunningModelEcoSpaceBase.GetTypeFromDBId(DatabaseIdentity.Admin));
            Assert.Throws<Exception>(() => RunningModelEcoSpaceBase.GetDBIdFromType(typeof(string)));
        }

        [Fact]
        public void RunningSpaceCredentialsAndEndpoint()
        {
            string v = TestServer.Publish(DatabaseIdentity.A0, TestServer.Model());
            // Credentials apply to all running spaces; the finally clears them and restores the
            // URL.
            RunningModelEcoSpaceBase.SetUserCredentials("bob", "pw");
            try
            {
                RunningModelEcoSpaceBase es = RunningModelEcoSpaceBase.Borrow(v, TestServer.Model(), DatabaseIdentity.A0);
                // With the http test URL the non-SSL configuration is chosen.
                Assert.Equal("AppCompleteGeneric.AppCompleteGenericPMPWCF_nossl", ((PersistenceMapperWCFClient)es.PersistenceMapper).EndpointConfigurationName);
                RunningModelEcoSpaceBase.ReturnEcoSpace(es);
                Common.SetServerUrl("https://server.test/");
                // Builds a space straight from a model layer rather than through the pool, and it
                // takes the https URL just set.
                es = RunningModelEcoSpaceBase.PrototypeRunGetNewRunningModelEcoSpace_Typed(v, RunningModelEcoSpaceBase.GetModelLayerForACApplicationVersion(TestServer.Model(), null, ServerMode.ModeA), null, new System.Text.StringBuilder(), ref _noErrors, "A0");
                PersistenceMapperWCFClient ssl = (PersistenceMapperWCFClient)es.PersistenceMapper;
                Assert.Equal("https://server.test/A0/AppCompleteGenericPMPWCF.svc", ssl.Uri);
                Assert.Equal("AppCompleteGeneric.AppCompleteGenericPMPWCF", ssl.EndpointConfigurationName);
                string cred = null;
                // The handler is attached before activation so it sees the factory created when
                // the space connects.
                ssl.WCFFactoryCreated += (s, e) =>
                {
                    ClientCredentials cc = e.Factory.Endpoint.Behaviors.Find<ClientCredentials>();
                    cred = cc.UserName.UserName + ":" + cc.UserName.Password;
                };
                es.Active = true;
                es.Refresh();
                Assert.Equal("bob:pw", cred);
            }
            finally
            {
                RunningModelEcoSpaceBase.SetUserCredentials(null, null);
                Common.SetServerUrl(TestServer.Url);
            }
        }

        /// <summary>
        /// Only a ref target for the prototype call.
        /// </summary>
        static bool _noErrors;

        /// <summary>
        /// Minimal IClassifier named Person and an IMethod whose ReturnType can be set, used to
        /// call Execute.
        /// </summary>
        class Classifier : IClassifier { public string Name { get { return "Person"; } } }
        class Method : IMethod { public IClassifier ReturnType { get; set; } }

        [Fact]
        public void LateBoundMethodGivesNullOfItsReturnType()
        {
            string v = TestServer.Publish(DatabaseIdentity.A0, TestServer.Model());
            RunningModelEcoSpaceBase es = RunningModelEcoSpaceBase.Borrow(v, TestServer.Model(), DatabaseIdentity.A0);
            try
            {
                Classifier person = new Classifier();
                // The late-bound service returns an element with no object, typed as the method's
                // return type.
                IElement result = es.GetEcoService<IExternalLateBoundService>().Execute(null, null, new Method() { ReturnType = person }, null);
                Assert.Null(result.AsObject);
                Assert.Same(person, result.UmlType);
                // Execute on the space gives null for a method with no return type.
                Assert.Null(es.Execute(null, null, new Method(), null));
            }
            finally
            {
                RunningModelEcoSpaceBase.ReturnEcoSpace(es);
            }
        }

        [Fact]
        public void HistoryModelMarksEveryClassVersioned()
        {
            // Builds the model layer from the test model in plain ModeA, where Person is not
            // versioned.
            ModlrExtendedModelLayer.EcoModelLayerSpace_WithDiagrams ems = RunningModelEcoSpaceBase.GetModelLayerForACApplicationVersion(TestServer.Model(), null, ServerMode.ModeA);
            IList<Class> classes = ems.Ocl.Evaluate("Class.allinstances").GetAsIList<Class>();
            Assert.False(classes.Single(c => c.Name == "Person").GetTaggedValueBool(EcoTaggedValues.Versioned.Tag));
            // TurnEMSIntoHistoryModel sets the Versioned tag on each class in place, so the list
            // read before it shows the change.
            RunningModelEcoSpaceBase.TurnEMSIntoHistoryModel(ems);
            Assert.All(classes, c => Assert.True(c.GetTaggedValueBool(EcoTaggedValues.Versioned.Tag)));
            // An attribute of type Money makes loading the model throw.
            Assert.ThrowsAny<Exception>(() => RunningModelEcoSpaceBase.GetModelLayerForACApplicationVersion(System.Text.Encoding.UTF8.GetBytes("<Model><Class Name=\"X\"><Attribute Name=\"A\" Type=\"Money\"/></Class></Model>"), null, ServerMode.ModeA));
        }

        [Fact]
        public void NonUISeparatorLogsAndAnswersNo()
        {
            // Without a UI, message boxes are logged and answered No, exception dialogs are logged
            // as type and message, and settings are not kept.
            UISeparatorImp sep = new UISeparatorImp();
            List<LoggingEventArgs> log = TestServer.CaptureLog(() =>
            {
                Assert.Equal(DialogResult.No, sep.MessageBoxShow("Save?", "Title", MessageBoxButtons.YesNo, MessageBoxIcon.Question));
                sep.MessageBoxShow("plain");
                sep.ExceptionDialogShow(new ArgumentException("bad"));
                sep.ModlrSettingsSetSettingAppWide("key", "value");
                Assert.Equal("", sep.ModlrSettingsGetSetting("key"));
            });
            // The settings calls add nothing to the log.
            Assert.Equal(new[] { "Save?", "plain", "ArgumentException bad" }, log.Select(e => e.Intro));
        }
    }
}
