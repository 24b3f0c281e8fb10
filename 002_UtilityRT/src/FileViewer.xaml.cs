/*
 * Shows a string in a window, pretty-printing it as indented XML when it parses and showing the
 * raw text when it does not; the button first asks the owning browser page to clear its selection,
 * then closes.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;
using UtilityRT.Pages;
using UtilityRT.Utils;

namespace UtilityRT
{
    /// <summary>
    /// Interaction logic for FileViewer.xaml
    /// </summary>
    public partial class FileViewer : Window
    {
        /// <summary>
        /// May be null; Button_Click checks it before calling ClearSelection.
        /// </summary>
        private XMLBrowserPage parentPage;

        public FileViewer(string data, XMLBrowserPage parent_page)
        {
            InitializeComponent();
            this.parentPage = parent_page;

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(data);
                fileContent.Text = Beautify(doc);
            }
            catch (System.Exception e)
            {
                // Any parse or formatting failure lands here, so malformed or non-XML input is
                // still shown exactly as given.
                fileContent.Text = data;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (parentPage != null)
                parentPage.ClearSelection();

            this.Close();
        }

        private string Beautify(XmlDocument doc)
        {
            StringBuilder sb = new StringBuilder();
            // Four-space indent with CRLF line breaks; Replace turns line breaks inside text
            // content into the same CRLF.
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "    ",
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace
            };
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                doc.Save(writer);
            }
            return sb.ToString();
        }
    }
}
