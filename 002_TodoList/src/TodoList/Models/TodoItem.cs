/*
 * Defines the task record and its three-level priority. Each settable property stores a backing
 * field and raises PropertyChanged. The DueDate and Priority setters also announce their derived
 * display strings, DueDateDisplay and PriorityDisplay, which are computed on read. The constructor
 * gives each task a new GUID, the creation time and Medium priority, and Clone makes a
 * field-for-field copy.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace TodoList.Models
{
    /// <summary>
    /// 优先级枚举
    /// </summary>
    public enum Priority
    {
        /// <summary>
        /// The underlying values are High 0, Medium 1 and Low 2, so ordering by the numeric value
        /// puts high priority first.
        /// </summary>
        High,
        Medium,
        Low
    }

    /// <summary>
    /// 任务数据模型
    /// </summary>
    [DataContract]
    public class TodoItem : INotifyPropertyChanged
    {
        private string _id;
        private string _title;
        private bool _isCompleted;
        private DateTime _createdDate;
        private DateTime? _dueDate;
        private Priority _priority;
        private string _notes;
        private int _sortOrder;

        [DataMember]
        public string Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("Id"); }
        }

        [DataMember]
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        [DataMember]
        public bool IsCompleted
        {
            get { return _isCompleted; }
            set { _isCompleted = value; OnPropertyChanged("IsCompleted"); }
        }

        [DataMember]
        public DateTime CreatedDate
        {
            get { return _createdDate; }
            set { _createdDate = value; OnPropertyChanged("CreatedDate"); }
        }

        [DataMember]
        public DateTime? DueDate
        {
            get { return _dueDate; }
            set
            {
                _dueDate = value;
                OnPropertyChanged("DueDate");
                // DueDateDisplay is computed from DueDate, so bindings to it need this extra
                // notification.
                OnPropertyChanged("DueDateDisplay");
            }
        }

        [DataMember]
        public Priority Priority
        {
            get { return _priority; }
            set
            {
                _priority = value;
                OnPropertyChanged("Priority");
                OnPropertyChanged("PriorityDisplay");
            }
        }

        [DataMember]
        public string Notes
        {
            get { return _notes; }
            set { _notes = value; OnPropertyChanged("Notes"); }
        }

        [DataMember]
        public int SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; OnPropertyChanged("SortOrder"); }
        }

        /// <summary>
        /// 截止日期的显示文本（仅月/日）
        /// </summary>
        public string DueDateDisplay
        {
            get
            {
                if (DueDate == null) return "";
                // MM/dd gives a two-digit month and day; the '/' is replaced by the current
                // culture's date separator.
                return DueDate.Value.ToString("MM/dd");
            }
        }

        /// <summary>
        /// 优先级的中文显示
        /// </summary>
        public string PriorityDisplay
        {
            get
            {
                switch (Priority)
                {
                    case Priority.High: return "高";
                    case Priority.Medium: return "中";
                    case Priority.Low: return "低";
                    // Reached only for a value outside the three named members, such as an integer
                    // cast to Priority.
                    default: return "";
                }
            }
        }

        public TodoItem()
        {
            Id = Guid.NewGuid().ToString();
            CreatedDate = DateTime.Now;
            // Set explicitly because the enum's zero default is High.
            Priority = Priority.Medium;
        }

        public TodoItem Clone()
        {
            // The initializer runs after the constructor, so it overwrites the GUID and creation
            // time the constructor generated, and the copy shares this item's Id. The copy starts
            // with no PropertyChanged subscribers.
            return new TodoItem
            {
                Id = this.Id,
                Title = this.Title,
                IsCompleted = this.IsCompleted,
                CreatedDate = this.CreatedDate,
                DueDate = this.DueDate,
                Priority = this.Priority,
                Notes = this.Notes,
                SortOrder = this.SortOrder
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
