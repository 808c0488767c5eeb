using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.Utils;

/// <summary>
/// Same reading and writing as its base; only PropertyName changes, to "last_saved_date".
/// </summary>
public class OtherLastSavedDateConverter : LastSavedDateConverter
{
  public OtherLastSavedDateConverter()
  {
    PropertyName = "last_saved_date";
  }
}
