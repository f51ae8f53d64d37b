// Stand-in for MaterialDesignThemes.Wpf (not served by any registry here): only the members FlexiDesktop uses.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public enum ClockDisplayAutomation
    {
        None,
        Cycle,
        ToMinutesOnly
    }

    /// <summary>Edits the time of day of its Time with hour and minute lists, in 24-hour or AM/PM form.</summary>
    public class Clock : ContentControl
    {
        private readonly ComboBox hours = new ComboBox { Margin = new Thickness(2) };
        private readonly ComboBox minutes = new ComboBox { Margin = new Thickness(2), ItemsSource = Enumerable.Range(0, 60).Select(m => m.ToString("00")).ToList() };
        private readonly ComboBox meridiem = new ComboBox { Margin = new Thickness(2), ItemsSource = new[] { "AM", "PM" } };
        private bool updating;

        public Clock()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top };
            panel.Children.Add(hours);
            panel.Children.Add(minutes);
            panel.Children.Add(meridiem);
            hours.SelectionChanged += (sender, e) => TakeSelection();
            minutes.SelectionChanged += (sender, e) => TakeSelection();
            meridiem.SelectionChanged += (sender, e) => TakeSelection();
            Content = panel;
            ShowTime();
        }

        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register(
            nameof(Time), typeof(DateTime), typeof(Clock),
            new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((Clock)d).ShowTime()));

        public DateTime Time
        {
            get => (DateTime)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        public static readonly DependencyProperty Is24HoursProperty = DependencyProperty.Register(
            nameof(Is24Hours), typeof(bool), typeof(Clock), new PropertyMetadata(false, (d, e) => ((Clock)d).ShowTime()));

        public bool Is24Hours
        {
            get => (bool)GetValue(Is24HoursProperty);
            set => SetValue(Is24HoursProperty, value);
        }

        public static readonly DependencyProperty DisplayAutomationProperty = DependencyProperty.Register(
            nameof(DisplayAutomation), typeof(ClockDisplayAutomation), typeof(Clock), new PropertyMetadata(ClockDisplayAutomation.None));

        /// <summary>
        /// DisplayAutomation is stored but has no effect in this stub, whereas in
        /// MaterialDesignThemes it decides whether the clock moves on from hours to minutes after a
        /// pick.
        /// </summary>
        public ClockDisplayAutomation DisplayAutomation
        {
            get => (ClockDisplayAutomation)GetValue(DisplayAutomationProperty);
            set => SetValue(DisplayAutomationProperty, value);
        }

        private void ShowTime()
        {
            updating = true;
            hours.ItemsSource = Is24Hours ? Enumerable.Range(0, 24).ToList() : Enumerable.Range(1, 12).ToList();
            hours.SelectedItem = Is24Hours ? Time.Hour : (Time.Hour + 11) % 12 + 1;
            minutes.SelectedIndex = Time.Minute;
            meridiem.Visibility = Is24Hours ? Visibility.Collapsed : Visibility.Visible;
            meridiem.SelectedIndex = Time.Hour < 12 ? 0 : 1;
            updating = false;
        }

        private void TakeSelection()
        {
            if (updating || !(hours.SelectedItem is int hour) || minutes.SelectedIndex < 0)
                return;
            if (!Is24Hours)
                hour = hour % 12 + (meridiem.SelectedIndex == 1 ? 12 : 0);
            Time = Time.Date.AddHours(hour).AddMinutes(minutes.SelectedIndex);
        }
    }
}
