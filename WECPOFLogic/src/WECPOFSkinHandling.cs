/*
 * Keeps a table of named WPF skins and swaps the active resource dictionary when one is picked.
 * Skin names are mapped to file names by scanning PathToStyles for .xaml files, or else by reading
 * a Styles.xml manifest from the site of origin. If neither yields any, the keys of
 * SkinDictionaries are used instead. Set PathToStyles before BuildSkinsMenu, which binds
 * ChangeSkinCommand, fills the table and adds one menu item per skin. Clicking an item calls
 * ApplySkin, which puts the loaded dictionary on the application or on the element given to
 * ResourceDictionaryTargetForStyles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Eco.Handles;
using System.IO;
using System.Xml.Linq;
using System.Windows.Resources;
using System.Windows.Input;
using System.Security.Permissions;

namespace WECPOFLogic
{
    public class WECPOFSkinHandling
    {
        public static readonly RoutedCommand ChangeSkinCommand = new RoutedCommand("ChangeSkinCommand", typeof(WECPOFCommonTabBasedScreenLogic));
	
        FrameworkElement _frameworkelement;
        FrameworkElement _resourcetarget;
	    /// <summary>
	    /// Prebuilt dictionaries keyed by skin name, filled by callers through SkinDictionaries;
	    /// ApplySkin falls back to them when both URI loads fail.
	    /// </summary>
	    private Dictionary<string, ResourceDictionary> _skinDictionaries = new Dictionary<string, ResourceDictionary>();
        /// <summary>
        /// Maps skin name to file name; every shown Add stores a string, and a duplicate name makes
        /// Add throw.
        /// </summary>
        private Dictionary<string,object> _skins = new Dictionary<string,object>();
        private string _pathToStyles = "";
	
        public WECPOFSkinHandling(FrameworkElement fe)
        {
	        _frameworkelement = fe;
        }
	
        /// <summary>
        /// Handler for ChangeSkinCommand: the parameter must be a relative URI of a compiled
        /// resource dictionary, and the result always replaces Application resources, ignoring
        /// _resourcetarget.
        /// </summary>
        private void ChangeSkin(object sender, ExecutedRoutedEventArgs e)
        {
	        ResourceDictionary lNewSkin = new ResourceDictionary();
	        lNewSkin.MergedDictionaries.Add(Application.LoadComponent(
		        new Uri(e.Parameter as string, UriKind.Relative)) as ResourceDictionary);
	        Application.Current.Resources = lNewSkin;
        }
	
        private void ChangeSkinEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
	        e.CanExecute = true;
        }
	
        /// <summary>
        /// Applies whichever key the dictionary enumerates first; does nothing when no skins are
        /// known.
        /// </summary>
        public void ApplyFirstStyle()
        {
            if (_skins.Count > 0)
                ApplySkin(_skins.Keys.ToArray()[0]);
        }

        public void ApplySkin(string skinname)
        {
            ResourceDictionary lNewSkin = new ResourceDictionary();
            object style;

            // An unknown name is used directly as the file name, which is what happens for menu
            // clicks, since they pass file names such as "Blue.xaml".
            if (!_skins.TryGetValue(skinname, out style))
                style = skinname;

            try
            {
                FileIOPermission perm = 
                    new FileIOPermission(PermissionState.Unrestricted);
                // In partial trust Demand throws, so control goes straight to the absolute-URI
                // attempt below.
                perm.Demand();

                string sep = "/";
                // Example: PathToStyles "Styles" with "Blue.xaml" gives "Styles/Blue.xaml", while
                // "C:\Skins" gives "C:\Skins\Blue.xaml".
                if (PathToStyles.Contains("\\")) sep = "\\";

                lNewSkin.MergedDictionaries.Add(Application.LoadComponent(
                    new Uri(PathToStyles + sep + (string)style, UriKind.Relative)) as ResourceDictionary);
            }
            catch
            {
                try
                {
                    // Second attempt builds an absolute URI with "/"; it throws when the joined
                    // string is not absolute, for example when PathToStyles is empty.
                    lNewSkin = new ResourceDictionary() { Source = new Uri(PathToStyles + "/" + (string)style, UriKind.Absolute) };
                }
                catch
                {
                    // Last fallback; if no prebuilt dictionary has this name, the current
                    // resources are left untouched.
                    if (!_skinDictionaries.TryGetValue(skinname, out lNewSkin))
                        return;
                }

            }

            if (_resourcetarget == null)
                Application.Current.Resources = lNewSkin;
            else
                _resourcetarget.Resources = lNewSkin;

        }
        
        private void skin_Click(object sender, RoutedEventArgs e)
        {
	        // The parameter holds the file name from _skins, not the display name, so ApplySkin's
	        // lookup misses and the file name is used as is.
	        string lSkinName = (sender as MenuItem).CommandParameter as string;
	        ApplySkin(lSkinName);
        }
	
        public Dictionary<string, ResourceDictionary> SkinDictionaries
        {
            get { return _skinDictionaries; }
        }

        public void BuildSkinsMenu(MenuItem ChangeSkinMenu)
        {
            // Each call adds another binding, and InitSkins does not clear _skins, so a second
            // call would hit duplicate keys.
            _frameworkelement.CommandBindings.Add(
                new CommandBinding(
                    ChangeSkinCommand,
                    new ExecutedRoutedEventHandler(ChangeSkin),
                    new CanExecuteRoutedEventHandler(ChangeSkinEnabled))
            );
            
            InitSkins();

            // Here name and value are equal, so ApplySkin's URI loads fail and the prebuilt
            // dictionary under that name is applied.
            if (_skins.Count == 0)
            {
                foreach (KeyValuePair<string, ResourceDictionary> rd in _skinDictionaries)
                {
                    _skins.Add(rd.Key, rd.Key);
                }
            }

            MenuItem m;
            foreach (string skinname in _skins.Keys)
            {
                m = new MenuItem();
                m.Header = skinname;
                m.CommandParameter = _skins[skinname];
                m.Click += new RoutedEventHandler(skin_Click);
                ChangeSkinMenu.Items.Add(m);
            }


        }
        public Dictionary<string,object> Skins
        {
            get { return _skins; }
        }
        public string PathToStyles
        {
            get
            {
                return _pathToStyles;
            }
            set
            {
                _pathToStyles = value;
            }
        }
        public void InitSkins()
        {
            try
            {
                FileIOPermission perm =
                    new FileIOPermission(PermissionState.Unrestricted);
                perm.Demand();
                if (Directory.Exists(PathToStyles))
                {

                    foreach (string file in Directory.GetFiles(PathToStyles))
                    {
                        FileInfo fi = new FileInfo(file);
                        if (String.Compare(fi.Extension, ".xaml", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                        {
                            // The key is the text before the first dot, so "Dark.Blue.xaml"
                            // becomes "Dark" and "Dark.Red.xaml" would collide with it.
                            _skins.Add(fi.Name.Remove(fi.Name.IndexOf(".")), fi.Name);
                        }
                    }
                }
                else
                    InitSkinsFromManifest();
            }
            catch
            {
                    // Any failure in the directory scan, including a duplicate key, moves on to
                    // the manifest, keeping entries already added.
                    InitSkinsFromManifest();
            }
        }
        private void InitSkinsFromManifest()
        {
            try
            {
                // The manifest's root children must carry Name and File attributes; a missing one
                // throws, is swallowed, and leaves the skins read so far.
                StreamResourceInfo sri = Application.GetRemoteStream(new Uri("pack://siteoforigin:,,,/Styles.xml", UriKind.Absolute));
                XDocument xdoc;
                using (StreamReader sr = new StreamReader(sri.Stream))
                    xdoc = XDocument.Load(sr);
                if (xdoc != null && xdoc.Root != null)
                {
                    foreach (XElement xe in xdoc.Root.Elements())
                    {
                        _skins.Add(xe.Attribute("Name").Value, xe.Attribute("File").Value);
                    }
                }
            }
            catch
            {
            }
           
        }
        /// <summary>
        /// alternative Ressource-Dictionary für die Styles
        /// wird verwendet, wenn das WindowRessource-Modell nicht funktioniert.
        /// Die Dictionary ist leider nicht synchron zum Window-Dictionary,
        /// deshalb müssen diese Styles als Referenzen vorhanden sein (siehe
        /// CurrentStyleDict
        /// </summary>
        /// <param name="resourcetarget"></param>
        public void ResourceDictionaryTargetForStyles(FrameworkElement resourcetarget)
        {
            _resourcetarget = resourcetarget;
        }
        /// <summary>
        /// die Ressource-Dictionary abhängig vom Modus:
        /// Window.Resources: gibts keine Res-Dict: Application.Resources
        /// </summary>
        public ResourceDictionary CurrentStyleDict
        {
            get 
            {
                if(_resourcetarget == null)
                    return Application.Current.Resources;
                else
                    return _resourcetarget.Resources;
             }
        }
      }
   }
