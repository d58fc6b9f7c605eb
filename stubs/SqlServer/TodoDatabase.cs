// Part of the SQL Server stand-in (see Program.cs): the to-do table and its procedures.
namespace SqlServer;

/// <summary>An error that SQL Server would send back, with its number and message.</summary>
public class SqlError(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}

/// <summary>
/// The table Todos (Id INT IDENTITY(1,1), Name NVARCHAR(200) NULL) and the procedures of the
/// schema file. Procedure and parameter names match without regard to case.
/// </summary>
public class TodoDatabase
{
    public const int NameLength = 200;

    private readonly SortedDictionary<int, string?> _todos = new();
    private int _nextId = 1;

    /// <summary>Runs a procedure: the rows of its result set, or null when it has none, and the rows affected.</summary>
    public (List<(int Id, string? Name)>? Rows, int Affected) Execute(string procedure, Dictionary<string, object?> parameters)
    {
        lock (_todos)
        {
            switch (procedure.ToLowerInvariant())
            {
                case "sp_todos_get":
                    return (_todos.Select(t => (t.Key, t.Value)).ToList(), _todos.Count);
                case "sp_todo_insert":
                    _todos[_nextId++] = Name(Param(procedure, parameters, "Name"));
                    return (null, 1);
                case "sp_update":
                {
                    object? id = Param(procedure, parameters, "Id");
                    string? name = Name(Param(procedure, parameters, "name"));
                    if (id is not int key || !_todos.ContainsKey(key)) return (null, 0);
                    _todos[key] = name;
                    return (null, 1);
                }
                case "sp_delete":
                    return (null, Param(procedure, parameters, "Id") is int deleted && _todos.Remove(deleted) ? 1 : 0);
                default:
                    throw new SqlError(2812, $"Could not find stored procedure '{procedure}'.");
            }
        }
    }

    /// <summary>A value passed to an NVARCHAR(200) parameter is cut to 200 characters, as SQL Server does.</summary>
    private static string? Name(object? value) => value is string s && s.Length > NameLength ? s[..NameLength] : (string?)value;

    private static object? Param(string procedure, Dictionary<string, object?> parameters, string name)
    {
        if (!parameters.TryGetValue(name, out var value))
            throw new SqlError(201, $"Procedure or function '{procedure}' expects parameter '@{name}', which was not supplied.");
        return value;
    }
}
