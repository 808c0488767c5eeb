/*
 * Add-in whose static resolver supplies assemblies for requests coming from its own folder. It
 * declines requests from assemblies located elsewhere, returns an already loaded assembly with the
 * same full name, skips rdkit and log4net, and otherwise loads a matching .dll found beside the
 * executing assembly or beside this type's assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Spotfire.Dxp.Application.Extension;

namespace Seltezo.DataSource.LiveDesign
{
	public class LiveDesignAddin : AddIn
	{
		protected static Assembly HandleAssemblyResolve(object sender, ResolveEventArgs args)
		{
			var requestingAssembly = args.RequestingAssembly;

			if (requestingAssembly != null)
			{
				// Dynamic assemblies and assemblies without a location get a null path, which
				// skips the folder check below.
				var requestingAssemblyPath = requestingAssembly.IsDynamic || string.IsNullOrEmpty(requestingAssembly.Location)
					? null
					: Path.GetDirectoryName(requestingAssembly.Location);
				var currentAssemblyPath = Path.GetDirectoryName(typeof(LiveDesignAddin).Assembly.Location);

				// For example, a request from an assembly whose folder path does not contain this
				// add-in's folder returns null, leaving resolution to other handlers.
				if (!string.IsNullOrWhiteSpace(requestingAssemblyPath) &&
					!string.IsNullOrWhiteSpace(currentAssemblyPath) &&
					!requestingAssemblyPath.Contains(currentAssemblyPath))
					return null;
			}

			var assemblyName = new AssemblyName(args.Name);

			var loadedAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);

			if (loadedAssembly != null)
				return loadedAssembly;

			var name = args.Name.EndsWith(".dll") ? args.Name : (args.Name.Split(',')[0] + ".dll").ToLower();

			if (name.ToLower().StartsWith("rdkit") || name.ToLower().StartsWith("log4net"))
				return null;

			var foundAssemblyPath = false;

			var myCustomPath =
				Path.Combine(
					Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
					name);

			foundAssemblyPath = File.Exists(myCustomPath);

			if (!foundAssemblyPath)
			{
				myCustomPath =
				Path.Combine(
					Path.GetDirectoryName(typeof(LiveDesignAddin).Assembly.Location),
					name);
				foundAssemblyPath = File.Exists(myCustomPath);
			}

			if (!foundAssemblyPath)
				return null;

			// Throws if the file is not a valid assembly, so LoadFrom is reached only for loadable
			// files.
			AssemblyName.GetAssemblyName(myCustomPath);

			return File.Exists(myCustomPath) ? Assembly.LoadFrom(myCustomPath) : null;
		}
	}
}
