/*
 * Contract resolver that trims the serialised properties of LiveReportMetadata and leaves every
 * other type unchanged.
 */
using System.Reflection;
using Seltezo.LiveDesign.Client.LiveReportDetails;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Seltezo.LiveDesign.Client.LiveReports;

public class LiveDesignReportJsonContractResolver : DefaultContractResolver
{
  protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
  {
    var props = base.CreateProperties(type, memberSerialization);
    if (type != typeof(LiveReportMetadata))
      return props;
    // A LiveReportMetadata property survives only when some LiveDesignReport property carries a
    // JsonProperty with the same name. For example "state" is dropped, because LiveDesignReport
    // declares no such name.
    return props.Where(p => !string.IsNullOrWhiteSpace(p.PropertyName) && FindJsonPropertyName(p.PropertyName) != null).ToList();
  }

  /// <summary>
  /// Scans LiveDesignReport's public properties by reflection on every call. It returns the first
  /// match, or null when none matches.
  /// </summary>
  internal static PropertyInfo FindJsonPropertyName(string jsonPropertyName)
  {
    return typeof(LiveDesignReport).GetProperties()
      .FirstOrDefault(p => p.GetCustomAttributes(typeof(JsonPropertyAttribute), true).Cast<JsonPropertyAttribute>()
        .Any(a => a.PropertyName == jsonPropertyName));
  }
}
