/*
 * Starts the application in one of several modes chosen by the command-line arguments. With no
 * arguments, or "/o" and an existing file, it opens the main window. With "/p", it converts an IFC
 * file's reinforcement to DXF without a window and then exits. With "MAKEIFC" or "DEBUG", it
 * exports an IFC file and then opens it. Console output goes through WriteToConsole, which
 * attaches to the parent console on every call. While the "/p" load runs, progress is sent both to
 * the console and to a 100-byte shared memory region named "PROGRESS".
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels;
using BIMModule.Types.EventArgsExtensions;
using Xbim.Common;
using netDxf;

namespace BIMModule
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Win32 import. WriteToConsole passes -1, which asks to attach to the console of the
        /// parent process, so output from a GUI-subsystem executable reaches the terminal that
        /// launched it.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern bool AttachConsole(int processId);

        private void ReportError(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Writes a line with the <c>[RebarDxf]</c> prefix to the console.
        /// </summary>
        private void LogRebarDxf(string message)
        {
            var line = "[RebarDxf] " + message;
            WriteToConsole(line);
        }

        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            // Subscribed before any mode runs, so export errors raised in the MAKEIFC and DEBUG
            // modes appear as message boxes.
            IfcExporter.RequestErrorReport += (s, b) => ReportError(b.Message);
            if (e.Args.Length == 0)
            {
                var mainWindow = new MainWindow(null);
                mainWindow.Show();
            }
            else if (e.Args.Length == 2 && e.Args[0] == "/o" && File.Exists(e.Args[1]))
            {
                var mainWindow = new MainWindow(e.Args[1]);
                mainWindow.Show();
            }
            else if (e.Args.Length == 3 && e.Args[0] == "/p" && File.Exists(e.Args[1]))
            {
                var ifcFileName = e.Args[1];
                var dxfFileName = e.Args[2];
                var totalSw = Stopwatch.StartNew();

                LogRebarDxf("IFC→DXF (/p) started.");
                LogRebarDxf("Input IFC: " + Path.GetFullPath(ifcFileName));
                LogRebarDxf("Output DXF: " + Path.GetFullPath(dxfFileName));

                // Set before the load starts, so every progress report from the loader is mirrored
                // to the console and to the shared "PROGRESS" region.
                BuildingLoader.ReportProgress = (int pct, object state) =>
                {
                    OnBuildingLoadProgressChanged(pct, state);
                };

                var loadSw = Stopwatch.StartNew();
                LogRebarDxf("Opening IFC and building model (background)…");
                // Task.Run moves the IFC parse off the UI thread. Because this handler is async,
                // the code after the await resumes on the dispatcher thread.
                Building building = await Task.Run(() => BuildingLoader.OpenIFCFile(ifcFileName));
                loadSw.Stop();
                LogRebarDxf("IFC load finished in " + loadSw.ElapsedMilliseconds + " ms.");

                LogRebarDxf("Collecting reinforcement from building tree…");
                var reinforcement = building.GetReinforcement();
                var rebarCount = reinforcement.Count;
                LogRebarDxf("Reinforcement count: " + rebarCount + ".");

                if (rebarCount > 0)
                {
                    var dxfSw = Stopwatch.StartNew();
                    DxfDocument doc = new DxfDocument();
                    // Logs about ten progress lines. For example, 250 rebars gives a step of 25,
                    // so lines appear at 25, 50, … 250. Below 10 rebars the division gives 0, and
                    // Math.Max raises it to 1 so the modulo never divides by zero.
                    var logStep = Math.Max(1, rebarCount / 10);
                    for (var i = 0; i < rebarCount; i++)
                    {
                        doc.Entities.Add(reinforcement[i].ToDxf());
                        var done = i + 1;
                        // Up to 20 rebars, every entity is logged. The last entity is always
                        // logged, even when the count is not a multiple of the step.
                        if (rebarCount <= 20 || done % logStep == 0 || done == rebarCount)
                        {
                            // Integer percentage, truncated. For example, 3 of 7 gives 42.
                            var pct = done * 100 / rebarCount;
                            LogRebarDxf("DXF entities: " + done + "/" + rebarCount + " (" + pct + "%).");
                        }
                    }

                    LogRebarDxf("Saving DXF…");
                    doc.Save(dxfFileName);
                    dxfSw.Stop();
                    LogRebarDxf("DXF save finished in " + dxfSw.ElapsedMilliseconds + " ms. Total wall time " + totalSw.ElapsedMilliseconds + " ms.");
                    WriteToConsole("Done!");
                }
                else
                {
                    LogRebarDxf("No reinforcement in model — skipping DXF save.");
                    LogRebarDxf("Total wall time " + totalSw.ElapsedMilliseconds + " ms.");
                }

                // Sends a final 100/"READY" whether or not a DXF was written, so a process reading
                // the shared region sees completion. Environment.Exit then ends the process
                // without opening any window.
                OnBuildingLoadProgressChanged(100, "READY");
                Environment.Exit(0);
            }
            else if (e.Args.Length == 5 && e.Args[1] == "MAKEIFC")
            {
                WriteToConsole("\nCreating IFC...");
                // The fourth argument is the input path and the fifth is the IFC output path. The
                // generated IFC is then opened in the main window.
                IfcExporter.Execute(e.Args[3], e.Args[4]);

                WriteToConsole("\nIFC generated: " + e.Args[4]);

                var mainWindow = new MainWindow(e.Args[4]);
                mainWindow.Show();
            }
            else if (e.Args.Length == 1 && e.Args[0] == "DEBUG")
            {
                WriteToConsole("\nDEBUG mode...");
                const string input = "C:/Users/welvavex/source/IFC/IfcExportTest/Ausmass/Ausmass.dxf";
                const string output = "C:/Users/welvavex/source/IFC/IfcExportTest/Ausmass/Ausmass.ifc";
                // Runs the same export and open sequence as MAKEIFC, but with fixed paths instead
                // of arguments.
                IfcExporter.Execute(input, output);

                MainWindow mainWindow = new MainWindow(output);
                mainWindow.Show();
            }
            // Arguments that match no mode open no window, so the application ends.
            else Shutdown();
        }


        public void WriteToConsole(string message)
        {
            // The return value is ignored, so the message is written whether or not attaching
            // succeeded.
            AttachConsole(-1);
            Console.WriteLine(message);
        }

        /// <summary>
        /// Writes the state text and the percentage to the console. It then writes them to shared
        /// memory as one 100-character block: slot 0 holds the percentage as a raw value, and the
        /// text follows from slot 1.
        /// </summary>
        void OnBuildingLoadProgressChanged(int percentProgress, object userState)
        {
            WriteToConsole(userState as string ?? string.Empty);
            WriteToConsole(percentProgress.ToString());
            MemoryMappedFile memoryMappedFile = null;
            try
            {
                // A named region lets another process that opens "PROGRESS" read the progress. If
                // creation fails, the exception goes to Trace and nothing is written.
                memoryMappedFile = MemoryMappedFile.CreateOrOpen("PROGRESS", 100);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());                
            }
            if (memoryMappedFile == null)
                return;

            var accessor = memoryMappedFile.CreateViewAccessor();
            if (accessor.CanWrite)
            {
                var charBuffer = new char[100];
                // Percentages 0–100 fit in a byte unchanged.
                var p = (byte)percentProgress;

                var t = userState as string ?? string.Empty;
                var t2 = t.ToCharArray();

                charBuffer[0] = (char)p;
                // The text must fit in the 99 slots after the percentage. Longer text makes CopyTo
                // throw.
                t2.CopyTo(charBuffer, 1);

                // Unfilled slots stay '\0', so the bytes after the text are zero. A percentage
                // below 128 encodes to the same byte value, while non-ASCII text characters become
                // '?'.
                var bytesBuffer = Encoding.ASCII.GetBytes(charBuffer);

                accessor.WriteArray(0, bytesBuffer, 0, bytesBuffer.Length);
                accessor.Flush();

                accessor.Dispose();
                memoryMappedFile.Dispose();
            }
        }
    }
}
