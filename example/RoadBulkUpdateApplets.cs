using System;
using System.Collections;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;

namespace Example {
  /// <summary>
  /// Updates the chosen fields of the selected roads and, through the lanes group, their lanes.
  /// </summary>
  public class RoadBulkUpdateApplet : BulkUpdateApplet {
    protected override string ViewPage { get { return "RoadBulkUpdate.aspx"; } }
    protected override Type ComponentType { get { return typeof(Road); } }
    protected override string CompListID { get { return "Road_0"; } }
    protected override int Height { get { return 500; } }
    protected override int Width { get { return 600; } }
    protected override string Title { get { return "Update roads"; } }

    /// <summary>
    /// The lanes group binds to its own component.
    /// </summary>
    protected override Result InitializeForm() {
      CompList.Add("Lane_0", NewComponent(Moniker.GetMonikerName(typeof(Lane))));
      return Result.Success;
    }

    /// <summary>
    /// A lane keeps its width: the lanes group may not clear it.
    /// </summary>
    protected override Result BeforeUpdateWithAction(IComponent original, IEnumerable list, string parentBind, ICollection<string> applicableBinds, IDictionary<string, string> criteria, BulkUpdateAction action) {
      if (action == BulkUpdateAction.Clear && applicableBinds.Contains("Width")) {
        return new Result(-1, ResultSeverity.Critical, "A lane's width can't be cleared.");
      }
      return Result.Success;
    }
  }

  /// <summary>
  /// The same screen, showing its errors in the RoadErrorsApplet window.
  /// </summary>
  public class RoadBulkUpdateWithResultsApplet : RoadBulkUpdateApplet {
    protected override bool UseResultWindow { get { return true; } }
    protected override string ResultWindowAppletMoniker { get { return Moniker.GetMonikerName(typeof(RoadErrorsApplet)); } }

    /// <summary>
    /// Saving nothing is a general error.
    /// </summary>
    protected override Result AfterUpdate(int numCompsUpdated, IList<BulkUpdateError> errors) {
      if (numCompsUpdated == 0) {
        errors.Add(new BulkUpdateError { Error = new Result(-1, ResultSeverity.Critical, "Nothing was saved.") });
      }
      return Result.Success;
    }
  }

  /// <summary>
  /// Lists the refused records, and the general errors in a grid of their own.
  /// </summary>
  public class RoadErrorsApplet : BulkUpdateResultApplet {
    protected override string ViewPage { get { return "RoadErrors.aspx"; } }
    protected override int Height { get { return 300; } }
    protected override int Width { get { return 500; } }
    protected override string Title { get { return "Errors"; } }
    protected override string ErrorGridId { get { return "errorGrid"; } }
    protected override bool SplitGeneralErrors { get { return true; } }
    protected override string GeneralErrorGridID { get { return "generalGrid"; } }
  }
}
