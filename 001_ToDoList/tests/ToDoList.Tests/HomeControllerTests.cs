using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;
using SqlServer;
using ToDoList.DBContexts;
using ToDoList.Models;

namespace ToDoList.Tests;

/// <summary>
/// The web app as Kestrel would run it, talking to the SQL Server stand-in on a free loopback port.
/// </summary>
public class HomeControllerTests : IDisposable
{
    private readonly TdsServer _server = new(new TodoDatabase());
    private readonly WebApplicationFactory<Program> _factory;
    private readonly HttpClient _client;

    public HomeControllerTests()
    {
        // Port 0 lets the system pick a free port; the port actually bound is read back from Port
        // for the connection string below.
        _server.Start(0);
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder.UseSetting(
            "ConnectionStrings:ToDoList",
            $"Data Source=127.0.0.1,{_server.Port};Initial Catalog=db_ToDoList;User ID=todo;Password=todo"));
        // The factory's client keeps cookies and follows redirects, so the anti-forgery cookie
        // from a GET travels with later posts and a post that redirects ends on the target page.
        _client = _factory.CreateClient();
    }

    public void Dispose()
    {
        // The app is shut down first, then the database server it talks to.
        _factory.Dispose();
        _server.Stop();
    }

    // Posts as the page's form does, with the anti-forgery token of the page just loaded.
    private async Task<HttpResponseMessage> Post(string action, params (string Key, string Value)[] fields)
    {
        // Loading the page gives the client the anti-forgery cookie that matches the token in the
        // form.
        string page = await _client.GetStringAsync("/");
        // If the hidden field is missing, the match fails and the token becomes an empty string,
        // so the post is then refused.
        string token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await _client.PostAsync(action, new FormUrlEncodedContent(fields.Append((Key: "__RequestVerificationToken", Value: token))
            .Select(f => new KeyValuePair<string, string>(f.Key, f.Value))));
    }

    [Fact]
    public async Task IndexListsEveryToDoWithItsButtons()
    {
        // In a fresh database the first item gets id 1 and this second one id 2, which the button
        // markup below relies on.
        DBManager.Instance.InsertToDo(new ToDoItem { Name = "Buy milk" });
        DBManager.Instance.InsertToDo(new ToDoItem { Name = "Walk the dog" });

        string page = await _client.GetStringAsync("/");

        Assert.Contains("What's My ToDos?", page);
        Assert.Contains(">Buy milk</div>", page);
        Assert.Contains(">Walk the dog</div>", page);
        Assert.Contains("<button data-id=\"2\" class=\"btn btn-outline-danger updateBtn\">Update</button>", page);
        Assert.Contains("<button data-id=\"2\" class=\"btn btn-danger deleteBtn\">Delete</button>", page);
        Assert.Contains("<script src=\"/js/todo.js\"></script>", page);
    }

    [Fact]
    public async Task InsertRedirectsToTheListWithTheNewToDo()
    {
        var response = await Post("/Home/Insert", ("Id", ""), ("Name", "Water the plants"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The redirect after inserting has been followed, so the final request was for the list at
        // "/".
        Assert.Equal("/", response.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains(">Water the plants</div>", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task DeleteReturnsTheListWithoutTheToDo()
    {
        await Post("/Home/Insert", ("Name", "Keep"));
        await Post("/Home/Insert", ("Name", "Drop"));

        // Delete answers with the remaining items as JSON, not with a page.
        var left = await (await Post("/Home/Delete", ("id", "2"))).Content.ReadFromJsonAsync<List<ToDoItem>>();

        Assert.Equal("Keep", Assert.Single(left!).Name);
        Assert.DoesNotContain("Drop", await _client.GetStringAsync("/"));
    }

    [Fact]
    public async Task ALinkOrAPostWithoutTheFormsTokenChangesNothing()
    {
        await Post("/Home/Insert", ("Name", "Keep"));

        // A plain GET to either action is answered 405, so a link cannot delete or insert.
        Assert.Equal(HttpStatusCode.MethodNotAllowed, (await _client.GetAsync("/Home/Delete?id=1")).StatusCode);
        Assert.Equal(HttpStatusCode.MethodNotAllowed, (await _client.GetAsync("/Home/Insert?Name=Spam")).StatusCode);
        var forged = new FormUrlEncodedContent(new Dictionary<string, string> { ["id"] = "1" });
        // A post without the form's token is answered 400, and the database check that follows
        // shows nothing was removed.
        Assert.Equal(HttpStatusCode.BadRequest, (await _client.PostAsync("/Home/Delete", forged)).StatusCode);
        Assert.Equal("Keep", Assert.Single(DBManager.Instance.GetAllToDos().ToDoItems).Name);
    }

    [Fact]
    public async Task PopulateFormReturnsTheToDoAndUpdateRenamesIt()
    {
        await Post("/Home/Insert", ("Name", "Other"));
        await Post("/Home/Insert", ("Name", "Old name"));

        // PopulateForm returns the item as JSON, which the page uses to fill its edit form.
        var item = await _client.GetFromJsonAsync<ToDoItem>("/Home/PopulateForm?id=2");
        Assert.Equal("Old name", item!.Name);
        var response = await Post("/Home/Update", ("Id", "2"), ("Name", "New name"));

        string page = await response.Content.ReadAsStringAsync();
        Assert.Contains(">New name</div>", page);
        Assert.DoesNotContain("Old name", page);
        Assert.Contains(">Other</div>", page);
    }
}
