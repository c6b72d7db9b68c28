/*
 * Presents a view model's handles to WPF as one bindable row. BindableViewModel keeps its runtime
 * state in a ViewModelContent and exposes it through pass-through properties. Setting the
 * RootObject dependency property pushes the object into that content and prepares the root and
 * validation lists. When WPF enumerates the object or asks for its item properties,
 * GetItemProperties rebuilds one DynamicDictionary that maps each handle name to its list, and
 * returns matching DynamicPropertyDescriptors that hand out those handles. The EcoSpace must be
 * set before RootObject, otherwise the change is only traced.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.Windows;
using System.Windows.Data;

using System.Windows.Resources;

using Eco.ObjectRepresentation;
using Eco.Services;

using Eco.Handles;
using Eco.ViewModel.Runtime;
using System.Collections;
using System.Windows.Controls;


namespace Eco.ViewModel.WPF
{
    /// <summary>
    /// The BindableViewModel is a dependcy-property for a window
    /// If the property is set the EcoSpace must be set too 
    ///  
    /// This dependency property is used to create a View
    /// </summary>
    public class BindableViewModel :DependencyObject ,System.Collections.IEnumerable, ITypedList
    {
        /// <summary>
        /// Instance to hold various runtime properties
        /// </summary>
        private ViewModelContent _ViewModelContent = new ViewModelContent();
 
        /// <summary>
        /// Every pass-through property below reads this one ViewModelContent. It is created with
        /// the instance and nothing in this library replaces it, so the getters never see null.
        /// </summary>
        public ViewModelContent ViewModelContent
        {
            get
            {
                return _ViewModelContent;
            }
        }

        /// <summary>
        /// This is the ViewModel that the output content was built and initialized with
        /// </summary>
        public Eco.ViewModel.Runtime.ViewModel ViewModel
        {
            get
            {
                return _ViewModelContent.ViewModel;
            }
        }

        /// <summary>
        /// UI-presented CursoredPanel flag
        /// </summary>
        public bool Cursored
        {
            get
            {
                return _ViewModelContent.Cursored;
            }

            set
            {
                _ViewModelContent.Cursored = value;
            }
        }

        /// <summary>
        /// UI-presented Class name
        /// </summary>
        public string ViewModelName
        {
            get
            {
                return _ViewModelContent.ViewModelName;
            }

            set
            {
                _ViewModelContent.ViewModelName = value;
            }
        }


        /// <summary>
        /// UI-presented EcoSpace Type name
        /// </summary>
        public Type EcoSpaceType 
        {
            get
            {
                return _ViewModelContent.EcoSpaceType;
            }

            set
            {
                _ViewModelContent.EcoSpaceType = value;
            }
        }



        /// <summary>
        /// UI-presented EcoSpace is read only
        /// </summary>
        public Handles.EcoSpace EcoSpace
        {
            get
            {
                return _ViewModelContent.EcoSpace;
            }
        }

        /// <summary>
        /// If a ViewModel always sets it own dataspace(for instance has embedded var X by default)
        /// Then this is the only way to set it.
        /// 
        /// But first try  <see cref="EcoSpaceType"/> and real <see cref="EcoSpace"/>
        /// </summary>
        /// <param name="ecoSpace"></param>
        public void SetEcoSpace( Handles.EcoSpace ecoSpace)
        {
            _ViewModelContent.SetEcoSpace( ecoSpace);
        }






        /// <summary>
        /// Also UI-presented
        /// Setting this will show UI
        /// </summary>
        public IEcoObject RootObject
        {
            get { return (IEcoObject)GetValue(RootObjectProperty); }
            set {
                // Goes through SetValue so that RootObjectChanged runs. Assigning the same object
                // again raises no change, so the callback does not run a second time.
                SetValue(RootObjectProperty, value); 
            }
        }

        // Using a DependencyProperty as the backing store for RootObject.  This enables animation, styling, binding, etc...   -UI representation property
        public static DependencyProperty RootObjectProperty = DependencyProperty.Register( "RootObject", typeof(IEcoObject), typeof(BindableViewModel), new PropertyMetadata(RootObjectChanged));



        // In this methiod we also initialize the BindigList stuff, to make the 
        // object to be "ready" for List based WPF mechanics


        // A static method  -called by WPF library as a result of the
        // "static class" declaration of the PDP in use
        private static void RootObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Without an EcoSpace the new root is not passed on: the dependency property holds it,
            // but ViewModelContent keeps its previous root.
            if((d as BindableViewModel).EcoSpace!=null)
            {
                // Any failure while setting the root or preparing the lists is only traced, so an
                // exception from this code never reaches the caller's SetValue.
                try
                {
                    (d as BindableViewModel).ViewModelContent.RootObject = e.NewValue as IEcoObject;

                    // maybe, on a first run, make cursor stuff, like selected tab and sheet
                    var v = (d as BindableViewModel).ViewModelContent.ViewModel;
                    if (v != null)
                    {
                        // Ensures both binding lists first, because the lines below fetch them
                        // with GetList to get their default views.
                        v.RootHandle.EnsureBindingList();
                        v.ValidationHandle.EnsureBindingList();


                        // A list has one default view that all bindings to it share, so moving
                        // that view to its first item selects that item in every bound control.
                        var rootList = CollectionViewSource.GetDefaultView(v.RootHandle.GetList()) as CollectionView;
                        var valList = CollectionViewSource.GetDefaultView(v.ValidationHandle.GetList()) as CollectionView;
                        rootList.MoveCurrentToFirst();
                        valList.MoveCurrentToFirst();
                    }

                }
                catch (Exception ex)
                {
                    Trace.WriteLine("BindableViewModel  " + ex.Message);
                }


            }
            else
            {
                Trace.WriteLine("BindableViewModel  must have an EcoSpace set");
            }
            
        }


        //===============================================================================
        // Misc interface implementations 

        // This is faked, by doing things a bit wrong actually, -but WPF is handling this correctly by results
        // so, when app uses this, then there will be a listname stored in there, that can be used to give a list
        PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
        {

            // A non-empty accessor chain means WPF is asking for the columns of a nested list,
            // reached through one of the descriptors built in the branch below.
            if ((listAccessors != null) && (listAccessors.Length > 0))
            {
                if (listAccessors[0] is DynamicPropertyDescriptor)
                {
                    Trace.WriteLine("GetItemProperties " + (listAccessors[0] as DynamicPropertyDescriptor).Name);

                    // For a chain such as a Root descriptor followed by a tuple descriptor, the
                    // second descriptor resolves the properties itself, starting at index 1 of the
                    // chain.
                    if (listAccessors.Length > 1 && listAccessors[1] is RenderedTuplePropertyDescriptor)
                    {
                        RenderedTuplePropertyDescriptor rtpd = listAccessors[1] as RenderedTuplePropertyDescriptor;
                        return rtpd.GetItemProperties(listAccessors, 1);

                    }
                    else
                    {
                        DynamicPropertyDescriptor dpd = listAccessors[0] as DynamicPropertyDescriptor;
                        // The descriptor ignores the component and returns the handle it was built
                        // with. That handle's own ITypedList supplies the columns of its rows.
                        return (dpd.GetValue(null) as ITypedList).GetItemProperties(null);
                    }
                }
                else
                {
                    Trace.WriteLine("GetItemProperties " + listAccessors[0].GetType().Name + listAccessors[0].Name);
                    // Accessors of any other descriptor type get an empty collection, so such a
                    // nested list shows no columns.
                    return new PropertyDescriptorCollection(null);
                }
            }
            else
            {
                Trace.WriteLine("GetItemProperties");
                // Each call starts again: the previous dictionary is dropped and a new one is
                // built, so enumerating after this call yields the lists as they are now.
                _list.Clear();

                // we need to add the actual ObjectList not just the Handle


                DynamicDictionary ddList = new DynamicDictionary();
              
                // In the designer the dictionary is still built but never added, so enumeration
                // yields no rows there.
                if (!DesignerProperties.GetIsInDesignMode(this)) _list.Add(ddList);


                if (ViewModelContent.ViewModel != null
                    && ViewModelContent.ViewModel.AllViewModelClasses.Values.Count>0 )
                {
                    Trace.WriteLine("ViewModelAvailable");


                    PropertyDescriptor[] arr;
                    // The first two slots are for Root and Validations. When Cursored, each view
                    // model class gets a slot, so 4 classes give 6 slots. Otherwise there are 3
                    // slots, and the third is only for the root view model class.
                    if(Cursored)
                        arr= new PropertyDescriptor[ViewModelContent.ViewModel.AllViewModelClasses.Values.Count+2];
                    else
                        arr = new PropertyDescriptor[3];

                    ViewModelContent.ViewModel.RootHandle.AddDefaultProperties = false;

                    // Each descriptor carries the handle itself, while the dictionary carries that
                    // handle's list under the same name, so column names and row members line up.
                    arr[0] = new DynamicPropertyDescriptor(typeof(BindableViewModel), "Root", typeof(ReferenceHandle), ViewModelContent.ViewModel.RootHandle);
                    arr[1] = new DynamicPropertyDescriptor(typeof(BindableViewModel), "Validations", typeof(ExpressionHandle), ViewModelContent.ViewModel.ValidationHandle);




                    // Dictionary.Add throws on a repeated key. A view model class named Root or
                    // Validations, or two classes with the same name, therefore makes this method
                    // throw.
                    ddList.GetDict().Add("Root", ViewModelContent.ViewModel.RootHandle.GetList());
                    ddList.GetDict().Add("Validations", ViewModelContent.ViewModel.ValidationHandle.GetList());


                    int i=2;
   

                   ViewModelClass vc;
                    DynamicPropertyDescriptor dpd;

                   if (Cursored)
                   {
                       // Fills slots 2 and up in the order given by AllViewModelClasses.Values.
                       foreach (var vmc in ViewModelContent.ViewModel.AllViewModelClasses.Values)
                       {
                           vc = vmc;
                           dpd = new DynamicPropertyDescriptor(typeof(BindableViewModel), vc.Name, typeof(ExpressionHandle), vc.Handle);

                           arr[i++] = dpd;
                           ddList.GetDict().Add(vc.Name, vc.Handle.GetList());
                       }
                   }
                   else
                   {
                       vc =ViewModelContent.ViewModel.RootViewModelClass;
                       dpd = new DynamicPropertyDescriptor(typeof(BindableViewModel), vc.Name, typeof(ExpressionHandle), vc.Handle);
                       arr[i++]= dpd;
                       ddList.GetDict().Add(vc.Name, vc.Handle.GetList());
                   }
                    




                    // The descriptors come back in slot order: Root, Validations, then the class
                    // entries.
                    return new PropertyDescriptorCollection(arr);
                }
                else
                {
                    Trace.WriteLine("NO ViewModelAvailable");
                    // With no view model, or a view model without classes, no columns are
                    // reported. At runtime the enumerator still yields the one empty dictionary
                    // added above.
                    return new PropertyDescriptorCollection(null);
                }

            }
        }

        /// <summary>
        /// Returns the same fixed name for every accessor chain, and nothing in this library reads it.
        /// </summary>
        string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
        {
            return "NameOfList";
        }


        //===============================================================================
        // Represent this calss i terms of instances of DynamicDictionary (actullay only one instance)
        List<DynamicDictionary> _list = new List<DynamicDictionary>();


        // Enmerator by list getter - the enumerator used by UI elements
        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {

            (this as ITypedList).GetItemProperties(null);


            // Enumerates the list that GetItemProperties(null) has just rebuilt: one
            // DynamicDictionary at runtime, none in design mode.
            return _list.GetEnumerator();


        }
    }





    /// <summary>
    /// Used by BindableViewModel
    /// </summary>
    public class DynamicPropertyDescriptor : PropertyDescriptor
    {
        protected Type _componentType;
        protected Type _propertyType;
        protected Object _value;

        /// <summary>
        /// BindableViewModel builds each descriptor with its own type, an entry name and the handle
        /// that entry exposes.
        /// </summary>
        public DynamicPropertyDescriptor(Type componentType, string name, Type propertyType,Object Value)
            : base(name, null)
        {
            _componentType = componentType;
            _propertyType = propertyType;
            _value = Value;
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get { return _componentType; }
        }

        /// <summary>
        /// The component is ignored, which lets GetItemProperties call this with null to reach the
        /// stored handle.
        /// </summary>
        public override object GetValue(object component)
        {
            return _value;
        }

        public object Value
        {
            get { return _value; }
        }

        public override bool IsReadOnly
        {
            get { return true;}
        }

        public override Type PropertyType
        {
            // Always reports IList, whatever property type was passed to the constructor.
            get { return typeof(IList); }
        }

        public override void ResetValue(object component)
        {

        }

        /// <summary>
        /// Writes are ignored, in line with IsReadOnly.
        /// </summary>
        public override void SetValue(object component, object value)
        {

        }

        public override bool ShouldSerializeValue(object component)
        {

            return true;
        }
    }

    /// <summary>
    /// Used by BindableViewModel
    /// </summary>
    public class DynamicDictionary : DynamicObject
    {
        /// <summary>
        /// Backs the dynamic members. GetDict hands out this live instance, so entries added
        /// through it can be read as members at once.
        /// </summary>
        Dictionary<string, object> dictionary = new Dictionary<string, object>();

        public Dictionary<string, object> GetDict()
        {
            return dictionary;
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return dictionary.Keys;
        }

        public int Count
        {
            get { return dictionary.Count; }
        }

        /// <summary>
        /// Returns false for a name that is not in the dictionary, so the dynamic member lookup
        /// fails instead of giving null.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            string name = binder.Name;
            return dictionary.TryGetValue(name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Adds a new member or overwrites an existing one, and always succeeds.
            dictionary[binder.Name] = value;
            return true;
        }
    }
}
