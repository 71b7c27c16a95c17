// The example's start: the host that plays the editor's part, reading typed commands.
using Example.Host;
using System;
using System.IO;

namespace Example
{
    /// <summary>
    /// Starts the example: the host plays the editor's part and reads typed commands from standard input or
    /// from the file named on the command line. Usage: Example [script] [--project DIR]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string script = null, project = null;
            for (int i = 0; i < args.Length; ++i) {
                if (args[i] == "--project" && i + 1 < args.Length) {
                    project = args[++i];
                } else if (args[i] == "--help" || args[i] == "-h") {
                    Console.WriteLine("Usage: Example [script] [--project DIR]. Type 'help' for the commands.");
                    return 0;
                } else {
                    script = args[i];
                }
            }
            // The project folder holds Assets/; by default a new one for each session.
            project = project ?? Path.Combine(Path.GetTempPath(), "graph-example-" + Environment.ProcessId);

            var host = new EditorHost(Console.Out);
            host.Start(project);
            var interactive = script == null && !Console.IsInputRedirected;
            using (var input = script != null ? new StreamReader(script) : Console.In) {
                while (true) {
                    if (interactive) {
                        Console.Write("> ");
                    }
                    var line = input.ReadLine();
                    if (line == null) {
                        break;
                    }
                    // Commands read from a file or a pipe are echoed so the output reads as a session.
                    if (!interactive && line.Trim().Length > 0) {
                        Console.WriteLine("> " + line);
                    }
                    if (!host.Run(line)) {
                        break;
                    }
                }
            }
            return host.Failures == 0 ? 0 : 1;
        }
    }
}
