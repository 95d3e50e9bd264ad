using Welririx.Core.Business;

namespace Welririx.Core {
  /// <summary>
  /// One failure of a bulk update: the record it happened on (null for a general error) and the
  /// result.
  /// </summary>
  public class BulkUpdateError {
    public IComponent Record { get; set; }
    public Result Error { get; set; }
  }
}
