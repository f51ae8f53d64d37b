/*
 * Hands out WPF controls by a short kind string such as "txt", "pmt" or "datagrid". Each getter
 * goes through getControlInternal, which reuses a control waiting in that kind's cache list or
 * else builds one in newControlInternal, and it counts how many of that kind have been handed out.
 * Most factories set Tag to the kind string and wire events to the pool's two listener objects, so
 * getType can later read the kind back from the control. The caches are static and shared by all
 * instances: the constructor replaces them and Dispose sets them to null, so getControl needs a
 * constructor to have run since the last Dispose. An unknown kind yields null.
 */
using FlexiDesktop.Controls;
using FlexiDesktop.Event;
using System.Collections;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FlexiDesktop.Utils;

namespace FlexiDesktop.Beans
{
    public class BeanPool : IDisposable
    {
        /// <summary>
        /// Maps a kind string to an ArrayList of controls ready for reuse; shared by every
        /// instance.
        /// </summary>
        private static Hashtable beanCache;
        /// <summary>
        /// Maps a kind string to the number of controls handed out, stored as a decimal string such
        /// as "3".
        /// </summary>
        private static Hashtable beanCountCache;
        public NETKeyListener keyListener;
        public ControlListener controlListener;
        /// <summary>
        /// Shared by all instances through ListCurrentIndex.
        /// </summary>
        public static int listCurrentIndex;

        /// <summary>
        /// Because the tables are static, each new pool drops any cached controls and counts left
        /// by an earlier pool.
        /// </summary>
        public BeanPool()
        {
            keyListener = new NETKeyListener();
            controlListener = new ControlListener();
            beanCache = new Hashtable(5);
            beanCountCache = new Hashtable(5);
        }

