/*
 * Holds one string key and one string value, both settable and initially null.
 */
namespace QrsApp.Data
{
  public class CommandDataItem
  {
    public string Key { get; set; }
    public string Value { get; set; }
  }
}
