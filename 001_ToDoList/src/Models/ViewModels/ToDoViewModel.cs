/*
 * Holds the loaded to-do list and one item for the form.
 */
using System.Collections.Generic;

namespace ToDoList.Models.ViewModels
{
    public class ToDoViewModel
    {
        public List<ToDoItem> ToDoItems { get; set; }
        public ToDoItem ToDoItem { get; set; }
    }
}
