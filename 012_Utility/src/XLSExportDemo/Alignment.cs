/*
 * Declares one enum of five alignment choices, numbered from zero in order.
 */
namespace XLSExportDemo
{
  public enum Alignment
  {
    General,
    Left,
    Centered,
    Right,
    Filled
  }
}
