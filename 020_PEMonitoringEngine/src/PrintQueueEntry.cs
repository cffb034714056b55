/*
 * Holds one print job's status, id, name, time and page count, and tells listeners through
 * PropertyChanged whenever one of them actually changes. Each setter compares the new value with
 * its backing field and raises the event only on a real change, naming the property through
 * CallerMemberName. CompareTo lets entries be sorted by JobId.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PE.MonitoringEngine
{
    public class PrintQueueEntry : IComparable, INotifyPropertyChanged
    {
        public enum PrintJobStatus
        {
            PrintPending,
            Printing,
            PrintComplete,
            PrintError,
            Unknown
        }

        /// <summary>
        /// The enum's first member is zero, so a new entry starts as PrintPending, and setting
        /// PrintPending then raises no event.
        /// </summary>
        private PrintJobStatus _jobStatus;
        private int _jobId;
        private string _jobName;
        private DateTime _jobTime;
        private int _jobNumberOfPages;

        public PrintJobStatus JobStatus
        {
            set
            {
                if (_jobStatus != value)
                {
                    _jobStatus = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _jobStatus;
            }
        }
        public int JobId
        {
            set
            {
                if (_jobId != value)
                {
                    _jobId = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _jobId;
            }
        }
        public string JobName
        {
            set
            {
                // String != compares contents, so assigning an equal but separate string raises no
                // event.
                if (_jobName != value)
                {
                    _jobName = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _jobName;
            }
        }
        public DateTime JobTime
        {
            set
            {
                if (_jobTime != value)
                {
                    _jobTime = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _jobTime;
            }
        }
        public int JobNumberOfPages
        {
            set
            {
                if (_jobNumberOfPages != value)
                {
                    _jobNumberOfPages = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return _jobNumberOfPages;
            }
        }

        /// <summary>
        /// Orders by JobId alone: JobId 3 against 7 returns a negative value, so 3 sorts first.
        /// </summary>
        public int CompareTo(object obj)
        {

            PrintQueueEntry otherEntry = obj as PrintQueueEntry;
            if (otherEntry != null)
            {
                return this.JobId.CompareTo(otherEntry.JobId);
            }
            else
            {
                // Null or any object that is not a PrintQueueEntry returns 1, placing this entry
                // after it.
                return 1;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no argument, the compiler supplies the calling member's name, such as "JobId" from
        /// that setter.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
