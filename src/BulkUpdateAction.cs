namespace Welririx.Core {
  /// <summary>
  /// What a group of child records gets on save; the action control's values are these names.
  /// </summary>
  public enum BulkUpdateAction { None, Add, Clear, Set }
}
