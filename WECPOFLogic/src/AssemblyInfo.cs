using System;
using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("LogicFlower")]
[assembly: AssemblyDescription("FlowerPOF Logic")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("EvraNo")]
[assembly: AssemblyProduct("LogicFlower")]
[assembly: AssemblyCopyright("Copyright © EvraNo 2010")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("687cb677-07a8-48bf-bb3a-38c28e285bdf")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("7.0.0.8784")]
[assembly: AssemblyFileVersion("7.0.0.0")]
