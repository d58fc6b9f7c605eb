/*
 * One to-do entry: Id keys its row, Name holds its text.
 */
using System.ComponentModel.DataAnnotations;
namespace ToDoList.Models
{
    public class ToDoItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
