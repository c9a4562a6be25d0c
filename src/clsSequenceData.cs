/*
 * Holds a message, a parameter and an end flag as properties that raise a change notification only
 * when a new value differs from the stored one.
 */
using System.ComponentModel;

namespace ASM970.control.GUI.MainWindow
{
    class clsSequenceData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is invoked only when at least one listener is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string m_msg1;
        public string msg1
        {
            get { return m_msg1; }
            set
            {
                // Assigning the current value returns early, so listeners are not notified of
                // no-op writes.
                if (m_msg1 == value) return;
                m_msg1 = value;
                OnPropertyChanged("msg1");
            }
        }
        private int m_param1;
        public int param1
        {
            get { return m_param1; }
            set
            {
                if (m_param1 == value) return;
                m_param1 = value;
                OnPropertyChanged("param1");
            }
        }
        private int m_isEnd;
        public int isEnd
        {
            get { return m_isEnd; }
            set
            {
                if (m_isEnd == value) return;
                m_isEnd = value;
                OnPropertyChanged("isEnd");
            }
        }

        public clsSequenceData()
        {
        }

        public void Reset()
	    {
		    // Reset assigns through the properties rather than the fields, so each value that
		    // actually changes raises its own notification, while values already at their defaults
		    // raise none.
		    msg1 = "";
		    param1 = 0;
		    isEnd = 0;
	    }
    }
}
