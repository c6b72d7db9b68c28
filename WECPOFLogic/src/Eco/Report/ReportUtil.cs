/*
 * Builds a printable report template from its XML definition. LoadReport reads the paper size,
 * creates the root view model named by the nested Span, and pushes external variables into it.
 * ReportTemplateFromXDocument then builds the header, the repeating groups and the footer in that
 * order. Each band becomes a grid whose cells are placed from pixel positions divided by the view
 * model's cell size. Group content is saved to XAML and read back as an item template;
 * BindingConvertor and EditorHelper keep its bindings intact through that round trip, and
 * FlowTextConverter turns stored rich text into flow documents.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Eco.ObjectRepresentation;
using Eco.Handles;
using Eco.ViewModel.Runtime;
using Eco.Xaml;

namespace Eco.Report
{
    public class ReportUtilities
    {
        /// <summary>
        /// Only a resource whose name contains ".name.report" and whose root Report element has a
        /// Name attribute equal to name is loaded. The first such resource wins; null comes back
        /// when none matches.
        /// </summary>
        public static ReportTemplate LoadReportDefinitionFromResource(System.Reflection.Assembly a, string name, EcoSpace ecoSpace, IEcoObject root, IExternalVariableList vars)
        {
            String[] resources = a.GetManifestResourceNames();
            foreach (string res in resources)
            {
                if (res.Contains("." + name + ".report"))
                {
                    XDocument xd;
                    using (StreamReader sr = new StreamReader(a.GetManifestResourceStream(res)))
                        xd = XDocument.Load(sr);
                    XElement xe = xd.Element("Report");
                    if (xe!=null && xe.Attribute("Name")!=null &&  xe.Attribute("Name").Value==name)
                    {
                        return ReportUtilities.LoadReport(xd, ecoSpace, root, vars);
                    }
                }
            }
            return null;
        }


        public static ReportTemplate LoadReport(XDocument xd, EcoSpace ecoSpace, IEcoObject root, IExternalVariableList vars)
        {
            double paperwidth = 0;
            double paperheight = 0;

            XElement xe = xd.Element("Report");
            // Both sizes must be present before either is read; a missing or unparsable value
            // stays 0, which the viewer treats as no size given.
            if (xe.Attribute("PaperWidth") != null && xe.Attribute("PaperHeight") != null) 
            {
                double.TryParse(xe.Attribute("PaperWidth").Value, out paperwidth);
                double.TryParse(xe.Attribute("PaperHeight").Value, out paperheight);
            }

            // The root view model name sits on Report/Span/Span; without that element there is
            // nothing to bind to and no template is built.
            if (xe.Element("Span") == null || xe.Element("Span").Element("Span") == null)
            {
                return null;
            }
            XElement span = xe.Element("Span").Element("Span");

            if (span != null)
            {
                string rootName = span.Attribute("Name").Value;
                VMClass vm = ViewModelHelper.CreateFromViewModel(rootName, ecoSpace, root);
                if (vm != null)
                {
                    // Each external variable is written into the view model as an OCL variable by
                    // name, before the template is built, so its expressions see these values from
                    // the start.
                    if (vars != null && vm.VMClassDescriptor!=null && vm.VMClassDescriptor.ViewModelClass!=null && vm.VMClassDescriptor.ViewModelClass.ViewModel!=null)
                    {
                        foreach (IExternalVariable v in vars)
                        {
                            vm.VMClassDescriptor.ViewModelClass.ViewModel.SetOclVariableValueFromName(v.Name, v.Element);
                        }
                    }

                    ReportTemplate ret = ReportTemplateFromXDocument(xe, vm);
                    ret.PaperWidth = paperwidth;
                    ret.PaperHeight = paperheight;
                    return ret;
                }
            }
            return null;
        }

        private static ReportTemplate ReportTemplateFromXDocument(XElement reportelem, VMClass vmclass)
        {
            ReportTemplate result = new ReportTemplate();
            result.DataContext = vmclass;

            // Defaults of 50 by 20 pixels per grid cell apply unless the view model supplies its
            // own column width and row height.
            int textSize = 50;
            int rowSize = 20;
            if (vmclass.VMClassDescriptor!=null && vmclass.VMClassDescriptor.ViewModelClass!=null && vmclass.VMClassDescriptor.ViewModelClass.ViewModel!=null)
            {
                textSize = vmclass.VMClassDescriptor.ViewModelClass.ViewModel.ColWidth;
                rowSize = vmclass.VMClassDescriptor.ViewModelClass.ViewModel.RowHeight;
            }

            Panel footerPanel = null;
            Panel headerPanel = null;


            if (reportelem.Element("Header") != null && reportelem.Element("Header").Element("ReportBand")!=null)
            {
                headerPanel = DoReportBand(reportelem.Element("Header"), true, textSize, rowSize);
                Header header = new Header();
                // The band is measured with unbounded space so its size is known before the
                // renderer places it.
                headerPanel.Measure(new Size(double.MaxValue, double.MaxValue));
                header.Children.Add(headerPanel);

                result.Children.Add(header);
            }

            // Each top-level group is resolved against the root view model's descriptor and added
            // after the header, in document order.
            if (reportelem.Element("MainGroups") != null)
            {
                foreach (XElement repgroup in reportelem.Element("MainGroups").Elements("ReportGroup"))
                {
                    result.Children.Add(DoOneReportGroup(result, repgroup, vmclass.VMClassDescriptor, textSize, rowSize));
                }
            }


            if (reportelem.Element("Footer") != null && reportelem.Element("Footer").Element("ReportBand")!=null)
            {
                footerPanel = DoReportBand(reportelem.Element("Footer"), true, textSize, rowSize);
                Footer footer = new Footer();
                footerPanel.Measure(new Size(double.MaxValue, double.MaxValue));
                footer.Children.Add(footerPanel);
                result.Children.Add(footer);
            }

            return result;
        }

        /// <summary>
        /// Builds one repeating list for a group. The DefiningColumn names an association on the
        /// parent class, and its target class becomes the descriptor for the group's items and for
        /// any subgroups. When that column or its target is missing, null is returned.
        /// </summary>
        private static ListContent DoOneReportGroup(ReportTemplate result, XElement repgroup, VMClassDescriptor parentdescriptor, int cellw, int cellh)
        {
            VMClassDescriptor colDesc = null;

            ListContent listContent = null;

            XElement columnElement = null;
            if ( repgroup.Element("DefiningColumn")!=null &&  repgroup.Element("DefiningColumn").Element("Column")!=null)
            {
                columnElement  = repgroup.Element("DefiningColumn").Element("Column");
                if (columnElement!=null)
                    colDesc = parentdescriptor[columnElement.Attribute("Name").Value].TargetDescriptorForAssociation;
            }
            
            if (colDesc != null)
            {
                XElement footerElement = repgroup.Element("Footer");

                // A missing band element still yields an empty panel, because DoReportBand accepts
                // null.
                Panel footerPanel = DoReportBand(footerElement, true, cellw, cellh);

                XElement headerElement = repgroup.Element("Header");

                Panel headerPanel = DoReportBand(headerElement, true, cellw, cellh);


                XElement repeatingElement = repgroup.Element("RepeatingHeader");
                Panel repeatingHeaderPanel = DoReportBand(repeatingElement, true, cellw, cellh);


                XElement contentElement = repgroup.Element("Content");

                Panel contentPanel = DoReportBand(contentElement, true, cellw, cellh);


                listContent = new ListContent();

                {
                    listContent.Header = new ContentReference() { Content = headerPanel };
                    listContent.HeaderRepeated = new ContentReference() { Content = repeatingHeaderPanel };
                    listContent.Footer = new ContentReference() { Content = footerPanel };

                    // The item source is the association value reached through the data context's
                    // indexer, for example "[Orders]" for a column named Orders.
                    Binding binding = new Binding("[" + columnElement.Attribute("Name").Value + "]");
                    listContent.SetBinding(ItemsControl.ItemsSourceProperty, binding);

                    // Gives BindingExpression a converter so the writer below saves each binding
                    // as its Binding markup extension instead of the value it currently shows.
                    EditorHelper.Register<BindingExpression, BindingConvertor>();

                    StringBuilder sb = new StringBuilder();
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.ConformanceLevel = ConformanceLevel.Fragment;
                    settings.NamespaceHandling = NamespaceHandling.OmitDuplicates;
                    settings.OmitXmlDeclaration = true;
                    // Fragment conformance and no XML declaration let the output be dropped
                    // straight inside the DataTemplate markup below.
                    XamlDesignerSerializationManager dsm = new XamlDesignerSerializationManager(XmlWriter.Create(sb, settings));
                    dsm.XamlWriterMode = XamlWriterMode.Expression;

                    // A DataTemplate cannot hold a live element, so the content band is saved as
                    // XAML text and parsed back as a template, letting every list item get its own
                    // copy bound to that item.
                    XamlWriter.Save(contentPanel, dsm);


                    string contentStr = sb.ToString();
                    // Each "{}" escape is removed from the saved text so that attribute values
                    // starting with a brace are read back as markup extensions, not literal
                    // strings.
                    DataTemplate dt = (DataTemplate)XamlReader.Parse("<DataTemplate xmlns:xxx='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:ecoxaml='clr-namespace:Eco.Xaml' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" + contentStr.Replace("{}", "") + "</DataTemplate>");
                    listContent.ItemTemplate = dt;
                }


                if (repgroup.Element("SubGroups") != null)
                {
                    // Subgroups are resolved against this group's item class, so their column
                    // names refer to members of each item.
                    foreach (XElement subgroup in repgroup.Element("SubGroups").Elements("ReportGroup"))
                    {
                        ListContent subgroupElement = DoOneReportGroup(result, subgroup, colDesc, cellw, cellh);
                        listContent.SubList.Add(subgroupElement);
                    }
                }

            }
            return listContent;
        }


        /// <summary>
        /// Lays out one band as a grid. Each ReportColumn's pixel position and size become a grid
        /// cell and span; for example, with 50 by 20 cells, XPos 120, YPos 45, Width 80 and Height
        /// 10 give column 2, row 2, span 1 by 1. Data columns get a bound TextBlock, flow viewer or
        /// Image; static columns get a flow viewer loaded from stored rich text. With a null
        /// element or no ReportColumns, an empty grid with MinHeight 0 comes back.
        /// </summary>
        private static Panel DoReportBand(XElement xelem, bool useRealBinding, int cellw, int cellh)
        {
            Content cp = new Content();

            Grid container = new Grid();
            cp.Children.Add(container);

            double height = 0;

            int maxCol = 0;
            int maxRow = 0;
            if (xelem!=null && xelem.Element("ReportBand")!=null && xelem.Element("ReportBand").Element("ReportColumns") != null)
            {
                foreach (XElement repcol in xelem.Element("ReportBand").Element("ReportColumns").Elements("ReportColumn"))
                {
                    string varName = "";
                    string staticText = "";

                    // These attributes are required: int.Parse throws if any is missing or not an
                    // integer.
                    int repheight = int.Parse(repcol.Attribute("Height").Value);
                    int repwidth = int.Parse(repcol.Attribute("Width").Value);

                    int xPos = int.Parse(repcol.Attribute("XPos").Value);
                    int yPos = int.Parse(repcol.Attribute("YPos").Value);

                    int col = xPos / cellw;
                    int row = yPos / cellh;

                    // A span is never below one cell, so items smaller than a cell still take one
                    // cell.
                    int w = Math.Max(1, repwidth / cellw);
                    int h = Math.Max(1, repheight / cellh);

                    // The column count is pushed 1000 past the widest item; in the example above
                    // it becomes 2 + 1 + 1000 = 1003. Those spare columns give room for the w +
                    // 1000 spans used by items without a fixed width.
                    if (maxCol < (col + w))
                        maxCol = col + w + 1000;

                    if (maxRow < (row + h))
                        maxRow = row + h;


                    string style = repcol.Attribute("StyleRef").Value;

                    // FixedHeight and FixedWidth match only the exact text "True", while
                    // IsStaticContent is compared without case.
                    bool fixedHeight = repcol.Attribute("FixedHeight").Value == "True";
                    bool fixedWidth = repcol.Attribute("FixedWidth").Value == "True";

                    // The band's minimum height tracks the lowest bottom edge, YPos plus Height,
                    // over all its items.
                    if (height < repheight + yPos)
                        height = repheight + yPos;

                    // Any IsStaticContent value other than "false" in any case takes the static
                    // branch below.
                    if (repcol.Attribute("IsStaticContent").Value.ToLower() == "false")
                    {
                        if (repcol.Element("Column")!=null && repcol.Element("Column").Element("Column")!=null && repcol.Element("Column").Element("Column").Attribute("Name")!=null)
                        {
                            varName = repcol.Element("Column").Element("Column").Attribute("Name").Value;

                            var rb = repcol.Attribute("RenderAs");

                            string rendAs = "PlainText";
                            if (rb != null && rb.Value != null)
                                rendAs = rb.Value;

                            FrameworkElement uc = null;

                            // RenderAs is matched without case and defaults to PlainText when
                            // absent.
                            if (rendAs.ToLower() == "plaintext")
                            {
                                uc = new TextBlock();
                                if (fixedWidth)
                                    (uc as TextBlock).TextWrapping = TextWrapping.Wrap;
                                if (useRealBinding)
                                {
                                    // The data context is read through its indexer, and the
                                    // member's Value supplies the text, for example
                                    // "[Name].Value".
                                    Binding binding2 = new Binding("[" + varName + "].Value");
                                    uc.SetBinding(TextBlock.TextProperty, binding2);
                                }
                            }
                            else if (rendAs.ToLower() == "flowtext")
                            {
                                uc = new FlowDocumentScrollViewer
                                {
                                    VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
                                    HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                                    IsHitTestVisible = false,
                                    Margin = new Thickness(0),
                                };

                                if (useRealBinding)
                                {
                                    // The bound value holds stored rich text, which
                                    // FlowTextConverter turns into a FlowDocument; the binding is
                                    // one-way because the converter cannot convert back.
                                    Binding binding2 = new Binding("[" + varName + "].Value") { Mode = BindingMode.OneWay, Converter = new FlowTextConverter() };
                                    uc.SetBinding(FlowDocumentScrollViewer.DocumentProperty, binding2);
                                }
                            }
                            else if (rendAs.ToLower() == "image")
                            {
                                uc = new Image();
                                if (useRealBinding)
                                {
                                    Binding binding2 = new Binding("[" + varName + "].Value") { Mode = BindingMode.OneWay, Converter = new ImageBlobConverter() };
                                    uc.SetBinding(Image.SourceProperty, binding2);
                                }
                            }
                            else if (rendAs.ToLower() == "custom")
                            {
                            }
                            if (uc != null)
                            {
                                container.Children.Add(uc);
                                Grid.SetColumn(uc, col);
                                Grid.SetRow(uc, row);
                                Grid.SetColumnSpan(uc, w);
                                Grid.SetRowSpan(uc, h);
                                // The style key joins the style name and the element's type name,
                                // for example "S.TextBlock", and is looked up as a resource
                                // reference so it resolves once the resource dictionary is
                                // attached.
                                if (!string.IsNullOrEmpty(style))
                                    uc.SetResourceReference(FrameworkElement.StyleProperty, style + "." + uc.GetType().Name);
                                // A fixed width pins the element to its defined pixel width;
                                // otherwise it spans 1000 extra columns and can grow to the right.
                                if (fixedWidth)
                                    uc.Width = repwidth;
                                else
                                    Grid.SetColumnSpan(uc, w + 1000);
                                if (fixedHeight)
                                    uc.Height = repheight;
                            }
                        }
                    }
                    else
                    {
                        // Static content is base64 text that decodes to a XAML package of rich
                        // text.
                        staticText = repcol.Attribute("StaticContent").Value;

                        FlowDocumentScrollViewer fdsv;
                        fdsv = new FlowDocumentScrollViewer();
                        fdsv.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
                        fdsv.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
                        fdsv.IsHitTestVisible= false;
                        fdsv.Document = new FlowDocument();
                        fdsv.Margin = new System.Windows.Thickness(0);
                        fdsv.Document.PagePadding = new System.Windows.Thickness(0);
                        fdsv.Document.Focusable = false;
                        fdsv.Document.IsEnabled = false;


                        fdsv.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        fdsv.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                        container.Children.Add(fdsv);
                        Grid.SetColumn(fdsv, col);
                        Grid.SetRow(fdsv, row);
                        Grid.SetColumnSpan(fdsv, w);
                        Grid.SetRowSpan(fdsv, h);

                        if (fixedWidth)
                            fdsv.Width = repwidth;
                        else
                            Grid.SetColumnSpan(fdsv, w + 1000);

                        if (fixedHeight)
                            fdsv.Height = repheight;

                        // The viewer is measured with unbounded space after its size properties
                        // are set and before its content is loaded.
                        fdsv.Measure(new System.Windows.Size(double.MaxValue, double.MaxValue));
                        fdsv.IsEnabled = false;
                        fdsv.IsSelectionEnabled = false;
                        fdsv.IsManipulationEnabled = false;
                        fdsv.IsHitTestVisible = false;


                        TextRange tr = new TextRange(fdsv.Document.ContentStart, fdsv.Document.ContentEnd);
                        MemoryStream mems = new MemoryStream();
                        Byte[] staticTextArr = Convert.FromBase64String(staticText);

                        mems.Write(staticTextArr, 0, staticTextArr.Length);
                        mems.Flush();
                        mems.Position = 0;

                        // An empty StaticContent decodes to zero bytes, so nothing is loaded and
                        // the document stays empty.
                        if (mems.Length > 0)
                            tr.Load(mems, DataFormats.XamlPackage);
                    }
                }
            }
            for (int i = 0; i < maxCol; i++)
            {
                // Columns have a fixed width of one cell; rows size to their content but never
                // shrink below one cell height.
                container.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new GridLength(cellw), MinWidth = cellw });
            }
            for (int i = 0; i < maxRow; i++)
            {
                container.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height=new GridLength(1, GridUnitType.Auto), MinHeight=cellh });
            }

            // The band keeps at least the height of its lowest item, even when rows sized to
            // content come out shorter.
            cp.MinHeight = height;

            return cp;
        }

    }


    /// <summary>
    /// Lets a binding survive XAML saving: a BindingExpression converts to its parent Binding,
    /// which the writer then emits as markup.
    /// </summary>
    class BindingConvertor : ExpressionConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(MarkupExtension))
                return true;
            return false;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(MarkupExtension))
            {
                BindingExpression bex = value as BindingExpression;
                // Anything other than a BindingExpression cannot be turned into markup, so
                // conversion fails with an exception.
                if (bex == null)
                    throw new Exception();
                return bex.ParentBinding;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    static class EditorHelper
    {

        /// <summary>
        /// Attaches TC as the type converter of T for TypeDescriptor lookups, which the XAML writer
        /// consults when saving values of T. Each call adds the attribute again.
        /// </summary>
        public static void Register<T, TC>()
        {
            Attribute[] attrs = new Attribute[1];
            TypeConverterAttribute att = new TypeConverterAttribute(typeof(TC));

            attrs[0] = att;
            TypeDescriptor.AddAttributes(typeof(T), attrs);
        }
    }

    public class FlowTextConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Builds a new empty FlowDocument for each value and fills it from the stored rich text.
        /// The value is first read as base64; if decoding fails, the string's UTF-8 bytes are loaded
        /// as plain text instead. A null value decodes as an empty string, giving zero bytes and an empty
        /// document.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FlowDocument fd = new FlowDocument();
            fd.PagePadding = new Thickness(0);
            fd.Focusable = false;
            fd.IsEnabled = false;
            TextRange tr = new TextRange(fd.ContentStart, fd.ContentEnd);


            MemoryStream mems = new MemoryStream();
            bool ok = false;
            Byte[] staticTextArr;
            try
            {
                staticTextArr = System.Convert.FromBase64String((string)value ?? "");
                mems.Write(staticTextArr, 0, staticTextArr.Length);
                ok = true;
            }
            catch (Exception)
            { 
            }
            if (!ok)
            {
                UTF8Encoding utf8 = new UTF8Encoding();
                staticTextArr = utf8.GetBytes((string)value);
                mems.Write(staticTextArr, 0, staticTextArr.Length);
            }

            mems.Flush();
            mems.Position = 0;

            if (mems.Length > 0)
                tr.Load(mems, ok ? DataFormats.XamlPackage : DataFormats.Text);
            // A fresh document is returned every time, so each bound element holds its own
            // FlowDocument.
            return fd;
        }

        /// <summary>
        /// Only one-way bindings use this converter, so converting back is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