        /// <summary>
        /// "pmt" aligns right, "bLine" and "cPmt" are centred, and any other string keeps the
        /// default alignment.
        /// </summary>
        private static FlexiLabel createBaseLabel(string s)
        {
            FlexiLabel flexilabel = new FlexiLabel();

            if ("pmt".Equals(s))
            {
                flexilabel.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else if ("bLine".Equals(s) || "cPmt".Equals(s))
            {
                flexilabel.HorizontalAlignment = HorizontalAlignment.Center;
            }

            flexilabel.Tag = s;

            return flexilabel;
        }

        /// <summary>
        /// Children stack vertically, and the kind string is kept as Tag.
        /// </summary>
        public StackPanel createBlock(string s)
        {
            StackPanel b = new StackPanel();

            b.Tag = s;
            b.Orientation = Orientation.Vertical;

            return b;
        }

        private FlexiButton createButton(string s)
        {
            FlexiButton ctrl = new FlexiButton();

            System.Windows.Media.BrushConverter conv = new System.Windows.Media.BrushConverter();

            // FONT_SIZE must be an integer string; otherwise Int32.Parse throws and no button is
            // returned.
            ctrl.FontSize = Int32.Parse(SystemConfiguration.UserConfig["FONT_SIZE"]);
            // A null theme colour throws here, because ToString is called on it before conversion.
            ctrl.Background = (System.Windows.Media.Brush)conv.ConvertFromString(AppTheme.ButtonColor.ToString());
            ctrl.Foreground = (System.Windows.Media.Brush)conv.ConvertFromString(AppTheme.ButtonTextColor.ToString());
            ctrl.Click += controlListener.onClick;
            ctrl.KeyUp += controlListener.control_KeyUp;
            ctrl.LostFocus += controlListener.control_LostFocus;
            ctrl.Tag = s;
            ctrl.Margin = new Thickness(5);

            return ctrl;
        }

        /// <summary>
        /// The string is ignored, so "bar", "pie" and "line" all get the same FlexiChart with no
        /// Tag set, and getType returns "" for it.
        /// </summary>
        private DevExpress.Xpf.Charts.ChartControl createChart(string s)
        {
            return new FlexiChart();
        }

        public FlexiChoice createChoice(string s)
        {
            FlexiChoice ctrl = new FlexiChoice();

            ctrl.Initialize(s);
            ctrl.PreviewMouseDown += controlListener.onClick;
            ctrl.LostFocus += controlListener.control_LostFocus;
            ctrl.KeyDown += keyListener.Flexichoice_KeyUp;
            ctrl.KeyUp += controlListener.control_KeyUp;
            ctrl.Tag = s;

            // Keeps Tab from stopping on the inner combo box.
            ctrl.combo.IsTabStop = false;

            return ctrl;
        }

        public CheckBox createCheckBox(string s)
        {
            CheckBox chk = new CheckBox();

            chk.Click += controlListener.onClick;
            chk.LostFocus += controlListener.control_LostFocus;
            chk.Tag = s;

            return chk;
        }

        /// <summary>
        /// Both date and time kinds come here; Stretch lets the control fill the width of its
        /// container.
        /// </summary>
        private FlexiDate createDate(string s)
        {
            FlexiDate flexiDate = new FlexiDate();

            flexiDate.Initialize(s);
            flexiDate.HorizontalAlignment = HorizontalAlignment.Stretch;
            flexiDate.KeyUp += controlListener.datekeyUp;
            flexiDate.LostFocus += controlListener.control_LostFocus;
            flexiDate.PreviewMouseDown += controlListener.textbox_MouseDown;
            flexiDate.Tag = s;

            return flexiDate;
        }

        private FlexiDateCustom createDateCustom(string s)
        {
            FlexiDateCustom flexiDateCustom = new FlexiDateCustom();

            flexiDateCustom.Initialize(s);
            flexiDateCustom.HorizontalAlignment = HorizontalAlignment.Stretch;
            flexiDateCustom.KeyUp += controlListener.datekeyUp;
            flexiDateCustom.LostFocus += controlListener.control_LostFocus;
            flexiDateCustom.PreviewMouseDown += controlListener.textbox_MouseDown;
            flexiDateCustom.Tag = s;

            return flexiDateCustom;
        }

        /// <summary>
        /// The selection handlers go on the inner grid rather than the wrapper, so they receive its
        /// cell changes directly.
        /// </summary>
        private FlexiDataGrid createDataGrid(string s)
        {
            FlexiDataGrid dataGrid = new FlexiDataGrid();
            dataGrid.dataGrid.SelectedCellsChanged += controlListener.dataGrid_SelectedCellsChanged;
            dataGrid.dataGrid.CurrentCellChanged += controlListener.dataGrid_CurrentCellChanged;
            dataGrid.Tag = s;
            return dataGrid;
        }

        /// <summary>
        /// No Tag is set here, so getType returns "" for a div.
        /// </summary>
        public WrapPanel createDiv(string s)
        {
            WrapPanel div = new WrapPanel();

            div.Orientation = Orientation.Vertical;

            return div;
        }

        private GroupBox createFieldset(string s)
        {
            GroupBox fds = new GroupBox();

            fds.Tag = s;

            return fds;
        }

        private FlexiGrid createGrid(string s)
        {
            FlexiGrid grid = new FlexiGrid();

            grid.Tag = s;

            return grid;
        }

        /// <summary>
        /// Stretch.None shows the image at its own size.
        /// </summary>
        private FlexiPicture createPicture(string s)
        {
            FlexiPicture picture = new FlexiPicture();

            picture.Stretch = Stretch.None;
            picture.LostFocus += controlListener.control_LostFocus;
            picture.Tag = s;

            return picture;
        }

        public FlexiRadioButton createRadioButton(string s)
        {
            FlexiRadioButton rdo = new FlexiRadioButton();

            // Handlers attach to the inner button, while Tag goes on the wrapper.
            rdo.rdoButton.Click += controlListener.onClick;
            rdo.rdoButton.LostFocus += controlListener.control_LostFocus;
            rdo.Tag = s;

            return rdo;
        }

        private FlexiText createTextField(string s)
        {
            FlexiText flexiText = new FlexiText();
            flexiText.Initialize(s);
            flexiText.Tag = s;
            flexiText.HorizontalAlignment = HorizontalAlignment.Stretch;
            flexiText.IsTabStop = false;
            flexiText.PreviewKeyUp += keyListener.keyDown;
            flexiText.KeyDown += keyListener.keyUp;
            flexiText.txt.PreviewMouseDown += controlListener.textbox_MouseDown;
            flexiText.txtPw.PreviewMouseDown += controlListener.textbox_MouseDown;
            // The same handler runs both when focus enters the field and when it leaves.
            flexiText.GotFocus += controlListener.control_LostFocus;
            flexiText.LostFocus += controlListener.control_LostFocus;
            return flexiText;
        }

        public FlexiToggleButton createToggleButton(string s)
        {
            FlexiToggleButton tgl = new FlexiToggleButton();
            // As with radio buttons, events go to the inner button and Tag to the wrapper.
            tgl.tb.Click += controlListener.onClick;
            tgl.tb.LostFocus += controlListener.control_LostFocus;
            tgl.Tag = s;
            return tgl;
        }

        /// <summary>
        /// Only the Tag is set here; no listeners are wired.
        /// </summary>
        private static FlexiListContainer createListContainer(string s)
        {
            FlexiListContainer flexiListContainer = new FlexiListContainer();

            flexiListContainer.Tag = s;
            return flexiListContainer;
        }

        private static FlexiCard createCard(string s)
        {
            FlexiCard flexiCard = new FlexiCard();

            flexiCard.Tag = s;
            return flexiCard;
        }

        /// <summary>
        /// Takes a right-aligned "pmt" label from the pool and sets its text.
        /// </summary>
        public FlexiLabel getPrompt(string s)
        {
            FlexiLabel l = getPrompt();

            l.lbl.Text = s;

            return l;
        }

        /// <summary>
        /// Every prompt uses the "pmt" kind.
        /// </summary>
        public FlexiLabel getPrompt()
        {
            return (FlexiLabel)getControl("pmt");
        }

        public StackPanel getBlock(string s)
        {
            return (StackPanel)getControl(s);
        }

        /// <summary>
        /// Uses the "cPmt" kind, so the text is centred.
        /// </summary>
        public TextBlock getCenterPrompt(string s)
        {
            TextBlock l = (TextBlock)getControl("cPmt");

            l.Text = s;

            return l;
        }

        public DevExpress.Xpf.Charts.ChartControl getChart(string s)
        {
            return (DevExpress.Xpf.Charts.ChartControl)getControl(s);
        }

        public CheckBox getCheckbox()
        {
            return (CheckBox)getControl("chk");
        }

        public FlexiChoice getChoice(string s)
        {
            return (FlexiChoice)getControl(s);
        }

        public FlexiDate getDate(string s)
        {
            return (FlexiDate)getControl(s);
        }

        public FlexiDateCustom getCustomDate(string s)
        {
            return (FlexiDateCustom)getControl(s);
        }

        public FlexiDataGrid getDataGrid(string s)
        {
            return (FlexiDataGrid)getControl(s);
        }

        public WrapPanel getDiv(string s)
        {
            return (WrapPanel)getControl(s);
        }

        public FlexiText getMultiText()
        {
            return (FlexiText)getControl("multitxt");
        }

        public FlexiRadioButton getRadioButton()
        {
            return (FlexiRadioButton)getControl("rdo");
        }

        /// <summary>
        /// Reads and writes the static field, so every pool instance sees the same index.
        /// </summary>
        public int ListCurrentIndex
        {
            get { return listCurrentIndex; }
            set { listCurrentIndex = value; }
        }

        public FlexiButton getButton(string s)
        {
            return (FlexiButton)getControl(s);
        }

        /// <summary>
        /// The typed getters cast this result, so asking for one kind through another's getter,
        /// such as getButton("txt"), throws InvalidCastException.
        /// </summary>
        public UIElement getControl(string s)
        {
            return getControlInternal(s);
        }

        public GroupBox getFieldset()
        {
            return (GroupBox)getControl("fds");
        }

        public FlexiGrid getGrid()
        {
            return (FlexiGrid)getControl("gridt");
        }

        public FlexiToggleButton getToggleButton()
        {
            return (FlexiToggleButton)getControl("tglb");
        }

        public FlexiListContainer getListContainer()
        {
            return (FlexiListContainer)getControl("lstc");
        }

        public FlexiCard getCard()
        {
            return (FlexiCard)getControl("card");
        }

        /// <summary>
        /// Trace for "txt" on an empty cache: no list exists yet, so a new one is made and the
        /// count starts at "0". Nothing is waiting, so newControl builds a FlexiText, the count
        /// becomes 1, and "1" is stored. A second call again finds the list empty, builds another
        /// control and stores "2".
        /// </summary>
        private UIElement getControlInternal(string s)
        {
            UIElement uiel = null;

            ArrayList arr = (ArrayList)beanCache[s];
            string countText = (string)beanCountCache[s];

            if (arr == null)
            {
                arr = new ArrayList(5);
                countText = "0";
            }

            // Parses the stored decimal string back into an int.
            int count = Convert.ToInt32(countText);

            if (arr.Count > 0)
            {
                uiel = (Control)arr[0];

                // A reused text field is handed out with dirty cleared.
                if (uiel is FlexiText)
                {
                    ((FlexiText)uiel).dirty = false;
                }
                // Removing the entry stops one control from being handed out twice.
                arr.RemoveAt(0);
            }
            else
            {
                uiel = newControl(s);
            }

            count++;

            // The write-back matters when the list was just created, so later calls find it.
            beanCache[s] = arr;
            beanCountCache[s] = Convert.ToString(count);

            return uiel;
        }

        public FlexiText getTextField(string tag)
        {
            return (FlexiText)getControl(tag);
        }

        public FlexiPicture getPicture()
        {
            return (FlexiPicture)getControl("picImg");
        }

        /// <summary>
        /// Returns Tag as text, or "" when Tag is null; for pooled controls this is the kind they
        /// were requested with.
        /// </summary>
        public static string getType(FrameworkElement control)
        {
            return control.Tag?.ToString() ?? "";
        }

        /// <summary>
        /// Always builds a fresh control, skipping both the cache and the count.
        /// </summary>
        public UIElement newControl(string s)
        {
            return newControlInternal(s);
        }

        /// <summary>
        /// Compares the string with fixed names using exact, case-sensitive Equals. The dt, time
        /// and Req date forms share createDate, and all eight text kinds, including "pwtxt" and
        /// "multitxt", share createTextField. Any other string, null included, matches nothing and
        /// returns null.
        /// </summary>
        private FrameworkElement newControlInternal(string s)
        {
            FrameworkElement ret = null;

            if ("pmt".Equals(s))
            {
                ret = newPrompt();
            }
            else if ("bLine".Equals(s))
            {
                ret = newBlankLine();
            }
            else if ("cPmt".Equals(s))
            {
                ret = newCenterPrompt();
            }
            else if ("btn".Equals(s) || "btnlgn".Equals(s) || "Signature".Equals(s) || "Document".Equals(s))
            {
                // Four kinds share one button factory, and each keeps its own string as Tag.
                ret = createButton(s);
            }
            else if ("block".Equals(s))
            {
                ret = createBlock(s);
            }
            else if ("bar".Equals(s))
            {
                ret = createChart(s);
            }
            else if ("pie".Equals(s))
            {
                ret = createChart(s);
            }
            else if ("line".Equals(s))
            {
                ret = createChart(s);
            }
            else if ("choice".Equals(s) || "choiceReq".Equals(s))
            {
                ret = createChoice(s);
            }
            else if ("chk".Equals(s))
            {
                ret = createCheckBox(s);
            }
            else if ("datagrid".Equals(s))
            {
                ret = createDataGrid(s);
            }
            else if ("div".Equals(s))
            {
                ret = createDiv(s);
            }
            else if ("dt".Equals(s) || "dtReq".Equals(s) || "time".Equals(s) || "timeReq".Equals(s))
            {
                ret = createDate(s);
            }
            else if ("dtc".Equals(s) || "dtReqc".Equals(s) || "timec".Equals(s) || "timeReqc".Equals(s))
            {
                ret = createDateCustom(s);
            }
            else if ("fds".Equals(s))
            {
                ret = createFieldset(s);
            }
            else if ("gridt".Equals(s))
            {
                ret = createGrid(s);
            }
            else if ("lov".Equals(s) || "TextInput".Equals(s) || "lovReq".Equals(s) || "txt".Equals(s) || "txtReq".Equals(s) || "readOnly".Equals(s) || "pwtxt".Equals(s) || "multitxt".Equals(s))
            {
                ret = createTextField(s);
            }
            else if ("picImg".Equals(s))
            {
                ret = createPicture(s);
            }
            else if ("rdo".Equals(s))
            {
                ret = createRadioButton(s);
            }
            else if ("tglb".Equals(s))
            {
                ret = createToggleButton(s);
            }
            else if ("lstc".Equals(s))
            {
                ret = createListContainer(s);
            }
            else if ("card".Equals(s))
            {
                ret = createCard(s);
            }
            return ret;
        }

        private static FlexiLabel newPrompt()
        {
            return createBaseLabel("pmt");
        }

        private static FlexiLabel newCenterPrompt()
        {
            return createBaseLabel("cPmt");
        }

        private static FlexiLabel newBlankLine()
        {
            return createBaseLabel("bLine");
        }

        /// <summary>
        /// Empties every cached list, clears and nulls both tables, then drops the listener
        /// references; because the tables are static, this empties them for every other instance
        /// too.
        /// </summary>
        public void Dispose()
        {
            if (beanCache != null)
            {
                ArrayList all = null;
                foreach (string key in beanCache.Keys)
                {
                    all = (ArrayList)beanCache[key];

                    all.Clear();
                    all = null;
                }

                beanCache.Clear();
            }

            beanCache = null;

            if (beanCountCache != null)
            {
                beanCountCache.Clear();
            }

            beanCountCache = null;
            keyListener = null;
            controlListener = null;
        }
    }
}
