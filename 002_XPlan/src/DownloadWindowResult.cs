/*
 * Lists the outcomes a download window reports, with None as zero.
 */
using Framework;

namespace XPlan
{
  public enum DownloadWindowResult
  {
    None = 0,
    Downloaded,
    Error,
    Canceled
  }
}
