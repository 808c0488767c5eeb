/*
 * Runs a script in a separate Python process and returns the script's global "result" as text. A
 * one-line bootstrap passed with -c loads the variables as JSON from standard input as the
 * script's starting globals. It then runs the script file and writes str(result), or nothing when
 * result is None. The call blocks until the process ends or the timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Seltezo.PythonWrapper
{
    /// <summary>
    /// Runs a Python script in its own interpreter process: the variables are the script's globals
    /// and the script's global "result" is what it gives back.
    /// </summary>
    public class PythonExecutor
    {
        /// <summary>
        /// The dictionary holds only strings, so every variable reaches the script as a Python str.
        /// </summary>
        private const string Bootstrap =
            "import json, runpy, sys; g = runpy.run_path(sys.argv[1], init_globals=json.load(sys.stdin)); " +
            "r = g.get('result'); sys.stdout.write('' if r is None else str(r))";

        private readonly string _pythonPath;

        /// <param name="pythonPath">The interpreter; empty for /usr/bin/python3.</param>
        public PythonExecutor(string pythonPath, string pythonHome, string pythonVersion, string packagesPath, string environmentPath)
        {
            // A null or whitespace-only path also falls back to /usr/bin/python3.
            _pythonPath = string.IsNullOrWhiteSpace(pythonPath) ? "/usr/bin/python3" : pythonPath;
        }

        public string ExecuteScriptAndGetResult(string scriptPath, Dictionary<string, string> variables, int timeoutInMs)
        {
            var startInfo = new ProcessStartInfo(_pythonPath)
            {
                Arguments = "-c \"" + Bootstrap + "\" \"" + scriptPath + "\"",
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                process.StandardInput.Write(JsonConvert.SerializeObject(variables));
                // Closing standard input ends the JSON that json.load reads; without it the script
                // would wait for more input.
                process.StandardInput.Close();
                // Both streams are drained in the background before waiting, so a child that fills
                // a pipe cannot stall until the timeout.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                // On timeout the process is killed and the exception names the script and the
                // limit, e.g. "did not end within 5000 ms."
                if (!process.WaitForExit(timeoutInMs))
                {
                    process.Kill();
                    throw new TimeoutException("The Python script " + scriptPath + " did not end within " + timeoutInMs + " ms.");
                }
                // A nonzero exit, such as from an uncaught Python exception, throws with the
                // captured standard error.
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("The Python script " + scriptPath + " failed: " + error.Result);
                // Empty text when result was None or never set.
                return output.Result;
            }
        }
    }
}
