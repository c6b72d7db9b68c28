using System;
using System.Collections.Generic;
using System.Text;
using Eco.Actions.Runtime;
using Eco.Modlr.ModelEditor.Logic;
using Eco.Services;
using Eco.UmlRt;
using Eco.ViewModel.Runtime;
using Eco.Wcf.Client;
using ModlrExtendedModelLayer;
using Common = AppCompleteGenericCommon.Common;

namespace EcoSpaceGenericx
{
    public abstract partial class RunningModelEcoSpaceBase
    {
        /// <summary>
        /// Builds the slot's typed EcoSpace from the model layer, persisting through the slot's WCF service on the server.
        /// </summary>
        public static RunningModelEcoSpaceBase PrototypeRunGetNewRunningModelEcoSpace_Typed(string checksumstring, EcoModelLayerSpace_WithDiagrams ems, string pathForTempAss, StringBuilder errors, ref bool haserrors, string typestring, out List<string> pending)
        {
            pending = new List<string>();
            ITypeSystemService tss;
            IEcoTypeSystem ets = ModlrRunStuff.PrototypeRunGetNewEcoTypeSystem(ems, pathForTempAss, errors, ref haserrors, out tss);
            if (haserrors)
                throw new Exception("PrototypeRunGetNewRunningModelEcoSpace_Typed " + typestring + ": " + errors.ToString());

            Dictionary<string, ViewModelRTCreator> viewModelRTCreators = new Dictionary<string, ViewModelRTCreator>();
            ActionsRTCreator actionsrtcreator = new ActionsRTCreator();
            Dictionary<string, string> reportdictionary = new Dictionary<string, string>();
            RunningModelEcoSpaceBase es;
            switch (typestring)
            {
                case "A0":
                    es = new RunningModelEcoSpace_A0(ets, viewModelRTCreators, actionsrtcreator, reportdictionary, checksumstring);
                    break;
                case "A1":
                    es = new RunningModelEcoSpace_A1(ets, viewModelRTCreators, actionsrtcreator, reportdictionary, checksumstring);
                    break;
                case "A2":
                    es = new RunningModelEcoSpace_A2(ets, viewModelRTCreators, actionsrtcreator, reportdictionary, checksumstring);
                    break;
                default:
                    throw new Exception("PrototypeRunGetNewRunningModelEcoSpace_Typed " + typestring);
            }

            PersistenceMapperWCFClient pmapper = new PersistenceMapperWCFClient();
            pmapper.Uri = Common.GetServerUrl() + typestring + "/AppCompleteGenericPMPWCF.svc";
            pmapper.EndpointConfigurationName = "AppCompleteGeneric.AppCompleteGenericPMPWCF";
            if (!Common.ServerUsesSSL())
                pmapper.EndpointConfigurationName = "AppCompleteGeneric.AppCompleteGenericPMPWCF_nossl";
            pmapper.WCFFactoryCreated += new EventHandler<WCFFactoryCreatedArgs>(pmapper_WCFFactoryCreated);
            es.PersistenceMapper = pmapper;
            return es;
        }
    }
}
