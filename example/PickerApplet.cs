/*
 * Lets the user tick records of one collection in a modal window and returns their keys. InitView
 * records the collection's moniker (the road collection when called without one) and opens
 * Picker.aspx. The state settings carry that moniker from the opening call to InitialLoad, which
 * builds and loads the collection into pickGrid. Choose then closes the window with the keys
 * ticked in that grid.
 */
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Example {
  /// <summary>
  /// Lists the records of a collection (roads when none is given); Choose closes it with the
  /// keys of the ticked ones.
  /// </summary>
  public class PickerApplet : ChildVisualApplet {
    string _moniker;

    protected override void SaveStateSettings() {
      SaveStateValue("_moniker", _moniker);
    }

    protected override Result RetrieveStateSettings() {
      // If no moniker was saved, this gives null rather than throwing, since GetStateValue<T>
      // falls back to default(T).
      _moniker = GetStateValue<string>("_moniker");
      return Result.Success;
    }

    public override Result InitView() {
      return InitView(Moniker.GetMonikerName(typeof(ComponentCollection<Road>)));
    }

    public override Result InitView(object moniker) {
      // The argument must be a string; any other type throws InvalidCastException here.
      _moniker = (string)moniker;
      return OpenModalWindow("Picker.aspx", 300, 400, "Pick records");
    }

    protected override Result InitialLoad() {
      IComponentCollection records = (IComponentCollection)NewComponent(_moniker);
      records.Load();
      return FindControl<Grid>("pickGrid").AddData(records.ToList());
    }

    public Result Choose() {
      GridState state = (GridState)GetControlValContaining("pickGrid");
      return CloseModalView(state.GetSelectedList().Keys.Cast<object>().ToArray());
    }
  }
}
