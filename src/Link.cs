/*
 * Declares the Link page's server controls as fields so page code can reach them: a left grid and
 * a right grid with two columns each, a link grid with three columns, group boxes, a navigation
 * bar and a label. It holds no logic of its own.
 */
namespace Welririx.Core {
  /// <summary>
  /// The user interface page for form Link.
  /// </summary>
  public class Link : Welririx.UI.Web.Controls.Page {
    /// <summary>
    /// ASP.NET assigns each field only when its name matches a control ID in the page markup, so
    /// renaming one side alone leaves the field null.
    /// </summary>
    protected System.Web.UI.HtmlControls.HtmlForm Form1;

    // Interface Controls
    protected Welririx.UI.Web.Controls.NavigationBar nbStreetNameView;
    protected Welririx.UI.Web.Controls.GroupBox gbMain;
    protected Welririx.UI.Web.Controls.GroupBox GroupBox2;
    protected Welririx.UI.Web.Controls.GroupBox gbMain2;

    // Online Controls
    protected Welririx.UI.Web.Controls.Grid leftGrid;
    protected Welririx.UI.Web.Controls.GridColumn left_primaryCol;
    protected Welririx.UI.Web.Controls.GridColumn GridColumn1;

    // Online Controls
    protected Welririx.UI.Web.Controls.Grid rightGrid;
    protected Welririx.UI.Web.Controls.GridColumn right_primaryKey;
    protected Welririx.UI.Web.Controls.GridColumn GridColumn2;

    // Online Controls
    protected Welririx.UI.Web.Controls.Label lblCreateLink;

    // Interface Controls
    protected Welririx.UI.Web.Controls.GroupBox GroupBox1;

    // Online Controls
    protected Welririx.UI.Web.Controls.Grid linkGrid;
    protected Welririx.UI.Web.Controls.GridColumn linkGrid_linkKey;
    protected Welririx.UI.Web.Controls.GridColumn GridColumn3;
    protected Welririx.UI.Web.Controls.GridColumn GridColumn4;

  }


}
