using System;
using System.Diagnostics.CodeAnalysis;
using Eco.Handles;
using Eco.ObjectRepresentation;
using Eco.Services;
using Eco.UmlRt;
using ModlrExtendedModelLayer;
using Eco.ModelLayer;
using Modlr.Logic;
using AppCompleteGeneric;
using AppCompleteGenericCommon;
using System.Windows.Forms;
using System.ServiceModel;
using MDriven.Net.Http;
using Eco.ViewModel;
using Eco.Persistence;
using Modlr.Logic.NoUI;
using System.ServiceModel.Description;
using Common = AppCompleteGenericCommon.Common;

namespace EcoSpaceGenericx
{
    public class UISeparatorImp : ISeparator
    {
        public DialogResult MessageBoxShow(string p, string p_2, MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon)
        {
            Common.CentralLogging(p);
            return System.Windows.Forms.DialogResult.No;
        }

        public string ModlrSettingsGetSetting(string p)
        {
            return "";
        }

        public void ModlrSettingsSetSettingAppWide(string p, string p_2)
        {
        }

        public void ModlrSettingsSaveSettings()
        {
        }

        public void ModlrSettingsSetSettingModelSpecific(string p, string p_2)
        {
        }

        public void ModlrLogicSetLoadedFile(string p)
        {
        }

        public void ModlrLogicSetAppCompleteCloudGuid(string p, string p_2)
        {
        }

        public string ModlrLogicGetAppCompleteCloudGuid()
        {
            return "";
        }

        public string ModlrLogicGetAppCompleteCloudName()
        {
            return "";
        }

        public void ShowFormRunningModel(RunningModel.RunningModelEcoSpace runningModelEcoSpace, bool autostartUI)
        {

        }

        public void MessageBoxShow(string p)
        {
            Common.CentralLogging(p);
        }

        public void ExceptionDialogShow(Exception e)
        {
            Common.CentralLogging(e);
        }

        public void LoadingAnimation(bool start)
        {
        }

        public void IndexModel()
        {
        }
    }
}
