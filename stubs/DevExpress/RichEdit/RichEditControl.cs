// Stand-in for DevExpress WPF RichEdit's RichEditControl (not served by any registry here): only the members FlexiDesktop calls.
using DevExpress.Xpf.Core;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Layout;
using DevExpress.XtraRichEdit.API.Native;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.RichEdit
{
    /// <summary>
    /// A rich text control over a WPF RichTextBox; every view shows the document as one continuous page.
    /// </summary>
    public class RichEditControl : Control
    {
        public static readonly DependencyProperty ActiveViewTypeProperty = DependencyProperty.Register(
            nameof(ActiveViewType), typeof(RichEditViewType), typeof(RichEditControl), new PropertyMetadata(RichEditViewType.PrintLayout));

        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register(
            nameof(ReadOnly), typeof(bool), typeof(RichEditControl),
            new PropertyMetadata(false, (d, e) => ((RichEditControl)d).Box.IsReadOnly = (bool)e.NewValue));

        public RichEditControl()
        {
            Template = HostTemplate.Create();
            Box = new RichTextBox { Background = Brushes.Transparent, BorderThickness = new Thickness(0), VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            Box.TextChanged += (sender, e) => ContentChanged?.Invoke(this, EventArgs.Empty);
            Document = new Document(Box);
            DocumentLayout = new DocumentLayout(Box);
            Views = new RichEditViewRepository(this);
        }

        /// <summary>
        /// Raised after every change of the document's content.
        /// </summary>
        public event EventHandler ContentChanged;

        public RichEditViewType ActiveViewType
        {
            get { return (RichEditViewType)GetValue(ActiveViewTypeProperty); }
            set { SetValue(ActiveViewTypeProperty, value); }
        }

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public Document Document { get; }

        public DocumentLayout DocumentLayout { get; }

        public RichEditViewRepository Views { get; }

        public float DpiX
        {
            get { return (float)VisualTreeHelper.GetDpi(this).PixelsPerInchX; }
        }

        public float DpiY
        {
            get { return (float)VisualTreeHelper.GetDpi(this).PixelsPerInchY; }
        }

        public long VerticalScrollValue
        {
            get { return (long)Box.VerticalOffset; }
            set { Box.ScrollToVerticalOffset(value); }
        }

        internal RichTextBox Box { get; }

        /// <summary>
        /// The document's content as plain text.
        /// </summary>
        public string Text
        {
            get { return new System.Windows.Documents.TextRange(Box.Document.ContentStart, Box.Document.ContentEnd).Text; }
            set
            {
                Box.Document.Blocks.Clear();
                Box.Document.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(value ?? "")));
            }
        }

        /// <summary>
        /// Runs the action later on the control's dispatcher.
        /// </summary>
        public void BeginInvoke(Action method)
        {
            Dispatcher.BeginInvoke(method);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            HostTemplate.SetChild(this, Box);
        }
    }

    public class RichEditViewRepository
    {
        internal RichEditViewRepository(RichEditControl control)
        {
            SimpleView = new SimpleView(control, RichEditViewType.Simple);
            DraftView = new DraftView(control, RichEditViewType.Draft);
            PrintLayoutView = new PrintLayoutView(control, RichEditViewType.PrintLayout);
        }

        public SimpleView SimpleView { get; }

        public DraftView DraftView { get; }

        public PrintLayoutView PrintLayoutView { get; }
    }

    public abstract class RichEditView
    {
        private readonly RichEditControl control;
        private readonly RichEditViewType type;
        private System.Drawing.Color backColor = System.Drawing.Color.Empty;

        internal RichEditView(RichEditControl control, RichEditViewType type)
        {
            this.control = control;
            this.type = type;
        }

        /// <summary>
        /// Kept for the callers; the stand-in has no skins to adjust to.
        /// </summary>
        public bool AdjustColorsToSkins { get; set; }

        /// <summary>
        /// The page colour, shown while this view is the active one.
        /// </summary>
        public System.Drawing.Color BackColor
        {
            get { return backColor; }
            set
            {
                backColor = value;
                // Only a view that is active when its BackColor is set paints the box. Setting
                // ActiveViewType later does not bring that view's colour to the box, so the colour
                // of the last such assignment stays. In DevExpress, the active view's BackColor is
                // the one shown.
                if (control.ActiveViewType == type)
                {
                    control.Box.Background = new SolidColorBrush(Color.FromArgb(value.A, value.R, value.G, value.B));
                }
            }
        }
    }

    public class SimpleView : RichEditView
    {
        internal SimpleView(RichEditControl control, RichEditViewType type) : base(control, type)
        {
        }
    }

    public class DraftView : RichEditView
    {
        internal DraftView(RichEditControl control, RichEditViewType type) : base(control, type)
        {
        }
    }

    public class PrintLayoutView : RichEditView
    {
        internal PrintLayoutView(RichEditControl control, RichEditViewType type) : base(control, type)
        {
        }
    }
}
