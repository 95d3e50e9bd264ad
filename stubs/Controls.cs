// Stand-in for the framework's web controls: plain ASP.NET controls with the members the
// applets use. Access ids are kept, not enforced.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Utility;

namespace Welririx.UI.Web.Controls {
  /// <summary>
  /// A control whose value is bound to a comp list component ("Road_0.Name").
  /// </summary>
  public interface IBinding {
    string Bind { get; }
  }

  public class Page : System.Web.UI.Page {
  }

  public class NavigationBar : Control {
  }

  /// <summary>
  /// A panel drawn as a fieldset with its title.
  /// </summary>
  public class GroupBox : Panel {
    public string GroupBoxTitle {
      get { return GroupingText; }
      set { GroupingText = value; }
    }
  }

  public class Label : System.Web.UI.WebControls.Label {
    public int ViewAccessId { get; set; }
  }

  public class TextBox : System.Web.UI.WebControls.TextBox, IBinding {
    public string Bind { get; set; }
    public bool Required { get; set; }
  }

  public class CmdShowMessageBox {
    public enum MessageBoxType { Ok, Info }
  }

  public class GridColumn : Control {
    public string Bind { get; set; }
    public string Moniker { get; set; }
    public string DisplayName { get; set; }
    public bool HasPopup { get; set; }
  }

  /// <summary>
  /// A table of rows; its GridColumn children give the columns, column 0 the row key.
  /// </summary>
  public class Grid : Control {
    public Grid() {
      State = new GridState(this);
    }

    public IList<GridColumn> Columns {
      get { return Controls.OfType<GridColumn>().ToList(); }
    }

    public string Title { get; set; }
    public bool InlineEdit { get; set; }
    public string OnRowAddRuleId { get; set; }
    public int DeleteAccessID { get; set; }
    public GridState State { get; private set; }

    public Result AddData(IEnumerable rows) {
      return State.AddData(rows);
    }

    protected override void Render(HtmlTextWriter writer) {
      IList<GridColumn> columns = Columns;
      writer.WriteLine("<table title=\"{0}\">", HttpUtility.HtmlAttributeEncode(Title));
      writer.WriteLine("<tr>{0}</tr>", String.Concat(columns.Select(c => "<th>" + HttpUtility.HtmlEncode(c.DisplayName) + "</th>")));
      foreach (object row in State.Rows) {
        writer.WriteLine("<tr>{0}</tr>", String.Concat(columns.Select(c => "<td>" + HttpUtility.HtmlEncode(BindPath.Read(row, c.Bind)) + "</td>")));
      }
      writer.WriteLine("</table>");
    }
  }

  /// <summary>
  /// A grid's rows (kept by reference), the rows the user ticked and the keys the user deleted.
  /// </summary>
  public class GridState {
    readonly Grid _grid;
    readonly ArrayList _ticked = new ArrayList();
    IEnumerable _rows = new object[0];
    bool _clearPending;

    internal GridState(Grid grid) {
      _grid = grid;
      DeletedKeys = new ArrayList();
    }

    public ArrayList DeletedKeys { get; private set; }

    /// <summary>
    /// The rows on the page: those of the list less the ones the user deleted.
    /// </summary>
    public IEnumerable<object> Rows {
      get { return _rows.Cast<object>().Where(row => !DeletedKeys.Contains(KeyOf(row))); }
    }

    object KeyOf(object row) {
      return BindPath.Read(row, _grid.Columns[0].Bind);
    }

    public Result AddData(IEnumerable rows) {
      _rows = rows;
      DeletedKeys.Clear();
      return Result.Success;
    }

    public Result Refresh(bool clearSelection) {
      DeletedKeys.Clear();
      if (clearSelection) {
        _ticked.Clear();
      }
      return Result.Success;
    }

    /// <summary>
    /// Key to row of the ticked rows, in row order.
    /// </summary>
    public IDictionary GetSelectedList() {
      OrderedDictionary selected = new OrderedDictionary();
      foreach (object row in Rows) {
        object key = KeyOf(row);
        if (_ticked.Contains(key) && !selected.Contains(key)) {
          selected.Add(key, row);
        }
      }
      return selected;
    }

    /// <summary>
    /// Unticks the rows from the next click on; the running rule still reads them.
    /// </summary>
    public Result ClearSelections() {
      _clearPending = true;
      return Result.Success;
    }

    /// <summary>
    /// The user ticks the rows of these keys.
    /// </summary>
    public void Select(params object[] keys) {
      _ticked.AddRange(keys);
    }

    /// <summary>
    /// The user deletes the rows of these keys.
    /// </summary>
    public void Delete(params object[] keys) {
      DeletedKeys.AddRange(keys);
    }

    internal void EndClick() {
      if (_clearPending) {
        _ticked.Clear();
      }
      _clearPending = false;
    }
  }
}
