/*
 * The shell's menus and actions. InitMainMenu fills the main menu with the global actions of the
 * EcoSpace's action runtime (and, when asked, a styles menu); the context menu methods turn the class
 * and context actions of a view model class into menu items with WecpofCommands bound on a command
 * target. Executing an action applies pending bindings, runs it and, where it brings up a view or a
 * report, creates the window through the window factory, sets its root, registers it with the window
 * environment and reports each step to the environment's work trail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eco.Actions.Runtime;
using Eco.Handles;
using Eco.ObjectRepresentation;
using Eco.UmlRt;
using Eco.ViewModel.Runtime;

namespace WECPOFLogic
{
    public class MenuHandling
    {
        private IWECPOFWindowEnvironment _env;
        private IWECPOFWinFactory _winFactory;

        public MenuHandling(EcoSpace es)
        {
            EcoSpace = es;
        }

        public EcoSpace EcoSpace { get; private set; }

        /// <summary>When set, the main menu holds only the global actions of this target group.</summary>
        public string GlobalTargetGroup { get; set; }

        /// <summary>The styles menu, when InitMainMenu was asked for one.</summary>
        public MenuItem SkinsMenu { get; private set; }

        /// <summary>Raised after the main menu or a context menu is filled.</summary>
        public event EventHandler<AfterMenuPopulateArgs> AfterMenuPopulate;

        /// <summary>Raised when a report is chosen; handlers may change the report and the view model used for it.</summary>
        public event EventHandler<HandleReportChoicesArgs> HandleReportChoices;

        private ActionsRuntime ActionsRuntime
        {
            get { return ViewModelDefinitionsInApplication.GetActionsRuntime(EcoSpace.GetType()); }
        }

        public void InitMainMenu(Menu mainMenu, FrameworkElement commandTarget, IWECPOFWindowEnvironment env, IWECPOFWinFactory winFactory, bool clearMenu, bool addStylesMenu)
        {
            _env = env;
            _winFactory = winFactory;
            if (clearMenu)
                mainMenu.Items.Clear();
            ActionsRuntime actions = ActionsRuntime;
            if (actions != null)
            {
                foreach (GlobalActionRuntime ga in actions.GlobalActions)
                {
                    if (string.IsNullOrEmpty(GlobalTargetGroup) || ga.TargetGroup == GlobalTargetGroup)
                        mainMenu.Items.Add(CreateMenuItem(ga, null, commandTarget));
                }
            }
            if (addStylesMenu)
            {
                SkinsMenu = new MenuItem() { Header = WECPOFWindowEnvironment.Text_Styles_Menu };
                mainMenu.Items.Add(SkinsMenu);
                env.BuildSkinsMenu(SkinsMenu);
            }
            if (AfterMenuPopulate != null)
                AfterMenuPopulate(this, new AfterMenuPopulateArgs() { Menu = mainMenu, CommandTarget = commandTarget, IsMainMenu = true });
        }

        /// <summary>Binds the actions of the view model class on the command target and adds them to the menu, if one is given.</summary>
        public void ContextMenuPopulateBasedOnViewModelClass(ViewModelClass vmc, FrameworkElement commandTarget, ContextMenu menu)
        {
            ContextMenuPopulateBasedOnViewModelClass(vmc, commandTarget, menu, GetTargetObjectForAction(vmc));
        }

        /// <summary>
        /// The class actions of the target's class (or, without a target, of the view model class's class)
        /// and, for the root class of a view, the context actions of that view.
        /// </summary>
        public void ContextMenuPopulateBasedOnViewModelClass(ViewModelClass vmc, FrameworkElement commandTarget, ContextMenu menu, IEcoObject target)
        {
            ActionsRuntime actions = ActionsRuntime;
            if (actions == null)
                return;
            IClass cls = target != null && !target.IsNull() ? target.AsIObject().UmlClass : vmc.IClass;
            List<AbstractActionRuntime> found = new List<AbstractActionRuntime>();
            if (cls != null)
                found.AddRange(actions.ClassActions.Where(ca => ca.ClassToPerformActionOn_Name == cls.Name));
            if (vmc == vmc.ViewModel.RootViewModelClass)
                found.AddRange(actions.ContextActions.Where(ca => ca.ViewModelContext_Name == vmc.ViewModel.RootViewModelClass.Name));
            foreach (AbstractActionRuntime aa in found)
            {
                MenuItem mi = CreateMenuItem(aa, vmc, commandTarget);
                if (menu != null)
                    menu.Items.Add(mi);
            }
            if (AfterMenuPopulate != null)
                AfterMenuPopulate(this, new AfterMenuPopulateArgs() { ViewModelClass = vmc, CommandTarget = commandTarget, ContextMenu = menu });
        }

        /// <summary>A menu item whose WecpofCommand is bound on the command target: it executes the action and keeps enable state, hint text and SuggestedVisible current.</summary>
        private MenuItem CreateMenuItem(AbstractActionRuntime aa, ViewModelClass vmc, FrameworkElement commandTarget)
        {
            WecpofCommand command = new WecpofCommand(aa.Name, aa.Name, typeof(MenuHandling), aa, vmc);
            MenuItem mi = new MenuItem() { Header = new TextBlock() { Text = aa.Name }, Command = command, CommandTarget = commandTarget };
            commandTarget.CommandBindings.Add(new CommandBinding(command,
                (sender, e) =>
                {
                    if (command.AbstractAction != null)
                        ExecuteAction(command.AbstractAction, command.ViewModelClass);
                },
                (sender, e) =>
                {
                    if (command.AbstractAction == null)
                        return;
                    bool suggestVisible;
                    e.CanExecute = EnableAction(command.AbstractAction, command.ViewModelClass, out suggestVisible);
                    command.SuggestedVisible = suggestVisible;
                    command.HintText = command.GetHintText(e.CanExecute) as string;
                    mi.ToolTip = command.HintText;
                }));
            return mi;
        }

        /// <summary>The current object of the view model class.</summary>
        public IEcoObject GetTargetObjectForAction(ViewModelClass vmc)
        {
            if (vmc == null || vmc.FunctionToFindCurrent == null)
                return null;
            return vmc.FunctionToFindCurrent(vmc) as IEcoObject;
        }

        /// <summary>A class action needs an object to act on; the others are always enabled. A disabled action is suggested invisible when it hides when disabled.</summary>
        public bool EnableAction(AbstractActionRuntime aa, ViewModelClass vmc, out bool suggestVisible)
        {
            bool enabled = IsEnabled(aa, GetTargetObjectForAction(vmc));
            suggestVisible = enabled || !aa.HideWhenDisabled;
            return enabled;
        }

        private static bool IsEnabled(AbstractActionRuntime aa, IEcoObject target)
        {
            return !(aa is ClassActionRuntime) || !target.IsNull();
        }

        /// <summary>Executes the action on the current object of the view model class, if one is given.</summary>
        public void ExecuteAction(AbstractActionRuntime aa, ViewModelClass vmc)
        {
            ExecuteAction(GetTargetObjectForAction(vmc), aa, EcoSpace, vmc != null ? vmc.ViewModel : null, _env);
        }

        public void ExecuteAction(IEcoObject target, AbstractActionRuntime aa, EcoSpace es, ViewModel vm, IWECPOFWindowEnvironment env)
        {
            env.ApplyAllBindings();
            IExternalVariableList variables = vm != null ? vm.GetIExternalVariableList() : null;
            env.WorkTrailInfo_ExecuteAction(vm != null ? vm.Name : "", aa);
            aa.Execute(target, variables);
            if (string.IsNullOrEmpty(aa.ViewModelToBringUp))
                return;
            if (aa.ViewModelToBringUp.StartsWith("R:"))
            {
                if (!target.IsNull())
                    BringUpReport(target.AsIObject().UmlClass.AsStandardReflectionType(), aa.ViewModelToBringUp.Substring(2), target.AsIObject());
                return;
            }
            ActionInfoToUseOnOk onOk = null;
            if (aa.ViewModelIsModal)
                onOk = new ActionInfoToUseOnOk() { Root = target, AbstractAction = aa, Variables = variables };
            OpenView(es, env, aa.ViewModelToBringUp, target, onOk, aa.ExpressionForModalOkEnable);
        }

        /// <summary>Executes the first enabled class action of the class that brings up a view, on the target.</summary>
        public void ExecuteFirstEnabledActionOnClassThatBringsUpViewModel(IClassifier umlType, ViewModelClass vmc, IEcoObject target)
        {
            ActionsRuntime actions = ActionsRuntime;
            if (actions == null || umlType == null)
                return;
            ClassActionRuntime first = actions.ClassActions.FirstOrDefault(ca =>
                ca.ClassToPerformActionOn_Name == umlType.Name && !string.IsNullOrEmpty(ca.ViewModelToBringUp) && IsEnabled(ca, target));
            if (first != null)
                ExecuteAction(target, first, EcoSpace, vmc != null ? vmc.ViewModel : null, _env);
        }

        /// <summary>Brings up the named view on the root; values are given to the view's variables of those names that are not references.</summary>
        public void BringUpView(string viewName, IObject root, Dictionary<string, string> variables)
        {
            _env.ApplyAllBindings();
            IWECPOFWin win = OpenView(EcoSpace, _env, viewName, root, null, null);
            if (win == null)
                return;
            IExternalVariableList viewVariables = win.GetVariables();
            foreach (KeyValuePair<string, string> kv in variables)
            {
                IExternalVariable ev = viewVariables.FirstOrDefault(v => v.Name == kv.Key);
                if (ev != null && ev.Element != null && !ev.Element.IsReference)
                    ev.Element.AsObject = kv.Value;
            }
        }

        /// <summary>
        /// Opens the report in a report window. The window's view model is the one named after the root's
        /// type (its class when the class has no CLR type), unless a HandleReportChoices handler chooses
        /// another report or view model.
        /// </summary>
        public void BringUpReport(Type type, string reportName, IObject root)
        {
            _env.ApplyAllBindings();
            string viewModelName = type != null ? type.Name : root.UmlClass.Name;
            HandleReportChoicesArgs choice = new HandleReportChoicesArgs() { ReportFileName = reportName, Root = root, ViewModelName = viewModelName };
            if (HandleReportChoices != null)
                HandleReportChoices(this, choice);
            if (!ViewModelDefinitionsInApplication.HasViewModel(choice.ViewModelName, EcoSpace.GetType()))
            {
                MessageBox.Show("No view model " + choice.ViewModelName + " to show the report " + choice.ReportFileName + " with");
                return;
            }
            bool wasAccessDenied;
            IWECPOFWin win = _winFactory.GetNewReportWindow(EcoSpace, choice.ViewModelName, choice.ReportFileName, _env, out wasAccessDenied);
            if (wasAccessDenied)
                return;
            win.SetRoot(choice.Root);
            win.InitReport(choice.ReportFileName);
            _env.WorkTrailInfo_BringUpReport(choice.ViewModelName, choice.ReportFileName, choice.Root);
        }

        /// <summary>The OK of a modal view: runs the OK step of the action that brought it up, on that action's root.</summary>
        public void ExecuteModalOkAction(IWECPOFWin win, ActionInfoToUseOnOk onOk)
        {
            _env.ApplyAllBindings();
            if (onOk == null || onOk.AbstractAction == null)
                return;
            _env.WorkTrailInfo_ExecuteAction(win.ViewModelName, onOk.AbstractAction);
            onOk.AbstractAction.ExecuteOnModalOk(onOk.Root, win.GetVariables());
        }

        /// <summary>
        /// Creates the view's window and sets its root. A rooted view is registered with the environment,
        /// which brings an existing one on the same root forward instead; a modal view is not registered but
        /// enters the modal state with its OK action. Null when the EcoSpace has no view model of that name.
        /// </summary>
        private IWECPOFWin OpenView(EcoSpace es, IWECPOFWindowEnvironment env, string viewName, IEcoObject root, ActionInfoToUseOnOk onOk, string expressionForModalOkEnable)
        {
            if (!ViewModelDefinitionsInApplication.HasViewModel(viewName, es.GetType()))
            {
                MessageBox.Show("No view model " + viewName);
                return null;
            }
            bool wasAccessDenied;
            IWECPOFWin win = _winFactory.GetNewWindow(es, viewName, env, "", out wasAccessDenied, onOk != null, root);
            if (!wasAccessDenied)
                win.SetRoot(root);
            if (onOk == null && !root.IsNull())
            {
                IWECPOFWin existingInstance;
                env.RegisterRootedWindow(root, win, out existingInstance);
                if (existingInstance != null)
                    env.ReplaceFirstAndBringSecondForward(win, existingInstance);
            }
            if (onOk != null)
                env.EnterModalState(win, onOk, expressionForModalOkEnable);
            env.WorkTrailInfo_BringUpView(viewName, root.IsNull() ? null : root.AsIObject());
            return win;
        }
    }
}
