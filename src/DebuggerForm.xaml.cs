/*
 * Shows a paused script in a debugger window and sends the user's choice back as JSON. The caller
 * must set action before the window loads, because Window_Loaded calls parseData, which reads its
 * options and content. parseData fills the read-only editor with the script lines, breakpoint and
 * current-line colors, and three tables: variables, expressions and evaluations. The variable
 * table can then be searched, shown, deleted from or added to. Each option button makes
 * Button_Click send the chosen option with the current breakpoints, variable names and expressions
 * through NETKeyListener.sendStringDebugger.
 */
using FlexiDesktop.Beans.Parser;
using System;
using System.Windows;
using DevExpress.Xpf.Editors;
using FlexiDesktop.Controls;
using FlexiDesktop.Utils;
using System.IO;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;
using Newtonsoft.Json;
using System.Data;
using MdXaml;
using FlexiDesktop.Event;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using System.Collections;
using System.Text.RegularExpressions;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for DebuggerForm.xaml
    /// </summary>
    /// 
    public partial class DebuggerForm : Window
    {
        public BaseEdit baseEdit;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        private const int GWL_STYLE = -16;

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int WS_SYSMENU = 0x80000;

        /// <summary>
        /// Static, so the flag is shared by every DebuggerForm; OnChanged is its only writer here.
        /// </summary>
        private static bool isFinishApply = false;

        /// <summary>
        /// Must be set before Show: parseData dereferences options, content and content.variables
        /// without null checks.
        /// </summary>
        public Beans.Parser.Action action;

        /// <summary>
        /// Created on the first parseData and kept; its breakpointList is what Button_Click sends
        /// back.
        /// </summary>
        private IconBarMargin iconBarMargin;

        private TextMarkerService textMarkerService;

        /// <summary>
        /// Rebuilt on every parseData; the click handlers read and edit these same instances.
        /// </summary>
        private DataTable dtVariable, dtExp, dtEval;

        public DebuggerForm()
        {
            InitializeComponent();
        }

        // Define the event handlers.
        private static void OnChanged(object source, FileSystemEventArgs e)
        {
            isFinishApply = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // Clearing WS_SYSMENU from the Win32 style hides the title-bar system menu and close
            // button, so the window is left through the option buttons.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);

            parseData();
        }

        public void parseData()
        {
            this.buttonContainer.Children.Clear();

            // One button per option, tagged with its 1-based position; for options ["Step Over",
            // "Continue"] the Tags are "1" and "2" and the Names "StepOver" and "Continue", since
            // element names cannot hold spaces.
            for (int i = 0; i < this.action.options.Length; i++)
            {
                FlexiButton btn = new FlexiButton();
                btn.Tag = (i + 1) + "";
                btn.Name = this.action.options[i].Replace(" ", "");
                btn.Content = this.action.options[i];
                btn.Click += Button_Click;
                this.buttonContainer.Children.Add(btn);
                if (i == 0)
                {
                    btn.Focus();
                }
            }

            // parseData is public and can run again on the same window, so the text is emptied
            // before the lines are appended.
            this.avValue.Text = "";
            this.textMarkerService = new TextMarkerService(this.avValue.Document);

            // The margin is inserted only once, so repeated calls do not stack extra margins at
            // index 1.
            if (this.iconBarMargin == null)
            {
                this.iconBarMargin = new IconBarMargin(new IconBarManager(), this.avValue, this.textMarkerService);
                this.avValue.TextArea.LeftMargins.Insert(1, this.iconBarMargin);

                this.avValue.IsReadOnly = true;
            }
            
            // Emptied so the list holds only this pause's breakpoints.
            iconBarMargin.breakpointList.Clear();
            for (int i = 0; i < action.content.lines.Length; i++)
            {
                // Carriage returns are stripped and one Environment.NewLine is appended, so each
                // entry becomes exactly one editor line even with CRLF input.
                this.avValue.AppendText(action.content.lines[i].Replace("\r", ""));
                this.avValue.AppendText(Environment.NewLine);
            }

            this.Title = "Debugger - " + action.content.trigger;
            // Drops highlights left by an earlier call.
            this.avValue.TextArea.TextView.LineTransformers.Clear();
            foreach (string breakpoint in action.content.breakpoints)
            {
                if (!iconBarMargin.breakpointList.Contains(Convert.ToInt16(breakpoint)))
                    iconBarMargin.breakpointList.Add(Convert.ToInt16(breakpoint));

                if (Convert.ToInt16(breakpoint) == action.content.current_line)
                {
                    this.avValue.TextArea.TextView.LineTransformers.Add(new LineColorizer(Convert.ToInt32(breakpoint), Brushes.Red));
                }
                else
                    this.avValue.TextArea.TextView.LineTransformers.Add(new LineColorizer(Convert.ToInt32(breakpoint), Brushes.Yellow));
            }
            // The current line is always red, breakpoint or not.
            this.avValue.TextArea.TextView.LineTransformers.Add(new LineColorizer(Convert.ToInt32(action.content.current_line), Brushes.Red));

            this.avValue.ScrollTo(action.content.current_line, 0);

            // VariableName, the full Value, and Info, the display text: a 1000-character value
            // keeps its first 600 characters there, with CRLF turned into spaces. Names missing
            // from local_variables get "Not Found" in both value columns, which btnShow_Click
            // tests for.
            dtVariable = new DataTable("variable");
            dtVariable.Columns.Add("VariableName");
            dtVariable.Columns.Add("Value");
            dtVariable.Columns.Add("Info");
            for (int i = 0; i < action.content.variables.Length; i++)
            {
                DataRow dr = dtVariable.NewRow();
                dr[0] = action.content.variables[i];
                if (action.content.local_variables.ContainsKey(action.content.variables[i]))
                {
                    string value = action.content.local_variables[action.content.variables[i]].ToString();
                    dr[1] = value;
                    if(value.Length > 600)
                    {
                        dr[2] = value.Substring(0, 600).Replace("\r\n", " ");
                    }
                    else
                    {
                        dr[2] = value;
                    }
                }
                else
                {
                    dr[1] = "Not Found";
                    dr[2] = "Not Found";
                }
                dtVariable.Rows.Add(dr);
            }
            this.dgVariable.ItemsSource = dtVariable.DefaultView;

            dtExp = new DataTable("expression");
            dtExp.Columns.Add("Expression");
            // Expressions and evaluations may be null and then give empty tables, unlike
            // variables.
            if (action.content.expressions != null) 
            {
                for (int i = 0; i < action.content.expressions.Length; i++)
                {
                    DataRow dr = dtExp.NewRow();
                    dr[0] = action.content.expressions[i];
                    dtExp.Rows.Add(dr);
                }
            }
            this.dgExpression.ItemsSource = dtExp.DefaultView;

            dtEval = new DataTable("evaluation");
            dtEval.Columns.Add("Evaluation");
            if (action.content.evaluations != null)
            {
                for (int i = 0; i < action.content.evaluations.Length; i++)
                {
                    DataRow dr = dtEval.NewRow();
                    dr[0] = action.content.evaluations[i];
                    dtEval.Rows.Add(dr);
                }
            }
            this.dgEvaluate.ItemsSource = dtEval.DefaultView;

            // OverrideCursor applies to the whole application, so this sets the arrow cursor
            // everywhere once the view is filled.
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Toggles between transparent and red; any background other than Brushes.Transparent,
        /// compared by reference, turns transparent.
        /// </summary>
        private void btnBreak_Click(object sender, RoutedEventArgs e)
        {
            if((sender as FlexiButton).Background == Brushes.Transparent)
            {
                (sender as FlexiButton).Background = Brushes.Red;
            }
            else
                (sender as FlexiButton).Background = Brushes.Transparent;
        }

        /// <summary>
        /// The reply looks like
        /// {"action":"2","breakpoints":[3,7],"variables":[...],"expressions":[...]}; evaluations
        /// are not sent. Breakpoints come from the margin, so ones the user toggled there are
        /// included.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            FlexiButton btn = (FlexiButton)sender;

            dynamic result = new System.Dynamic.ExpandoObject();
            result.action = btn.Tag == null ? "" : btn.Tag.ToString();
            
            // Sorted, so the reply lists breakpoints in order whatever order they were set in.
            this.iconBarMargin.breakpointList.Sort();
            result.breakpoints = this.iconBarMargin.breakpointList.ToArray();

            ArrayList variables = new ArrayList();
            // Reads the table rows, not the filtered view, so an active search does not drop
            // names; added rows are sent and deleted ones are not.
            for(int i = 0; i < dtVariable.Rows.Count; i++)
            {
                variables.Add(dtVariable.Rows[i][0] == null ? "" : dtVariable.Rows[i][0].ToString());
            }
            result.variables = variables.ToArray();

            ArrayList exps = new ArrayList();
            for (int i = 0; i < dtExp.Rows.Count; i++)
            {
                exps.Add(dtExp.Rows[i][0].ToString() == null ? "" : dtExp.Rows[i][0].ToString());
            }
            result.expressions = exps.ToArray();

            NETKeyListener.sendStringDebugger(JsonConvert.SerializeObject(result));
        }

        private void btnShow_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected there is nothing to show.
            if (this.dgVariable.SelectedIndex < 0)
            {
                return;
            }
            // The grid shows the table's default view, filtered by the search box, so the selected
            // index is a view index. A row newly typed in the grid has an index past the view, so it
            // has no value to show.
            if(this.dtVariable.DefaultView.Count > this.dgVariable.SelectedIndex)
            {
                // Info is tested, so a value stored as "Not Found" text is treated as missing.
                string valueTxt = this.dtVariable.DefaultView[this.dgVariable.SelectedIndex][2] == null ? "" : this.dtVariable.DefaultView[this.dgVariable.SelectedIndex][2].ToString();

                if (!valueTxt.Equals("Not Found"))
                {
                    string value = this.dtVariable.DefaultView[this.dgVariable.SelectedIndex][1] == null ? "" : this.dtVariable.DefaultView[this.dgVariable.SelectedIndex][1].ToString();
                    // Values starting with { or [ open DebuggerVariableForm with the full Value
                    // column; others show Info, so a 1000-character plain value shows only its
                    // first 600 characters.
                    if (valueTxt.StartsWith("{") || valueTxt.StartsWith("["))
                    {
                        DebuggerVariableForm debuggerVariableForm = new DebuggerVariableForm();
                        debuggerVariableForm.value = value;
                        debuggerVariableForm.ShowDialog();
                    }
                    else
                    {
                        MessageBox.Show(this.dtVariable.DefaultView[this.dgVariable.SelectedIndex][2] == null ? "" : this.dtVariable.DefaultView[this.dgVariable.SelectedIndex][2].ToString());
                    }
                }
                else
                {
                    MessageBox.Show("Variable value is not found");
                }
            }
            else
            {
                MessageBox.Show("Cannot see value of new variable");
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.dgVariable.SelectedIndex >= 0 && this.dtVariable.DefaultView.Count > this.dgVariable.SelectedIndex)
            {
                // The view row maps back to its table row, so the right row is removed while a
                // filter is on.
                this.dtVariable.Rows.Remove(this.dtVariable.DefaultView[this.dgVariable.SelectedIndex].Row);
                this.dgVariable.ItemsSource = dtVariable.DefaultView;
            }
        }

        private void txtSearch_KeyUp(object sender, KeyEventArgs e)
        {
            // The filter is a prefix match: typing "o'k" gives VariableName like 'o''k%', with the
            // quote doubled for the filter syntax.
            if(this.txtSearch.Text.Length == 0)
            {
                this.dtVariable.DefaultView.RowFilter = null;
            }
            else
                // The LIKE wildcards and brackets are put in brackets so they match themselves.
                this.dtVariable.DefaultView.RowFilter = "VariableName like '" + Regex.Replace(this.txtSearch.Text, @"[\[\]*%]", "[$0]").Replace("'", "''") + "%'";
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            // The typed name comes back through the shared Util.inputValue after the modal dialog
            // closes.
            InputBoxForm inputBoxForm = new InputBoxForm();
            inputBoxForm.Title = "New Variable";
            inputBoxForm.isPassword = false;
            inputBoxForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            inputBoxForm.ShowDialog();

            // AsDataView gives a view separate from DefaultView, so this filter does not change
            // what the grid shows.
            var duplicateRows = dtVariable.AsDataView();
            // DataTable comparisons are case-insensitive by default, so "X" counts as a duplicate
            // of "x"; a duplicate name is skipped without a message.
            duplicateRows.RowFilter = "Variablename = '" + (Util.inputValue ?? "").Replace("'", "''") + "'";
            if(duplicateRows.Count == 0)
            {
                dtVariable.AsDataView().RowFilter = "";
                DataRow dr = dtVariable.NewRow();
                dr[0] = Util.inputValue;
                // Same lookup and 600-character Info cut as parseData.
                if (action.content.local_variables.ContainsKey(dr[0].ToString()))
                {
                    dr[1] = action.content.local_variables[dr[0].ToString()].ToString();
                    if (action.content.local_variables[dr[0].ToString()].ToString().Length > 600)
                    {
                        dr[2] = action.content.local_variables[dr[0].ToString()].ToString().Substring(0, 600).Replace("\r\n", " ");
                    }
                    else
                    {
                        dr[2] = action.content.local_variables[dr[0].ToString()].ToString();
                    }
                }
                else
                {
                    dr[1] = "Not Found";
                    dr[2] = "Not Found";
                }
                dtVariable.Rows.Add(dr);
                this.dgVariable.ItemsSource = dtVariable.DefaultView;
            }
        }
    }
}
