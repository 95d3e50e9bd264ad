using System;
using System.Collections;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Core {

  /// <summary>
  /// <item><description>The properties that need to be inherited are only the ones 
  /// that are overriden in this page as of now</description></item>
  /// <item><description>The main applet button needs state controlled by the parent applet</description></item>
  /// <item><description>The correct way to call this applet is to have a cmdPopupView applet with
  /// as assembly moniker of this applet and the argument (we are assuming the list of erorrs
  /// is always the one that you want to set) to be the enumerator (check out the _errors property)
  /// field to see what the type you want should be. Then any applet argument you have in the
  /// method should go after the list (errors) so that all arguments that are appended to the
  /// list correctly.
  /// </description></item>
  /// </summary>
  public abstract class BulkUpdateResultApplet : ChildVisualApplet {

    /// <summary>
    /// Set only through InitView; InitialLoad assumes it is non-null once a grid is found.
    /// </summary>
    private IEnumerable<BulkUpdateError> _errors;

    /// <summary>
    /// Gets the relative view page if normal view page is used
    /// </summary>
    /// <value>The path to the view page</value>
    protected abstract string ViewPage { get; }

    /// <summary>
    /// Gets the height.
    /// </summary>
    /// <value>The height.</value>
    protected abstract int Height { get; }

    /// <summary>
    /// Gets the width.
    /// </summary>
    /// <value>The width.</value>
    protected abstract int Width { get; }

    /// <summary>
    /// Gets the title.
    /// </summary>
    /// <value>The title.</value>
    protected abstract string Title { get; }

    /// <summary>
    /// Gets the ID of the grid that displays the errors
    /// </summary>
    /// <value>The error grid id.</value>
    protected abstract string ErrorGridId { get; }

    protected override void SaveStateSettings() {
      SaveStateValue("_errors", _errors);
      base.SaveStateSettings();
    }

    protected override Result RetrieveStateSettings() {
      // Keeps the same key as SaveStateSettings and CleanUpStateSettings.
      _errors = GetStateValue<IEnumerable<BulkUpdateError>>("_errors");
      return base.RetrieveStateSettings();
    }

    protected override void CleanUpStateSettings() {
      ClearStateValue("_errors");
      base.CleanUpStateSettings();
    }

    /// <summary>
    /// This is if we want to see some of the errors with out any record
    /// next to them to be displayed in a different window altogether.
    /// You need to make sure the window are named correctly for all of this 
    /// to work by default, but can also set up different names if you specify this as true
    /// and you also need to override the names of the GridIds for the regular and general errors.
    /// </summary>
    protected virtual bool SplitGeneralErrors {
      get { return false; }
    }

    /// <summary>
    /// Will be used iff SplitGeneralErrors is overridden as true.
    /// Used to state the grid name.
    /// </summary>
    protected virtual string GeneralErrorGridID {
      get { throw new NotImplementedException("GeneralErrorGridID needs to be implemented if SplitGeneralErrors is true"); }
    }

    /// <summary>
    /// Initializes the view.
    /// </summary>
    public override Result InitView() {
      throw new NotSupportedException("A list of items needs to be passed to InitView");
    }

    /// <summary>
    /// Setups up the view to recieve a list of errors.
    /// </summary>
    /// <param name="list"></param>
    public override Result InitView(object list) {
      Result r = OpenModalWindow(ViewPage, Width, Height, Title);

      // Only an IEnumerable of BulkUpdateError is accepted; a non-generic list is rejected even if
      // its items are errors.
      if (list is IEnumerable<BulkUpdateError>) {
        _errors = list as IEnumerable<BulkUpdateError>;
      } else {
        r = new Result(-1, ResultSeverity.Critical, "Parameter needs to be an IEnumerable<BulkUpdateError>");
      }

      return r;
    }

    virtual protected bool IsGeneralError(BulkUpdateError error) {
      // An error with no record is treated as general; override to change the split.
      return error.Record == null;
    }

    /// <summary>
    /// Loads the grid, and will allow an override of the IsGeneralError method to
    /// define if a given error is a general error (true) or a record by record error (false).
    /// </summary>
    protected override Result InitialLoad() {
      Result r = InitializeForm();

      if (r.IsSuccess) {
        // Nothing loads if the grid is missing, and no error is reported.
        Grid g = FindControl(ErrorGridId) as Grid;

        if (g != null) {
          if (SplitGeneralErrors) {
            List<BulkUpdateError> regularErrors = new List<BulkUpdateError>();
            List<BulkUpdateError> generalErrors = new List<BulkUpdateError>();
            foreach (BulkUpdateError err in _errors) {
              if (IsGeneralError(err)) {
                generalErrors.Add(err);
              } else {
                regularErrors.Add(err);
              }
            }

            // The general grid must exist when splitting; a missing one throws on AddData.
            Grid generalErrGrid = FindControl<Grid>(GeneralErrorGridID);
            r += generalErrGrid.AddData(generalErrors);
            r += g.AddData(regularErrors);

            // A grid with no errors is hidden rather than shown empty.
            generalErrGrid.Visible = (generalErrors.Count > 0);
            g.Visible = (regularErrors.Count > 0);
          } else {
            r += g.AddData(_errors);
          }
        }


      }

      return r;
    }

    protected virtual Result InitializeForm() {
      return Result.Success;
    }

    /// <summary>
    /// Close the window.
    /// </summary>
    public override Result DefaultCloseRule() {
      return CloseView();
    }

  }
}
