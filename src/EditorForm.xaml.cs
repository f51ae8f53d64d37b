/*
 * Edits a script value in an AvalonEdit editor (avValue) for a DevExpress BaseEdit that the caller
 * assigns to baseEdit before Save. Format writes the text to Sample.jscript in the
 * application-data folder and runs AStyle on that file. It then waits briefly for a
 * FileSystemWatcher change event, reads the file back and tidies the result before it replaces the
 * editor text. Window_Loaded attaches a text marker service and an icon bar margin and clears the
 * breakpoints.
 */
using DevExpress.Xpf.Editors;
using FlexiDesktop.Controls;
using FlexiDesktop.Utils;
using ICSharpCode.AvalonEdit;
using System;
using System.Diagnostics;
using System.IO;
using System.Speech.Synthesis;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for EditorForm.xaml
    /// </summary>
    public partial class EditorForm : Window
    {
        /// <summary>
        /// Scratch buffer used only by Format while it rewrites the text.
        /// </summary>
        string Value;
        public BaseEdit baseEdit;
        public EditorForm()
        {
            InitializeComponent();
        }

        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            switch (((Button)e.Source).Name)
            {
                case "tbtnSave":
                    // Writes the editor text back to baseEdit with "\r\n" line breaks, then closes
                    // with DialogResult true.
                    baseEdit.EditValue = avValue.Text.Replace(Environment.NewLine, "\r\n");
                    DialogResult = true;
                    Close();
                    break;
                case "tbtnCancel":
                    Close();
                    break;
                case "tbtnFormat":
                    {
                        string pathFile = Path.Combine(SystemConfiguration.GetApplicationData(), "Sample.jscript");

                        this.Value = avValue.Text;
                        if (!string.IsNullOrEmpty(this.Value))
                        {
                            this.Value = this.Value.Replace("/*", Environment.NewLine + "/*").Replace("*/ ", " */" + Environment.NewLine);

                            using (StreamWriter writer = new StreamWriter(pathFile))
                            {
                                writer.Write(this.Value);
                                writer.Flush();
                                writer.Close();
                            }
                            // Reset before the watcher starts; OnChanged sets it when any
                            // *.jscript file in that folder changes.
                            isFinishApply = false;
                            FileSystemWatcher watcher;
                            watcher = new FileSystemWatcher();
                            watcher.Path = SystemConfiguration.GetApplicationData();
                            watcher.NotifyFilter = NotifyFilters.LastWrite
                                                 | NotifyFilters.FileName
                                                 | NotifyFilters.DirectoryName
                                                 | NotifyFilters.LastAccess;

                            watcher.Filter = "*.jscript";
                            watcher.Changed += OnChanged;

                            watcher.EnableRaisingEvents = true;

                            // AStyle is given the full path of Sample.jscript in the
                            // application-data folder, and the file is read only after AStyle
                            // has exited, so it is complete however long formatting takes.
                            Process.Start("AStyle.exe", "--style=java -y \"" + pathFile + "\"").WaitForExit();

                            int k = 0;
                            // The UI thread then waits at most 3 × 500 ms = 1.5 s for the change
                            // event.
                            while(!isFinishApply)
                            {
                                Thread.Sleep(500);
                                k++;
                                if(k == 3)
                                {
                                    break;
                                }
                            }

                            // The watcher is disposed and the file read whether or not the event
                            // arrived within the wait.
                            watcher.Dispose();
                            watcher = null;

                            this.Value = string.Empty;

                            using (StreamReader reader = new StreamReader(pathFile))
                            {
                                while (!reader.EndOfStream)
                                {
                                    // Every line read, including the last, gets a newline
                                    // appended; the removal further down strips that final one.
                                    this.Value = this.Value + reader.ReadLine() + Environment.NewLine;
                                }
                                reader.Close();
                            }

                            // Joins "$ {" from the formatter's output back into "${".
                            this.Value = this.Value.Replace("$ {", "${");
                            // The trailing newline is removed only when the text is longer than 6
                            // characters; a shorter result keeps it.
                            if (this.Value.Length > 6)
                            {
                                // Checks the character at index 7: "script: x" has a space there,
                                // so every "script: " becomes "script:" followed by a line break.
                                if (this.Value.Length > 7 && this.Value[7].Equals(' '))
                                {
                                    this.Value = this.Value.Replace("script: ", "script:" + Environment.NewLine);
                                }

                                // untuk [Enter] terakhir yang tidak diinginkan
                                this.Value = this.Value.Remove(this.Value.Length - Environment.NewLine.Length);
                            }

                            avValue.Text = "";
                            avValue.AppendText(this.Value.Replace("*/ ", " */ "));
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Static, so all EditorForm instances share the flag; OnChanged runs on a watcher thread
        /// and only sets it to true.
        /// </summary>
        private static bool isFinishApply = false;
        private static void OnChanged(object source, FileSystemEventArgs e)
        {
            isFinishApply = true;
        }

        private IconBarMargin iconBarMargin;
        private TextMarkerService textMarkerService;

        public TextEditor getEditor()
        {
            return avValue;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            textMarkerService = new TextMarkerService(avValue.Document);
            // The margin is created once per form and reused on later loads, while a new
            // TextMarkerService is made on every load.
            if (iconBarMargin == null)
            {
                iconBarMargin = new IconBarMargin(new IconBarManager(), avValue, textMarkerService);
                avValue.TextArea.LeftMargins.Insert(1, iconBarMargin);
            }
            iconBarMargin.breakpointList.Clear();
        }
    }
}
