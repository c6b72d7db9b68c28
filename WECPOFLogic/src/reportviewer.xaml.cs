/*
 * Turns a named report definition into a paged document in the viewer. PerformReport looks up the
 * definition's XML, builds a ReportTemplate bound to live data, renders it into a FixedDocument
 * sized from the template's paper values, and hands that document to the viewer.
 */
using System;
using System.Xml.Linq;
using Eco.Handles;
using Eco.Report;
using Eco.ViewModel.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Eco.ObjectRepresentation;

namespace WECPOFLogic
{
    /// <summary>
    /// Interaction logic for ReportViewer.xaml
    /// </summary>
    public partial class ReportViewer : UserControl
    {
        public ReportViewer()
        {
            InitializeComponent();
        }

        public void PerformReport(IEcoObject obj, IExternalVariableList vars, Type ecoSpaceType, EcoSpace ecoSpace, string reportName, ResourceDictionary rd)
        {
            // A null result means no definition has this name, so the user is told and nothing is
            // rendered.
            string xmlreport = ViewModelDefinitionsInApplication.ReportXmlDefFromName(reportName, ecoSpaceType);
            if (xmlreport == null)
            {
                MessageBox.Show("No report definition with this name found?! " + reportName);
                return;
            }
            XDocument doc = XDocument.Parse(xmlreport);
            ReportTemplate res = ReportUtilities.LoadReport(doc, ecoSpace, obj, vars);

            ReportTemplateRenderer renderer = new ReportTemplateRenderer();
            FixedDocument fd = new FixedDocument();
            // A paper size of zero means the report gave none or it failed to parse, so the
            // renderer keeps its own default for that dimension.
            if (res.PaperWidth > 0)
                renderer.PaperWidth = res.PaperWidth;
            if (res.PaperHeight > 0)
                renderer.PaperHeight = res.PaperHeight;
            // The same dictionary goes to both the template and the document, so style keys
            // resolve while the template is rendered and again on the finished pages.
            res.Resources = rd;
            fd.Resources = rd;
            renderer.RenderFixedDoc(res, fd);
            documentViewer1.Document = fd;
            fd.PreviewMouseMove += new MouseEventHandler(fd_PreviewMouseMove);
        }

        /// <summary>
        /// Every mouse move over the document is marked handled, so no element on the rendered
        /// pages reacts to it.
        /// </summary>
        void fd_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }


    }
}
