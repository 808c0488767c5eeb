/*
 * Fixes a column-management request to the add operation and the addable-column path, leaving
 * every other inherited setting untouched.
 */
namespace Seltezo.LiveDesign.Client.LiveDesignColumns;

public class AddColumnRequest : ManageColumnRequest
{
  public AddColumnRequest()
  {
    Operation = AddOperationLabel;
    Path = AddableColumnPath;
  }
}
