using System;
using System.IO;
using System.Reflection;
using Xunit;

// Windows Forms and the shared preferences are not made for several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TodoList.Tests
{
    /// <summary>
    /// Reaches the private members that the programs' own event handlers use, and gives every run
    /// its own folders for per-user data.
    /// </summary>
    public static class TestSupport
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "todolist-tests-" + Guid.NewGuid().ToString("N"));

        static TestSupport()
        {
            Directory.CreateDirectory(Root);
            // Mono takes the per-user application data folder from here.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static T Get<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }
    }
}
