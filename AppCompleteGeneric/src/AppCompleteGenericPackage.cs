using System;
using System.Linq;
using System.Security.Cryptography;
using Eco.ObjectRepresentation;
using Eco.Services;
using AppCompleteGenericCommon;

namespace AppCompleteGeneric
{
    /// <summary>
    /// The admin model: the package that AppCompleteAdminEcoSpace includes, and its classes.
    /// </summary>
    public class AppCompleteGenericPackage
    {
    }

    public enum ServerMode { ModeA, ModeAHistory }

    public enum ConnectionType { ModeHTTPS }

    /// <summary>
    /// The application of one slot on the admin server.
    /// </summary>
    public class ACApplication : ModelObject
    {
        public static class Eco_StateMachineConsts
        {
            public static class Started
            {
                public const string Name = "Started";
            }
        }

        public ACApplication(IEcoServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        string _databaseIdentity;
        public string DatabaseIdentity
        {
            get { return _databaseIdentity; }
            set { _databaseIdentity = value; MarkDirty(); }
        }

        string _state;
        public string State
        {
            get { return _state; }
            set { _state = value; MarkDirty(); }
        }

        ServerMode _serverMode;
        public ServerMode ServerMode
        {
            get { return _serverMode; }
            set { _serverMode = value; MarkDirty(); }
        }

        ACApplicationVersion _currentVersion;
        public ACApplicationVersion CurrentVersion
        {
            get { return _currentVersion; }
            set { _currentVersion = value; MarkDirty(); }
        }

        /// <summary>
        /// The checksum of the current version's model file, "" when there is no current version.
        /// </summary>
        public string GetCurrentCheckSumstring()
        {
            if (CurrentVersion == null || CurrentVersion.ModlrFile == null)
                return "";
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(CurrentVersion.ModlrFile)).Replace("-", "");
        }

        /// <summary>
        /// Finds the application of the slot in the space, or creates it.
        /// </summary>
        public static ACApplication EnsureApp(IEcoServiceProvider space, DatabaseIdentity dbid)
        {
            string dbidstr = Common.GetDBIdentityString(dbid);
            ACApplication app = space.GetEcoService<IExtentService>().AllInstances<ACApplication>().FirstOrDefault(x => x.DatabaseIdentity == dbidstr);
            if (app == null)
                app = new ACApplication(space) { DatabaseIdentity = dbidstr };
            return app;
        }
    }

    /// <summary>
    /// One version of an application's model.
    /// </summary>
    public class ACApplicationVersion : ModelObject
    {
        public ACApplicationVersion(IEcoServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        byte[] _modlrFile;
        public byte[] ModlrFile
        {
            get { return _modlrFile; }
            set { _modlrFile = value; MarkDirty(); }
        }
    }
}
