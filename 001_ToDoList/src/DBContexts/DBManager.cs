using System.Data;
using System.Data.SqlClient;
using System.Linq;
using ToDoList.Models;
using Dapper;
using ToDoList.Models.ViewModels;

namespace ToDoList.DBContexts
{
    public class DBManager
    {
        /* The setting ConnectionStrings:ToDoList, given by Program.cs */
        internal static string _connectionString { get; set; }

        /* Singleton DBManager */
        private static DBManager _instance = null;
        public static DBManager Instance
        {
            get
            {
                // The instance is created on first access and then reused, since it keeps no state
                // of its own.
                if (_instance == null)
                    _instance = new DBManager();

                return _instance;
            }
        }
        public void InsertToDo(ToDoItem toDoItem)
        {
            using (var con = new SqlConnection(_connectionString))
            {
                var para = new DynamicParameters();
                para.Add("@Name", toDoItem.Name);
                con.Query("sp_Todo_Insert", param: para, commandType: CommandType.StoredProcedure);
            }
        }
        public void DeleteToDo(int id)
        {
            using (var con = new SqlConnection(_connectionString))
            {
                var para = new DynamicParameters();
                para.Add("@Id", id);
                con.Execute("sp_Delete", param: para, commandType: CommandType.StoredProcedure);
            }
        }
        public void Update(ToDoItem toDoItem)
        {
            using (var con = new SqlConnection(_connectionString))
            {
                var para = new DynamicParameters();
                para.Add("@name", toDoItem.Name);
                para.Add("@Id", toDoItem.Id);
                con.Query("sp_Update", param: para, commandType: CommandType.StoredProcedure);
            }
        }

        public ToDoViewModel GetAllToDos()
        {
            using (var con = new SqlConnection(_connectionString))
            {
                // Opened explicitly because the QueryMultiple reader needs the connection open
                // while its result sets are read.
                con.Open();
                using (var multi = con.QueryMultiple("sp_Todos_Get", commandType: CommandType.StoredProcedure))
                {
                    var viewModel = new ToDoViewModel();

                    // Only the first result set is read, and Dapper fills Id and Name from columns
                    // with matching names.
                    viewModel.ToDoItems = multi.Read<ToDoItem>().ToList();

                    return viewModel;
                }
            }
        }


    }
}
