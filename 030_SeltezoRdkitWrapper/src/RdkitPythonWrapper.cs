/*
 * Runs Python scripts from a PythonScripts folder beside the assembly to sanitize Maestro files
 * and to turn them into SDF or PDB text. One PythonExecutor, built in the constructor, runs every
 * script. Each conversion can sanitize the input first, then finds its converter script, passes
 * the file path as a named variable and returns the script's output. Scripts are looked for first
 * in the executing assembly's directory, then in the directory of the assembly that defines this
 * class.
 */
using Seltezo.PythonWrapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Seltezo.RdkitWrapper
{
    public class RdkitPythonWrapper
    {
        /// <summary>
        /// Created once in the constructor and reused by sanitization and both conversions.
        /// </summary>
        private PythonExecutor _pythonExecutor;
        /// <summary>
        /// Chooses which converter script GetPythonRdkitConverterLocation resolves.
        /// </summary>
        private enum MAE_CONVERTER
        {
            MAE_TO_SDF,
            MAE_TO_PDB
        }



        public RdkitPythonWrapper() {

            string fakeEnvForceDownloadPath = Path.Combine("P","p");
            _pythonExecutor = new PythonExecutor("", "", "3.12", "", fakeEnvForceDownloadPath);
        }
       

        /// <summary>
        /// Runs sanitizeMae.py on the file. The script gets filePath, and gets outputFilePath only
        /// when a non-empty output path is given. If the script is found in neither directory, the
        /// method returns without running anything or reporting it.
        /// </summary>
        public void SanitizeMaeFile(string maeFilePath, string outputFilePath = "")
        {
            string scriptsFolderName = "PythonScripts";
            string scriptName = "sanitizeMae.py";
            var assemblyLoadedFromLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var thisAssemblyLocation = Path.GetDirectoryName(typeof(RdkitPythonWrapper).Assembly.Location);
            string potentialPath = "";
            if (!string.IsNullOrWhiteSpace(assemblyLoadedFromLocation) && File.Exists(Path.Combine(assemblyLoadedFromLocation, scriptsFolderName, scriptName)))
            {
                potentialPath = Path.Combine(assemblyLoadedFromLocation, scriptsFolderName, scriptName);
            }
            // The second directory replaces the first only when the first already matched. If the
            // first lookup fails, potentialPath stays empty and sanitization is skipped.
            if (!string.IsNullOrEmpty(potentialPath) && !string.IsNullOrWhiteSpace(thisAssemblyLocation) && File.Exists(Path.Combine(thisAssemblyLocation, scriptsFolderName, scriptName)))
            {
                potentialPath = Path.Combine(thisAssemblyLocation, scriptsFolderName, scriptName);
            }


            if (!string.IsNullOrEmpty(potentialPath))
            {
                Dictionary<string, string> variables = new Dictionary<string, string>
                {
                    { "filePath", maeFilePath }
                };
                if (!string.IsNullOrEmpty(outputFilePath))
                {
                    variables.Add("outputFilePath", outputFilePath);
                }

                // Sanitization and both conversions pass this same timeout value.
                var sanitizationResult = _pythonExecutor.ExecuteScriptAndGetResult(potentialPath, variables, 360000);

                // Any output that contains "ok" anywhere counts as success. All other output
                // throws.
                if (!sanitizationResult.Contains("ok"))
                {
                    throw new Exception("An error occured during the sanitazation of the Maestro file.");
                }
            }

        }

        /// <summary>
        /// Returns the SDF text produced by rdkitMaeToSdf.py. By default, sanitization runs first,
        /// and a failed sanitization throws before any conversion starts.
        /// </summary>
        public string ConvertMaeToMol(string maeFilepath, bool sanitizeFile = true)
        {
            if (sanitizeFile)
            {
                SanitizeMaeFile(maeFilepath);
            }
            string scriptToUse = GetPythonRdkitConverterLocation(MAE_CONVERTER.MAE_TO_SDF);


            Dictionary<string, string> variables = new Dictionary<string, string>
            {
                { "mae", maeFilepath }
            };
            return _pythonExecutor.ExecuteScriptAndGetResult(scriptToUse, variables, 360000);//return the generated SDF code
        }
        /// <summary>
        /// Follows the same steps as ConvertMaeToMol but resolves rdkitMaeToPdb.py and returns its
        /// PDB output.
        /// </summary>
        public string ConvertMaeToPdb(string maeFilepath, bool sanitizeFile = true)
        {
            if (sanitizeFile)
            {
                SanitizeMaeFile(maeFilepath);
            }
            // A null path reaches the script as an empty string.
            maeFilepath = maeFilepath ?? "";
            string scriptToUse = GetPythonRdkitConverterLocation(MAE_CONVERTER.MAE_TO_PDB);


            Dictionary<string, string> variables = new Dictionary<string, string>
            {
                { "mae", maeFilepath }
            };
            return _pythonExecutor.ExecuteScriptAndGetResult(scriptToUse, variables, 360000);//return the generated Pdb code
        }


        #region Private methods

        /// <summary>
        /// The enum picks the script name, and any unmatched value keeps the SDF default. The first
        /// directory holding the script wins. If neither does, FileNotFoundException names both
        /// directories searched.
        /// </summary>
        private static string GetPythonRdkitConverterLocation(MAE_CONVERTER maeConverter)
        {
            string scriptsFolderName = "PythonScripts";
            string scriptName = "rdkitMaeToSdf.py";
            switch (maeConverter)
            {
                case MAE_CONVERTER.MAE_TO_SDF:
                    scriptName = "rdkitMaeToSdf.py";
                    break;
                case MAE_CONVERTER.MAE_TO_PDB:
                    scriptName = "rdkitMaeToPdb.py";
                    break;

            }
            var assemblyLoadedFromLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var thisAssemblyLocation = Path.GetDirectoryName(typeof(RdkitPythonWrapper).Assembly.Location);


            if (!string.IsNullOrWhiteSpace(assemblyLoadedFromLocation) && File.Exists(Path.Combine(assemblyLoadedFromLocation, scriptsFolderName, scriptName)))
            {
                return Path.Combine(assemblyLoadedFromLocation, scriptsFolderName, scriptName);
            }
            if (!string.IsNullOrWhiteSpace(thisAssemblyLocation) && File.Exists(Path.Combine(thisAssemblyLocation, scriptsFolderName, scriptName)))
            {
                return Path.Combine(thisAssemblyLocation, scriptsFolderName, scriptName);
            }
            throw new FileNotFoundException("No python script found in folder " + assemblyLoadedFromLocation + " or " + thisAssemblyLocation);
        }
        #endregion
    }
}
