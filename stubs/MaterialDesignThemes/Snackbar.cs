// Stand-in for MaterialDesignThemes.Wpf (not served by any registry here): only the members FlexiDesktop uses.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>A queue of messages that the Snackbar it is given to shows one after another.</summary>
    public class SnackbarMessageQueue
    {
        internal class Item
        {
            public object Content;
            public object ActionContent;
            public Action<object> ActionHandler;
            public object ActionArgument;
            public TimeSpan Duration;
        }

        private static readonly TimeSpan DefaultDuration = TimeSpan.FromSeconds(3);
        private readonly LinkedList<Item> items = new LinkedList<Item>();

        // Raised with true by Clear and with false by Enqueue.
        internal event Action<bool> Changed;

        public void Enqueue(object content, object actionContent, Action<object> actionHandler, object actionArgument,
            bool promote, bool neverConsiderToBeDuplicate, TimeSpan? durationOverride = null)
        {
            lock (items)
            {
                // A duplicate of a waiting message is dropped unless the caller asks otherwise.
                if (!neverConsiderToBeDuplicate)
                    foreach (Item waiting in items)
                        if (Equals(waiting.Content, content) && Equals(waiting.ActionContent, actionContent))
                            return;
                var item = new Item
                {
                    Content = content,
                    ActionContent = actionContent,
                    ActionHandler = actionHandler,
                    ActionArgument = actionArgument,
                    Duration = durationOverride ?? DefaultDuration
                };
                if (promote)
                    items.AddFirst(item);
                else
                    items.AddLast(item);
            }
            Changed?.Invoke(false);
        }

        /// <summary>Drops every waiting message and the one on show.</summary>
        public void Clear()
        {
            lock (items)
                items.Clear();
            Changed?.Invoke(true);
        }

        internal Item Dequeue()
        {
            lock (items)
            {
                if (items.Count == 0)
                    return null;
                Item item = items.First.Value;
                items.RemoveFirst();
                return item;
            }
        }
    }

    /// <summary>XAML: MessageQueue="{materialDesign:MessageQueue}" gives a Snackbar a new queue.</summary>
    [MarkupExtensionReturnType(typeof(SnackbarMessageQueue))]
    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new SnackbarMessageQueue();
        }
    }

    /// <summary>
    /// Shows the messages of its MessageQueue one at a time, each for its duration, with an optional
    /// action button that calls the message's action handler and dismisses it.
    /// </summary>
    [TemplatePart(Name = ActionButtonPartName, Type = typeof(ButtonBase))]
    public class Snackbar : Control
    {
        private const string ActionButtonPartName = "PART_ActionButton";
        private readonly DispatcherTimer timer = new DispatcherTimer();
        private SnackbarMessageQueue.Item current;

        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public Snackbar()
        {
            timer.Tick += (sender, e) => ShowNext();
        }

        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, OnMessageQueueChanged));

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        // The text and the action caption on show; the template displays them.
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message), typeof(object), typeof(Snackbar), new PropertyMetadata(null));

        public object Message
        {
            get => GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public static readonly DependencyProperty ActionContentProperty = DependencyProperty.Register(
            nameof(ActionContent), typeof(object), typeof(Snackbar), new PropertyMetadata(null));

        public object ActionContent
        {
            get => GetValue(ActionContentProperty);
            set => SetValue(ActionContentProperty, value);
        }

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(Snackbar), new PropertyMetadata(false));

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild(ActionButtonPartName) is ButtonBase button)
                button.Click += (sender, e) =>
                {
                    SnackbarMessageQueue.Item item = current;
                    ShowNext();
                    item?.ActionHandler?.Invoke(item.ActionArgument);
                };
        }

        private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var snackbar = (Snackbar)d;
            if (e.OldValue is SnackbarMessageQueue oldQueue)
                oldQueue.Changed -= snackbar.QueueChanged;
            if (e.NewValue is SnackbarMessageQueue newQueue)
                newQueue.Changed += snackbar.QueueChanged;
            snackbar.ShowNext();
        }

        private void QueueChanged(bool cleared)
        {
            // Clear takes the message on show away too; Enqueue shows at once only when nothing is on show.
            Action update = () =>
            {
                if (cleared || current == null)
                    ShowNext();
            };
            if (Dispatcher.CheckAccess())
                update();
            else
                Dispatcher.BeginInvoke(update);
        }

        private void ShowNext()
        {
            timer.Stop();
            current = MessageQueue?.Dequeue();
            IsActive = current != null;
            Message = current?.Content;
            ActionContent = current?.ActionContent;
            if (current == null)
                return;
            // In this stub a message's time keeps running while the pointer rests on the bar,
            // unlike MaterialDesignThemes, whose queue holds a message's duration while the mouse
            // is over its Snackbar.
            timer.Interval = current.Duration;
            timer.Start();
        }
    }
}
