using System;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using AppCompleteGeneric;
using AppCompleteGenericCommon;
using EcoSpaceGenericx;
using GenericFindInWindow;
using WECPOFLogic;

namespace Example
{
    /// <summary>
    /// Shows the running model of slot A0 in the tab-based shell, with find-in-window (Ctrl+F) installed.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Common.SetServerUrl(ConfigurationManager.AppSettings["ServerUrl"]);
            byte[] model = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.modlr"));

            // The admin server is a stand-in here: put slot A0 on it as started, with the model file as its current version.
            AppCompleteAdminEcoSpace admin = AppCompleteAdminEcoSpace.Borrow();
            ACApplication app = ACApplication.EnsureApp(admin, DatabaseIdentity.A0);
            app.State = ACApplication.Eco_StateMachineConsts.Started.Name;
            app.CurrentVersion = new ACApplicationVersion(admin) { ModlrFile = model };
            admin.UpdateDatabase();
            string checksum = app.GetCurrentCheckSumstring();
            AppCompleteAdminEcoSpace.BorrowedReturn(admin);

            RunningModelEcoSpaceBase es = RunningModelEcoSpaceBase.Borrow(checksum, model, DatabaseIdentity.A0);
            WECPOFTabBased shell = new WECPOFTabBased();
            GenericFindInWindowControl find = new GenericFindInWindowControl() { Width = 250, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
            Grid root = new Grid();
            root.Children.Add(shell);
            root.Children.Add(find);
            find.InstallInWindow(shell);
            shell.EasyInit(es);

            Window window = new Window() { Title = Common.GetAppTitle(), Content = root, Width = 1000, Height = 700 };
            window.Closed += (sender, e) => RunningModelEcoSpaceBase.ReturnEcoSpace(es);
            new Application().Run(window);
        }
    }
}
