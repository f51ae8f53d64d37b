using System;
using System.ComponentModel;

namespace FlexiDesktop.Beans
{
    /// <summary>
    /// DataContext of the date pickers; Date is the date the calendar dialog opens on and the one
    /// it commits.
    /// </summary>
    public class PickersViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private DateTime _date;

        public PickersViewModel()
        {
            Date = DateTime.Now;
        }

        public DateTime Date
        {
            get { return _date; }
            set
            {
                _date = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Date"));
            }
        }
    }
}
