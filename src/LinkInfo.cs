namespace Welririx.Core {
  /// <summary>
  /// Describes one side of a link between two lists of records.
  /// </summary>
  public struct LinkInfo {
    public string Title { get; set; }

    public string PopupAppletMoniker { get; set; }

    public string LinkBind { get; set; }

    public string GridTextBind { get; set; }

    /// <summary>
    /// Arguments passed to the popup applet named by PopupAppletMoniker.
    /// </summary>
    public object[] PopupArguments { get; set; }

    public string GridHeader { get; set; }

    public string PrimaryKey { get; set; }

    /// <summary>
    /// Decides how the two lists' records are matched when they are linked.
    /// </summary>
    public ILinkComparer Comparer { get; set; }
  }
}
