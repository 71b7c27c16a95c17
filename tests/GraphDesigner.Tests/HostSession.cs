using Example.Host;
using System;
using System.IO;
using UnityEditor;
using UnityEditor.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Opsive.GraphDesigner.Tests
{
    /// <summary>
    /// Starts the example's host on a fresh project and scene, as `dotnet run --project example` does, and runs typed commands.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        /// <summary>Makes Agent with a tree graph, selects it and opens the tree graph window.</summary>
        public const string OpenTree = "new-object Agent\nadd-graph Agent tree\nselect Agent\nmenu \"Tools/Example/Tree Graph\"\n";

        /// <summary>Adds a variable of the type from the variables panel.</summary>
        public static string AddVariable(string name, string type)
        {
            return "type DefaultTextField " + name + "\nclick \"Add Variable\"\npick " + type + "\n";
        }

        private readonly StringWriter m_Output = new StringWriter();
        private readonly EditorHost m_Host;
        private readonly string m_Project;

        public HostSession()
        {
            foreach (var window in new System.Collections.Generic.List<EditorWindow>(EditorWindow.OpenWindows)) {
                window.Close();
            }
            EditorApplication.isPlaying = false;
            EditorApplication.isPaused = false;
            Selection.activeObject = null;
            EditorSceneManager.NewScene(NewSceneSetup.EmptyScene);
            m_Project = Path.Combine(Path.GetTempPath(), "graph-tests-" + Guid.NewGuid().ToString("N"));
            m_Host = new EditorHost(m_Output);
            m_Host.Start(m_Project);
        }

        /// <summary>Runs the commands, one a line, and returns what the host printed for them. A failed command fails the test.</summary>
        public string Run(string commands)
        {
            var start = m_Output.GetStringBuilder().Length;
            var failures = m_Host.Failures;
            foreach (var line in commands.Split('\n')) {
                m_Host.Run(line.Trim());
            }
            var printed = m_Output.ToString().Substring(start);
            Assert.True(m_Host.Failures == failures, printed);
            return printed;
        }

        /// <summary>Runs a command that is expected to fail, and returns what the host printed.</summary>
        public string RunFailing(string command)
        {
            var start = m_Output.GetStringBuilder().Length;
            var failures = m_Host.Failures;
            m_Host.Run(command);
            var printed = m_Output.ToString().Substring(start);
            Assert.True(m_Host.Failures == failures + 1, printed);
            return printed;
        }

        public void Dispose()
        {
            foreach (var window in new System.Collections.Generic.List<EditorWindow>(EditorWindow.OpenWindows)) {
                window.Close();
            }
            try { Directory.Delete(m_Project, true); } catch (IOException) { }
        }
    }
}
