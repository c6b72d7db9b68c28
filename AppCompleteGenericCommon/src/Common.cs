using System;
using System.Collections.Generic;
#if !XAMARINIOS && !XAMARINDROID
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
#endif
using System.IO;
using System.Xml;
using Eco.Handles;
using Eco.ModelLayer;
using Eco.Persistency.Serialization;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Windows.Interop;
namespace AppCompleteGenericCommon
{
    public class LoggingEventArgs : EventArgs
    {
        public string Intro;
        public Exception E;
        public bool Debug = false;
    }
    public static class Common
    {

        static  IAppBridge _appBridge;

 

        public static EventHandler<LoggingEventArgs> LoggingHook;
        static bool _isInService;
        static string _url = "";
        public static void SetServerUrl(string uri)
        {
            if (_url != uri)
            {
                _urlHistory.Add(DateTime.Now.ToLongTimeString() + " oldUrl: " + _url + " newurl:" + uri);
            }

            _url = uri;
            if (_url?.StartsWith("file:") ?? false)
            {
                _url = "https://localhost:44301/";
            }
        }
        static List<string> _urlHistory = new List<string>();

        public static List<string> GetUrlHistory()
        {
            return _urlHistory;
        }

        static List<string> _rememberTheseErrors = new List<string>();
        public static List<string> GetRememberdErros()
        {
            return _rememberTheseErrors;
        }

        public static void RememberThisError(string error)
        {
            _rememberTheseErrors.Add(DateTime.Now.ToLongTimeString() + " " + error);
        }

        public static string GetServerUrl()
        {
            string url = _url;
            if (url.Length > 0 && url[url.Length - 1] != '/')
                url += "/";
            return url;
        }
        public static bool ServerUsesSSL()
        {
            string url = GetServerUrl();
            if (url.ToLower().StartsWith("https"))
                return true;
            else
                return false;
        }





        public static TypeDictionary LoadTypeDictionary()
        {
            TypeDictionary TD = new TypeDictionary();
            using (StreamReader sr = new StreamReader(typeof(Common).Assembly.GetManifestResourceStream("AppCompleteGenericCommon.EcoDataTypes.xml")))
            {
                TypeDictionaryReader reader = new TypeDictionaryReader();
                XmlDocument doc = new XmlDocument();
                doc.Load(sr);
                reader.ReadXml(doc, TD);
            }
            return TD;
        }




        public static string GetDBIdentityString(DatabaseIdentity dbid)
        {
            switch (dbid)
            {
                case DatabaseIdentity.Admin:
                    return "admin";
                case DatabaseIdentity.A0:
                    return "A0";
                case DatabaseIdentity.A1:
                    return "A1";
                case DatabaseIdentity.A2:
                    return "A2";
                default:
                    throw new Exception("GetDBIdentityString");
            }
        }


        public static DatabaseIdentity GetDatabaseIdFromString(string dbidstr)
        {
            switch (dbidstr)
            {
                case "admin":
                    return DatabaseIdentity.Admin;
                case "A0":
                    return DatabaseIdentity.A0;
                case "A1":
                    return DatabaseIdentity.A1;
                case "A2":
                    return DatabaseIdentity.A2;
                default:
                    return DatabaseIdentity.Unknown;
            }
        }




        public static string GetSpecificSyncBlockForDebug(string databaseIdentity, int id)
        {
            if (_appBridge != null)
                return _appBridge.GetSpecificSyncBlockForDebug(databaseIdentity, id);
            else
                return "";
        }

        public static void InstallAppBridge(IAppBridge appBridge)
        {
            _appBridge = appBridge;
        }


        public static void EnsureMDrivenServerSynk(string databaseIdentity)
        {
            if (_appBridge != null)
                _appBridge.EnsureMDrivenServerSynk(databaseIdentity);
        }


        public static void EnsureVersioningTablesInDB(string databaseIdentity)
        {
            if (_appBridge != null)
                _appBridge.EnsureVersioningTablesInDB(databaseIdentity);
        }




        public static void GetModelFromMaster(string databaseIdentity)
        {
            if (_appBridge != null)
                _appBridge.GetModelFromMaster(databaseIdentity);
        }


        public static void DebugInfo(string intro)
        {
            CentralLogging(intro, null, false);
        }

        public static void CentralLogging(string intro, Exception e)
        {

            CentralLogging(intro, e, false);

        }

        public static void CentralLogging(string intro, Exception e, bool debug)
        {

            if (LoggingHook != null)
            {
                LoggingHook(null, new LoggingEventArgs() { Intro = intro, E = e, Debug = debug });
            }
        }

        public static void CentralLogging(Exception e)
        {
            CentralLogging(e.GetType().Name + " " + e.Message, e);

        }

        public static void CentralLogging(String message)
        {

            CentralLogging(message, null);

        }




        public static string DirectoryForTempAss()
        {
            return System.IO.Path.GetTempPath();
        }


        public static object GetFilePathToAppData()
        {
            if (_isInService)
            {
                return System.IO.Directory.GetCurrentDirectory() + "\\..\\App_Data";
            }
            else
                return System.IO.Directory.GetCurrentDirectory() + "\\App_Data";
        }

        public static DateTime MajorEventOccuredTime { get; set; }

        public static string AppName { get; set; }


        public static void SetInServiceScope()
        {
            _isInService = true;
        }

        public static void FindHostAdress(string splitat)
        {
#if !XAMARINIOS && !XAMARINDROID
            {
                if (BrowserInteropHelper.IsBrowserHosted)
                {
                    var address = BrowserInteropHelper.Source.AbsoluteUri;
                    address = address.Split(new string[] { splitat }, StringSplitOptions.RemoveEmptyEntries)[0];



                    AppCompleteGenericCommon.Common.SetServerUrl(address);
                }
            }
#endif
        }

        public static string GetConnectionStringToBuildInCE()
        {
            return "Data Source=|DataDirectory|DatabaseCompact.sdf";
        }


        public static DatabaseIdentity[] GetDBIdentitiesAsArray()
        {
            return new DatabaseIdentity[] { DatabaseIdentity.A0, DatabaseIdentity.A1, DatabaseIdentity.A2 };

        }

        public static string GetAppTitle()
        {
            var title = "MDrivenServer";
            if (!string.IsNullOrEmpty(Common.AppName))
                title = Common.AppName + "-" + title;
            return title;
        }

        public static void UseWindowsAuthentication()
        {

            if (_appBridge != null)
                _appBridge.UseWindowsAuthentication();
        }

        public static void UseFormsAuthentication()
        {

            if (_appBridge != null)
                _appBridge.UseFormsAuthentication();
        }
    }
}
