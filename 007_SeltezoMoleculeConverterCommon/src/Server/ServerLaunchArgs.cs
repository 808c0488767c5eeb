/*
 * Server launch settings: mutex name with a default constant, listening port and local flag.
 */
namespace Seltezo.MoleculeConverter.Common.Server
{
	public class ServerLaunchArgs
	{
		public const string DefaultMutexName = "Seltezo.MoleculeConverter.Server";

		public string MutexName { get; set; }
		public int ListeningPort { get; set; }
		public bool LocalServer { get; set; }
	}
}
