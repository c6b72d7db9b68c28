/*
 * Implements ISeparator without showing any window: message and exception calls pass their text or
 * exception to Common.CentralLogging, and every other member either does nothing or returns a
 * fixed value. Settings reads return an empty string and settings writes are dropped, so no value
 * set through this class can be read back. No state is kept between calls.
 */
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
        public DialogResult MessageBoxShow(string text, string caption, MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon)
        {
            Common.CentralLogging(text);
            // Always No, whatever buttons were requested, so callers checking for Yes or OK take
            // their negative path.
            return System.Windows.Forms.DialogResult.No;
        }

        public string ModlrSettingsGetSetting(string key)
        {
            // Empty for every key, so callers get the same result as an unset setting.
            return "";
        }

        public void ModlrSettingsSetSettingAppWide(string key, string value)
        {
        }

        public void ModlrSettingsSaveSettings()
        {
        }

        public void ModlrSettingsSetSettingModelSpecific(string key, string value)
        {
        }

        public void ModlrLogicSetLoadedFile(string fileName)
        {
        }

        public void ModlrLogicSetAppCompleteCloudGuid(string guid, string name)
        {
        }

        /// <summary>
        /// Returns empty even after ModlrLogicSetAppCompleteCloudGuid, which stores nothing.
        /// </summary>
        public string ModlrLogicGetAppCompleteCloudGuid()
        {
            return "";
        }

        public string ModlrLogicGetAppCompleteCloudName()
        {
            return "";
        }

        /// <summary>
        /// Does nothing, so autostartUI has no effect.
        /// </summary>
        public void ShowFormRunningModel(RunningModel.RunningModelEcoSpace runningModelEcoSpace, bool autostartUI)
        {

        }

        public void MessageBoxShow(string text)
        {
            Common.CentralLogging(text);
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
