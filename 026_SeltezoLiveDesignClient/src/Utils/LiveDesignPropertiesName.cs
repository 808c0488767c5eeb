/*
 * String names for ligand, protein and truncated-protein data, a compressed-data hash, file-upload
 * markers and the filename separator. Only the hash name is a const.
 */
namespace Seltezo.LiveDesign.Client.Utils;

public class LiveDesignPropertiesName
{
  public const string COMPRESSED_DATA_HASH = "COMPRESSED_DATA_HASH";
  public static readonly string LIGAND = "LIGAND";
  public static readonly string PROTEIN = "PROTEIN";
  public static readonly string TRUNCATED_PROTEIN = "TRUNCATED_PROTEIN";
  public static readonly string TRUNCATED = "truncated";
  public static readonly string FILE_UPLOAD = "file_upload";
  public static readonly string SEPARATOR_FOR_FILENAMES = "_";
}
