using System.Collections.Generic;
using System.ComponentModel;

namespace FlexiDesktop.Beans.Parser
{
    /// <summary>
    /// One row of a FlexiCard list. RowId is sent to the server when the row is selected;
    /// Fields are the row's detail cells, which ShowDetail shows or hides.
    /// </summary>
    public class ExpandableList : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string RowId { get; set; }

        public List<DynamicField> Fields { get; set; }

        private bool _showDetail;
        public bool ShowDetail
        {
            get { return _showDetail; }
            set
            {
                _showDetail = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowDetail"));
            }
        }
    }
}
