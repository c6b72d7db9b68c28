// Stand-in for the modelling framework: running a model from its model layer, the view-model definitions of an application, and the separator of UI calls, written from their callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Eco.Handles;
using Eco.ObjectRepresentation;
using Eco.Services;
using Eco.UmlRt;
using ModlrExtendedModelLayer;

namespace RunningModel
{
    public abstract partial class PrototypeEcoSpace : EcoSpace
    {
        protected PrototypeEcoSpace(IEcoTypeSystem ets)
        {
        }
    }

    public partial class RunningModelEcoSpace
    {
    }
}

namespace Eco.Modlr.ModelEditor.Logic
{
    public static partial class ModlrRunStuff
    {
        /// <summary>Builds the type system of the model layer's classes.</summary>
        public static IEcoTypeSystem PrototypeRunGetNewEcoTypeSystem(EcoModelLayerSpace_WithDiagrams ems, string pathForTempAss, StringBuilder errors, ref bool haserrors, out ITypeSystemService tss)
        {
            EcoTypeSystem ets = new EcoTypeSystem(ems.Classes.Select(c => new EcoClass(c.Name, null)));
            tss = new TypeSystemService(ets);
            return ets;
        }
    }
}

namespace Modlr.Logic.NoUI
{
    public partial interface ISeparator
    {
        DialogResult MessageBoxShow(string text, string caption, MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon);
        string ModlrSettingsGetSetting(string key);
        void ModlrSettingsSetSettingAppWide(string key, string value);
        void ModlrSettingsSaveSettings();
        void ModlrSettingsSetSettingModelSpecific(string key, string value);
        void ModlrLogicSetLoadedFile(string fileName);
        void ModlrLogicSetAppCompleteCloudGuid(string guid, string name);
        string ModlrLogicGetAppCompleteCloudGuid();
        string ModlrLogicGetAppCompleteCloudName();
        void ShowFormRunningModel(RunningModel.RunningModelEcoSpace runningModelEcoSpace, bool autostartUI);
        void MessageBoxShow(string text);
        void ExceptionDialogShow(Exception e);
        void LoadingAnimation(bool start);
        void IndexModel();
    }

    /// <summary>Where the model logic sends its UI calls: the installed implementation.</summary>
    public static partial class UISeparator
    {
        static ISeparator _implementation;

        public static void InstallImplementation(ISeparator implementation)
        {
            _implementation = implementation;
        }
    }
}

namespace MDriven.Net.Http
{
    public static partial class MDrivenRestLogic
    {
        /// <summary>The REST logic serves a server, which is not rebuilt here: there is nothing to install.</summary>
        public static void Install()
        {
        }
    }
}

namespace Eco.Ocl.Support
{
    public static partial class EcoEnvironment
    {
        static string _user;
        static string _domain;

        public static void OverrideCurrentUserAndDomainSetting(string user, string domain)
        {
            _user = user;
            _domain = domain;
        }
    }
}

namespace Eco.Ocl.Impl
{
    /// <summary>No OCL or action-language engine: these services only stand for the type system's OCL support.</summary>
    public partial class OclSupport
    {
        public OclSupport(IEcoTypeSystem ets) { }
        public Framework.EcoServiceProvider ServiceProvider { get; set; }
    }

    public partial class OclServiceImpl : IOclTypeService
    {
        public OclServiceImpl(OclSupport support) { }
    }

    public partial class OclPsServiceImpl : IOclPsService
    {
        public OclPsServiceImpl(OclSupport support) { }
    }

    public partial class ActionServiceImpl : IActionLanguageService
    {
        public ActionServiceImpl(OclSupport support) { }
    }
}

namespace Eco.Services.Impl
{
    /// <summary>Makes variables: a null-valued variable of the given type.</summary>
    public partial class VariableFactoryServiceImpl : IVariableFactoryService
    {
        public VariableFactoryServiceImpl(IEcoTypeSystem ets) { }
        public Framework.EcoServiceProvider ServiceProvider { get; set; }
        public IElement CreateVariable(IClassifier type) { return new Variable(type); }
        public IObject CreateTypedNullReference(IClass type) { return new Variable(type); }
    }
}

namespace Eco.Web.AspProviders
{
    public partial class EcoAspProviderPackage
    {
    }
}

namespace Eco.Actions.Runtime
{
    public partial class ActionsRTCreator
    {
    }
}

namespace Eco.ViewModel.Runtime
{
    public partial class ViewModelRTCreator
    {
    }

    /// <summary>The view-model definitions, action runtime creator and reports of each EcoSpace type.</summary>
    public static partial class ViewModelDefinitionsInApplication
    {
        internal class Definitions
        {
            internal Dictionary<string, ViewModelRTCreator> ViewModelRTCreators = new Dictionary<string, ViewModelRTCreator>();
            internal Eco.Actions.Runtime.ActionsRTCreator ActionsRTCreator = new Eco.Actions.Runtime.ActionsRTCreator();
            internal Dictionary<string, string> ReportDictionary = new Dictionary<string, string>();
        }

        internal static Dictionary<Type, Definitions> DefinitionsByType = new Dictionary<Type, Definitions>();

        public static void ExternalInit(Type ecoSpaceType, EcoSpace es, Dictionary<string, ViewModelRTCreator> viewModelRTCreators, Eco.Actions.Runtime.ActionsRTCreator actionsrtcreator, Dictionary<string, string> reportdictionary)
        {
            lock (DefinitionsByType)
                DefinitionsByType[ecoSpaceType] = new Definitions() { ViewModelRTCreators = viewModelRTCreators, ActionsRTCreator = actionsrtcreator, ReportDictionary = reportdictionary };
        }

        public static void Init(EcoSpace es)
        {
            lock (DefinitionsByType)
                if (!DefinitionsByType.ContainsKey(es.GetType()))
                    DefinitionsByType.Add(es.GetType(), new Definitions());
        }
    }
}
