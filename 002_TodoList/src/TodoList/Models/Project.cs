/*
 * A named folder of tasks with a generated Id and a sort position, which raises change
 * notifications so bound views update. The progress figures are computed from the Tasks collection
 * on each read rather than stored. Adding, removing or completing a task raises nothing on the
 * project itself, so code that changes tasks must call RefreshProgress to update the progress
 * display.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace TodoList.Models
{
    /// <summary>
    /// 项目/文件夹数据模型
    /// </summary>
    [DataContract]
    public class Project : INotifyPropertyChanged
    {
        private string _id;
        private string _name;
        private ObservableCollection<TodoItem> _tasks;
        private int _sortOrder;

        [DataMember]
        public string Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("Id"); }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        [DataMember]
        public ObservableCollection<TodoItem> Tasks
        {
            get
            {
                // Creates an empty collection on first read, so Tasks never returns null, even
                // when a data-contract serializer builds the object without running the
                // constructor and no Tasks member was stored.
                if (_tasks == null)
                    _tasks = new ObservableCollection<TodoItem>();
                return _tasks;
            }
            set
            {
                _tasks = value;
                OnPropertyChanged("Tasks");
                // Replacing the whole collection changes the counts, so the derived progress
                // properties are announced as well.
                RefreshProgress();
            }
        }

        [DataMember]
        public int SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; OnPropertyChanged("SortOrder"); }
        }

        /// <summary>
        /// 进度数字：已完成数量
        /// </summary>
        public int CompletedCount
        {
            get
            {
                int count = 0;
                if (Tasks != null)
                {
                    foreach (var t in Tasks)
                    {
                        if (t.IsCompleted) count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// 总数量
        /// </summary>
        public int TotalCount
        {
            get
            {
                return (Tasks != null) ? Tasks.Count : 0;
            }
        }

        /// <summary>
        /// 文件夹标题行显示文本：「项目名（进行中 剩余/总数）」
        /// </summary>
        public string ProgressText
        {
            get
            {
                // Remaining is total minus completed: a project named "Work" with 5 tasks, 2 of
                // them completed, reads "Work（进行中 3/5）".
                return Name + "（进行中 " + (TotalCount - CompletedCount) + "/" + TotalCount + "）";
            }
        }

        /// <summary>
        /// 刷新进度显示（外部调用强制更新）
        /// </summary>
        public void RefreshProgress()
        {
            OnPropertyChanged("CompletedCount");
            OnPropertyChanged("TotalCount");
            OnPropertyChanged("ProgressText");
        }

        public Project()
        {
            Id = Guid.NewGuid().ToString();
            // Goes through the setter, which raises notifications that have no subscribers yet.
            Tasks = new ObservableCollection<TodoItem>();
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
