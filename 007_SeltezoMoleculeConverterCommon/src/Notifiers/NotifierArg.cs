/*
 * JSON payload of the notifier argument file, holding the notifier type name.
 */
namespace Seltezo.MoleculeConverter.Common.Notifiers
{
	public class NotifierArg
	{
		public string NotifierType { get; set; }
	}
}
