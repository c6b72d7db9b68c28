// Stand-in for the modelling framework: the action runtime (global, class and context actions), written from its callers in the WPF shell (005).
using System.Collections.Generic;
using Eco.ObjectRepresentation;

namespace Eco.Actions.Runtime
{
    /// <summary>The actions of a model, as lists.</summary>
    public class ActionsRuntime
    {
        public List<GlobalActionRuntime> GlobalActions { get; } = new List<GlobalActionRuntime>();
        public List<ClassActionRuntime> ClassActions { get; } = new List<ClassActionRuntime>();
        public List<ContextActionRuntime> ContextActions { get; } = new List<ContextActionRuntime>();
    }

    /// <summary>
    /// One action: its name and hints, the view it brings up (a name starting with "R:" names a report),
    /// whether that view is modal, and its expressions. There is no action-language engine: Execute and
    /// ExecuteOnModalOk evaluate nothing.
    /// </summary>
    public abstract class AbstractActionRuntime
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string HintWhenEnabled { get; set; } = "";
        public string HintWhenDisabled { get; set; } = "";
        public bool HideWhenDisabled { get; set; }
        public string ViewModelToBringUp { get; set; }
        public bool ViewModelIsModal { get; set; }
        public string ExpressionForModalOkEnable { get; set; }

        public void Execute(IEcoObject root, IExternalVariableList variables)
        {
        }

        public void ExecuteOnModalOk(IEcoObject root, IExternalVariableList variables)
        {
        }
    }

    public class GlobalActionRuntime : AbstractActionRuntime
    {
        public string TargetGroup { get; set; }
    }

    public class ClassActionRuntime : AbstractActionRuntime
    {
        public string ClassToPerformActionOn_Name { get; set; }
    }

    public class ContextActionRuntime : AbstractActionRuntime
    {
        public string ViewModelContext_Name { get; set; }
    }
}
