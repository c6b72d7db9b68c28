// Stand-in for the modelling framework: the WPF view model control, its content and the event arguments of the screens, written from their callers.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Eco.Handles;
using Eco.ObjectRepresentation;
using Eco.ViewModel.Runtime;
using Eco.WPF;

namespace Eco.ViewModel.WPF
{
    /// <summary>The runtime state of a shown view model: its name, EcoSpace and root; the view model is made once name and EcoSpace are known.</summary>
    public class ViewModelContent
    {
        string _viewModelName;
        IEcoObject _rootObject;

        public Runtime.ViewModel ViewModel { get; private set; }
        public bool Cursored { get; set; }
        public Type EcoSpaceType { get; set; }
        public EcoSpace EcoSpace { get; private set; }

        public string ViewModelName
        {
            get { return _viewModelName; }
            set { _viewModelName = value; MakeViewModel(); }
        }

        public void SetEcoSpace(EcoSpace ecoSpace)
        {
            EcoSpace = ecoSpace;
            MakeViewModel();
        }

        public IEcoObject RootObject
        {
            get { return _rootObject; }
            set
            {
                _rootObject = value;
                if (ViewModel != null)
                    ViewModel.RootHandle.Element = value;
            }
        }

        void MakeViewModel()
        {
            ViewModel = null;
            if (EcoSpace != null && !string.IsNullOrEmpty(_viewModelName))
                ViewModel = ViewModelDefinitionsInApplication.CreateViewModel(_viewModelName, EcoSpace);
            if (ViewModel != null)
                ViewModel.RootHandle.Element = _rootObject;
        }
    }

    /// <summary>Shows a view model. No renderer builds controls for its columns: LayoutGrid stays as the screen fills it.</summary>
    public class ViewModelWPFUserControl : UserControl
    {
        readonly ViewModelContent _content = new ViewModelContent();

        public ViewModelWPFUserControl()
        {
            LayoutGrid = new Grid();
            Content = LayoutGrid;
        }

        public Grid LayoutGrid { get; private set; }
        public Runtime.ViewModel ViewModel { get { return _content.ViewModel; } }
        public EcoSpace EcoSpace { get { return _content.EcoSpace; } }
        public Type EcoSpaceType { get { return _content.EcoSpaceType; } set { _content.EcoSpaceType = value; } }
        public string ExternalExpressionForReadOnly { get; set; }

        public string ViewModelName
        {
            get { return _content.ViewModelName; }
            set { _content.ViewModelName = value; ViewModelMade(); }
        }

        public void SetEcoSpace(EcoSpace es)
        {
            _content.SetEcoSpace(es);
            ViewModelMade();
        }

        public IEcoObject RootObject
        {
            get { return _content.RootObject; }
            set { _content.RootObject = value; }
        }

        public event EventHandler<OnDoubleClickInGridsArgs> OnDoubleClickInGrids;
        public event EventHandler<OnColumnUIApplyStyleArgs> OnColumnUIApplyStyle;
        public event EventHandler<EventArgsForOnBeforeUseOfExternalExpressionForReadOnly> OnBeforeUseOfExternalExpressionForReadOnly;

        /// <summary>Hands the control's read-only expression to a new view model, after the screen's handlers have seen it.</summary>
        void ViewModelMade()
        {
            if (ViewModel == null)
                return;
            ViewModel.ExternalExpressionForReadOnly = ExternalExpressionForReadOnly;
            if (OnBeforeUseOfExternalExpressionForReadOnly != null)
                OnBeforeUseOfExternalExpressionForReadOnly(this, new EventArgsForOnBeforeUseOfExternalExpressionForReadOnly() { VM = ViewModel });
        }

        public void ParentViewportSizeInformation(double width, double height)
        {
            InvalidateMeasure();
        }

        public void ReconsiderLayoutSize()
        {
            InvalidateMeasure();
        }

        public void EnterAccessDeniedMode()
        {
            LayoutGrid.Children.Clear();
            LayoutGrid.Children.Add(new TextBlock() { Text = "Access denied" });
        }

        public IElement Current(ViewModelClass vmc)
        {
            return vmc.FunctionToFindCurrent != null ? vmc.FunctionToFindCurrent(vmc) : null;
        }

        /// <summary>No renderer: there are no nested views to navigate into, so nothing changes.</summary>
        public void Navigate(IElement current, ViewModelClass vmc, ref bool gotoChanged)
        {
            gotoChanged = false;
        }

        public void Teardown()
        {
            RootObject = null;
            LayoutGrid.Children.Clear();
        }
    }

    public class EventArgsForOnBeforeUseOfExternalExpressionForReadOnly : EventArgs
    {
        public Runtime.ViewModel VM;
    }

    /// <summary>A grid column header that can be hilited.</summary>
    public class GridThatHandlesHeaderWithFilterAndHilite : Grid
    {
        public void TurnOnHilite(bool on)
        {
            Background = on ? Brushes.Yellow : null;
        }
    }

    /// <summary>A property of a rendered tuple: it gives the properties of the nested list it leads to.</summary>
    public abstract class RenderedTuplePropertyDescriptor : PropertyDescriptor
    {
        protected RenderedTuplePropertyDescriptor(string name) : base(name, null) { }

        public abstract PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors, int index);
    }
}

namespace Eco.WPF
{
    public class OnDoubleClickInGridsArgs : EventArgs
    {
        public IElement Element;
        public ViewModelClass ViewModelClass;
        public bool Handled;
    }

    public class OnColumnUIApplyStyleArgs : EventArgs
    {
    }
}
