-- The database that DBManager uses: the to-do table and the four procedures it calls.
CREATE DATABASE db_ToDoList;
GO
USE db_ToDoList;
GO

CREATE TABLE Todos
(
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(200) NULL
);
GO

CREATE PROCEDURE sp_Todos_Get
AS
    SELECT Id, Name FROM Todos ORDER BY Id;
GO

CREATE PROCEDURE sp_Todo_Insert @Name NVARCHAR(200)
AS
    INSERT INTO Todos (Name) VALUES (@Name);
GO

CREATE PROCEDURE sp_Update @name NVARCHAR(200), @Id INT
AS
    UPDATE Todos SET Name = @name WHERE Id = @Id;
GO

CREATE PROCEDURE sp_Delete @Id INT
AS
    DELETE FROM Todos WHERE Id = @Id;
GO
