using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.Helpers
{
	/// <summary>
	/// Helpers created to access static methods from IronPython automation scripts
	/// </summary>
	public class IronPythonHelpers
	{
		/// <summary>
		/// Null becomes an empty string rather than the JSON text "null".
		/// </summary>
		public static string SerializeObject(object toSerialize)
		{
			if (toSerialize == null) return string.Empty;
			return JsonConvert.SerializeObject(toSerialize);
		}
	}
}
