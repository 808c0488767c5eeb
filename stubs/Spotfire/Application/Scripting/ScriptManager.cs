// Stands in for the host API: runs a document's scripts with IronPython. The script sees the
// document as Document, the application as Application and each parameter as a variable; what it
// prints, and the traceback of an error, go to the output stream.
using System.Collections.Generic;
using System.IO;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;

namespace Spotfire.Dxp.Application.Scripting
{
    public enum ScriptLanguage
    {
        IronPython202
    }

    public sealed class ScriptManager
    {
        private readonly Document m_document;

        internal ScriptManager(Document document)
        {
            m_document = document;
        }

        public void ExecuteScript(string script, ScriptLanguage language, Dictionary<string, object> parameters, Stream output)
        {
            ExecuteScript(script, language, parameters, output, true);
        }

        /// <summary>
        /// Transactions run at once here, so both forms do the same.
        /// </summary>
        public void ExecuteScript(string script, ScriptLanguage language, Dictionary<string, object> parameters, Stream output, bool executeInTransaction)
        {
            ScriptEngine engine = Python.CreateEngine();
            engine.Runtime.IO.SetOutput(output, System.Text.Encoding.UTF8);
            ScriptScope scope = engine.CreateScope();
            scope.SetVariable("Document", m_document);
            scope.SetVariable("Application", m_document.Application);
            foreach (var parameter in parameters)
            {
                scope.SetVariable(parameter.Key, parameter.Value);
            }
            try
            {
                engine.Execute(script, scope);
            }
            catch (System.Exception ex)
            {
                var writer = new StreamWriter(output);
                writer.Write(engine.GetService<ExceptionOperations>().FormatException(ex));
                writer.Flush();
            }
        }
    }
}
