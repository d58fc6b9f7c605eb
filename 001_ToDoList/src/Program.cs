using ToDoList.DBContexts;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllersWithViews();

var app = builder.Build();
DBManager._connectionString = app.Configuration.GetConnectionString("ToDoList");

app.UseStaticFiles();
app.UseRouting();
// A bare "/" maps to Home's Index action; id may be left out.
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");

app.Run();
