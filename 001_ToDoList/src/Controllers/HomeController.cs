/*
 * Serves the to-do page and its edits through the shared DBManager instance. Insert and Update
 * redirect back to Index, so the browser reloads the full list. Delete and PopulateForm answer
 * with JSON instead, for calls made from script on the page.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using ToDoList.Models;
using ToDoList.DBContexts;
using ToDoList.Models.ViewModels;
using Microsoft.AspNetCore.Http;

namespace ToDoList.Controllers
{
    public class HomeController : Controller
    {
        public IActionResult Index()
        {
            var viewModel = DBManager.Instance.GetAllToDos();

            // An empty item gives the page's entry form a model to bind to, kept apart from the
            // listed items.
            viewModel.ToDoItem = new ToDoItem();

            return View(viewModel);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<RedirectResult> Insert(ToDoItem toDoItem)
        {
            // Fills the item from the posted form values before it is stored.
            await TryUpdateModelAsync(toDoItem);

            DBManager.Instance.InsertToDo(toDoItem);

            return Redirect(Url.ActionLink("Index"));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult Delete(int id)
        {
            DBManager.Instance.DeleteToDo(id);

            // The list is read again after the delete so the JSON reply holds only the remaining
            // items.
            var viewModel = DBManager.Instance.GetAllToDos();

            return Json(viewModel.ToDoItems);
        }

        [HttpGet]
        public JsonResult PopulateForm(int id)
        {
            var viewModel = DBManager.Instance.GetAllToDos();
            // Find yields null when no item has this id, and that null is what gets serialized.
            var result = viewModel.ToDoItems.Find(p => p.Id == id);

            return Json(result);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<RedirectResult> Update(ToDoItem toDoItem)
        {
            await TryUpdateModelAsync(toDoItem);
            DBManager.Instance.Update(toDoItem);

            return Redirect(Url.ActionLink("Index"));
        }
    }
}
