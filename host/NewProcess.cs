// The app closed and opened again (restart): the host and the game's assembly are loaded anew, so that every static of the
// game and of the stand-ins is as a new process has it; the stand-in servers' state comes back from the server folder.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

static class NewProcess
{
    class Process : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name) =>
            name.Name == "Game" || name.Name == "Host" ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }

    public static void Open(string save, string server, bool log, TextReader input)
    {
        Assembly host = new Process().LoadFromAssemblyName(typeof(NewProcess).Assembly.GetName());
        host.GetType("GameHost").GetMethod("Open").Invoke(null, new object[] { save, server, log, input });
    }
}
