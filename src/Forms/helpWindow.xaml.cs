/*
 * Shows the help pages by loading five RTF documents from the manifest resources of a separate
 * assembly into five flow documents, and dims the parent while it is open. Escape or the close
 * button closes it, and the Closed handler restores the parent's opacity.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace VALNEBEX.Forms
{
    public partial class HelpWindow : Window
    {
        private Window parent;

        public HelpWindow(Window parent)
        {
            InitializeComponent();

            // The parent is dimmed here and brightened again only in the Closed handler.
            this.parent = parent;
            this.parent.Opacity = 0.4;

            Assembly thisExe;
            string resourceName = "VALNEBEX.resources";
            TextRange tr;
            Stream stream;

            // Loads the assembly named "VALNEBEX.resources". If the loader cannot find it, the
            // constructor throws and the window never opens.
            thisExe = System.Reflection.Assembly.Load(resourceName);

            // Each block replaces the whole content of one document. GetManifestResourceStream
            // returns null for a name it does not know, so every name must match the embedded
            // resource exactly, including case and folder parts.
            tr = new TextRange(doc1.ContentStart, doc1.ContentEnd);
            stream = thisExe.GetManifestResourceStream("VALNEBEX.resources.Help.about.rtf");
            tr.Load(stream, DataFormats.Rtf);
            stream.Dispose();

            tr = new TextRange(doc2.ContentStart, doc2.ContentEnd);
            stream = thisExe.GetManifestResourceStream("VALNEBEX.resources.Help.howUse.rtf");
            tr.Load(stream, DataFormats.Rtf);
            stream.Dispose();

            tr = new TextRange(doc3.ContentStart, doc3.ContentEnd);
            stream = thisExe.GetManifestResourceStream("VALNEBEX.resources.Help.functions.rtf");
            tr.Load(stream, DataFormats.Rtf);
            stream.Dispose();

            tr = new TextRange(doc4.ContentStart, doc4.ContentEnd);
            stream = thisExe.GetManifestResourceStream("VALNEBEX.resources.Help.workHist.rtf");
            tr.Load(stream, DataFormats.Rtf);
            stream.Dispose();

            tr = new TextRange(doc5.ContentStart, doc5.ContentEnd);
            stream = thisExe.GetManifestResourceStream("VALNEBEX.resources.Help.connLoc.rtf");
            tr.Load(stream, DataFormats.Rtf);
            stream.Dispose();

            this.KeyDown += new KeyEventHandler(HelpWindow_KeyDown);
        }

        private void HelpWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void butClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void helpWindow_Closed(object sender, EventArgs e)
        {
            parent.Opacity = 1;
        }
    }
}
