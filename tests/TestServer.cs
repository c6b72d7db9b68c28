/*
 * Helpers shared by the tests: the test server URL, the test model with an optional extra class,
 * publishing a model to a slot through the admin server, and capturing log events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppCompleteGeneric;
using AppCompleteGenericCommon;

namespace AppComplete.Tests
{
    /// <summary>Puts a slot's application on the admin server as started, with a model file as its current version.</summary>
    static class TestServer
    {
        public const string Url = "http://localhost:8181/";

        /// <summary>
        /// Reads TestModel.modlr from the output directory and, when a name is given, inserts an
        /// empty class element before the closing Model tag, so each name gives a different model
        /// and checksum.
        /// </summary>
        public static byte[] Model(string extraClass = null)
        {
            string xml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestModel.modlr"));
            if (extraClass != null)
                xml = xml.Replace("</Model>", "<Class Name=\"" + extraClass + "\" /></Model>");
            return System.Text.Encoding.UTF8.GetBytes(xml);
        }

        public static string Publish(DatabaseIdentity slot, byte[] model)
        {
            // Marks the slot's application Started with a new current version, saves it, and
            // returns the checksum the running-model pool keys on.
            Common.SetServerUrl(Url);
            AppCompleteAdminEcoSpace admin = AppCompleteAdminEcoSpace.Borrow();
            ACApplication app = ACApplication.EnsureApp(admin, slot);
            app.State = ACApplication.Eco_StateMachineConsts.Started.Name;
            app.CurrentVersion = new ACApplicationVersion(admin) { ModlrFile = model };
            // Saved before the space goes back to the pool.
            admin.UpdateDatabase();
            AppCompleteAdminEcoSpace.BorrowedReturn(admin);
            return app.GetCurrentCheckSumstring();
        }

        /// <summary>What reaches Common's LoggingHook while the action runs.</summary>
        public static List<LoggingEventArgs> CaptureLog(Action action)
        {
            List<LoggingEventArgs> log = new List<LoggingEventArgs>();
            EventHandler<LoggingEventArgs> hook = (s, e) => log.Add(e);
            Common.LoggingHook += hook;
            try
            {
                action();
            }
            finally
            {
                // Removed in finally so later tests do not receive events.
                Common.LoggingHook -= hook;
            }
            return log;
        }
    }
}
