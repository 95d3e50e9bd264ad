/*
 * Runs a scripted walk through the road-crew link screen and the road bulk-update screens. Main
 * hands Demo to ServerApplication.Run, and Demo first seeds the store. Each job follows the same
 * order: set a grid's ticks or deletions through StateOf, or a field's text through Enter, then
 * call the screen's method by name with Invoke, since that method reads what was set. Show prints
 * the window's messages and rendered grids. The store is seeded again before the bulk-update part,
 * so those steps start from the seeded roads.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core.Business;
using Welririx.Metadata.EntityFramework;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using TextBox = Welririx.UI.Web.Controls.TextBox;

namespace Example {
  /// <summary>
  /// A road-maintenance site: seeds the store, then opens each screen and clicks through its jobs
  /// as a user would, printing what the user sees.
  /// </summary>
  public static class Program {
    /// <summary>
    /// Worked out once, when the class is first used, from the link applet's type.
    /// </summary>
    public static readonly string RoadCrews = Moniker.GetMonikerName(typeof(RoadCrewLinkApplet));

    static void Main() {
      ServerApplication.Run(AppDomain.CurrentDomain.BaseDirectory, Demo);
    }

    static void Demo() {
      Seed();

      // Road 3 is passed twice among the left-side records, and crews 2 and 1 go on the right.
      AppletWindow link = ServerApplication.Open(RoadCrews, new[] { 3, 1, 3 }, new[] { 2, 1 });
      Show("Open the link screen with roads 3, 1, 3 and crews 2, 1", link, "leftGrid", "rightGrid");

      // Neither grid has anything ticked at this point.
      link.Invoke("CreateLink");
      Show("Create links with nothing ticked", link);
      StateOf(link, "leftGrid").Select(1, 3);
      StateOf(link, "rightGrid").Select(1, 2);
      link.Invoke("CreateLink");
      Show("Create links with roads 1, 3 and crews 1, 2 ticked", link);
      StateOf(link, "leftGrid").Select(1);
      StateOf(link, "rightGrid").Select(1, 2);
      link.Invoke("CreateLink");
      Show("Link road 1 to crews 1 and 2", link, "linkGrid");
      StateOf(link, "leftGrid").Select(1);
      StateOf(link, "rightGrid").Select(2);
      link.Invoke("CreateLink");
      Show("Link road 1 to crew 2 again", link);
      StateOf(link, "leftGrid").Select(3);
      StateOf(link, "rightGrid").Select(1);
      link.Invoke("CreateLink");
      Show("Link road 3 to crew 1", link, "linkGrid");

      StateOf(link, "leftGrid").Select(1);
      StateOf(link, "rightGrid").Select(1);
      link.Invoke("ShowLinkedRecords");
      Show("Show the links of road 1 and crew 1", link, "linkGrid");
      // "1 2" is a RoadCrew key: road 1 followed by crew 2.
      StateOf(link, "linkGrid").Delete("1 2");
      link.Invoke("DeleteLink");
      Show("Delete link 1 2", link, "linkGrid");

      // The left side's LinkInfo gives no popup arguments, while the right side's passes the crew
      // collection's moniker, which is why the second picker below lists crews.
      link.Invoke("NewLeftGridItem");
      Show("Add a road: the picker opens", link.Child, "pickGrid");
      StateOf(link.Child, "pickGrid").Select(2);
      // In ChildVisualApplet.CloseModalView, Choose's keys are recorded as ClosedWith and, when a
      // callback is set, handed to the parent window's callback.
      link.Child.Invoke("Choose");
      Show("Choose road 2", link, "leftGrid");
      link.Invoke("NewRightGridItem");
      Show("Add a crew: the picker opens with the crews", link.Child, "pickGrid");
      StateOf(link.Child, "pickGrid").Select(3);
      link.Child.Invoke("Choose");
      Show("Choose crew 3", link, "rightGrid");
      // Crew 1 is already on the right side, and NameComparer counts records with the same Name as
      // the same record.
      link.Invoke("NewRightGridItem");
      StateOf(link.Child, "pickGrid").Select(1);
      link.Child.Invoke("Choose");
      Show("Choose crew 1, listed already", link);

      // Road 3 is marked as deleted in the grid's state first, and RemoveItem is then told which
      // grid to act on.
      StateOf(link, "leftGrid").Delete(3);
      link.Invoke("RemoveItem", "leftGrid");
      StateOf(link, "rightGrid").Delete(2);
      link.Invoke("RemoveItem", "rightGrid");
      Show("Remove road 3 and crew 2", link, "leftGrid", "rightGrid");

      // Empties and refills the store, removing the links made above.
      Seed();
      string update = Moniker.GetMonikerName(typeof(RoadBulkUpdateApplet));
      // A single int is passed where the later calls pass an array of keys.
      Show("Open the road update with 5, not a list", ServerApplication.Open(update, 5));
      AppletWindow bulk = ServerApplication.Open(update, new[] { 1, 2, 3 });
      ShowFields("Open the road update with roads 1, 2, 3", bulk);
      bulk.Invoke("EnableControl", "gbRoad");
      ShowFields("Enable the road group box", bulk);
      bulk.Invoke("DisableControl", "txtName");
      bulk.Invoke("DisableControl", "txtClass");
      bulk.Invoke("DisableControl", "txtSpeedLimit");
      ShowFields("Disable name, class and speed limit", bulk);

      // The second argument's third dotted part, "Lanes", is the property
      // BulkUpdateService.ApplyToChildren walks from each road to reach its lanes.
      bulk.Invoke("EnableControl", "gbLanes", "Road_0.Road.Lanes.Lane_0", "gbLaneSearch", "ddlLaneAction", "", "txtExpire");
      ShowFields("Enable the lanes group", bulk);
      // The action list's values are the names of BulkUpdateAction, here Set.
      Enter(bulk, "ddlLaneAction", "Set");
      bulk.Invoke("ChangeAction", "gbLanes", "gbLaneSearch", "ddlLaneAction");
      ShowFields("Pick Set for the lanes", bulk);
      // The surface goes to the roads, while width, marking and expire date are lane values.
      Enter(bulk, "txtSurface", "Gravel");
      Enter(bulk, "txtWidth", "3.25");
      Enter(bulk, "txtMarking", "Yellow");
      Enter(bulk, "txtExpire", "2027-06-30");
      // The text is lowercase while the seeded sides are "North". BulkUpdateService.Matching
      // compares criteria case-insensitively, so "north" still matches "North" if it is used as a
      // lane criterion.
      Enter(bulk, "txtSide", "north");
      bulk.Invoke("SaveClose");
      Show("Save gravel roads and yellow north lanes", bulk);
      ShowRoads();

      // Disabling the surface keeps it from being rewritten by the following saves.
      bulk.Invoke("DisableControl", "txtSurface");
      Enter(bulk, "ddlLaneAction", "Clear");
      bulk.Invoke("ChangeAction", "gbLanes", "gbLaneSearch", "ddlLaneAction");
      ShowFields("Pick Clear for the lanes", bulk);
      // Clear saves with no original, so each enabled lane bind is set to null.
      // RoadBulkUpdateApplet.BeforeUpdateWithAction refuses a Clear whose binds include Width.
      bulk.Invoke("DefaultSaveRule");
      Show("Save: clear the north lanes", bulk);
      Enter(bulk, "ddlLaneAction", "Add");
      bulk.Invoke("ChangeAction", "gbLanes", "gbLaneSearch", "ddlLaneAction");
      // Add creates one new child through NewChild on each road's Lanes collection, so three
      // seeded roads give three new lanes.
      bulk.Invoke("DefaultSaveRule");
      Show("Pick Add and save: a new lane on each road", bulk);
      ShowRoads();
      Enter(bulk, "ddlLaneAction", "None");
      bulk.Invoke("ChangeAction", "gbLanes", "gbLaneSearch", "ddlLaneAction");
      ShowFields("Pick None for the lanes", bulk);
      bulk.Invoke("DisableControl", "gbLanes", "Road_0.Road.Lanes.Lane_0", "gbLaneSearch", "ddlLaneAction");
      ShowFields("Disable the lanes group", bulk);

      bulk.Invoke("EnableControl", "txtName");
      bulk.Invoke("SaveClose");
      Show("Enable the name and save it empty", bulk);
      bulk.Invoke("DisableControl", "txtName");
      bulk.Invoke("EnableControl", "txtSpeedLimit");
      Enter(bulk, "txtSpeedLimit", "60");
      bulk.Invoke("SaveClose");
      // The text is built when Show is called, that is, after SaveClose has run, so it shows the
      // window's state after that save.
      Show("Save speed limit 60: the window closes with " + bulk.ClosedWith + ", open: " + bulk.IsOpen, bulk);
      ShowRoads();

      // This variant adds a general "Nothing was saved." error in AfterUpdate whenever no road was
      // saved.
      AppletWindow results = ServerApplication.Open(Moniker.GetMonikerName(typeof(RoadBulkUpdateWithResultsApplet)), new[] { 1, 2, 3 });
      results.Invoke("EnableControl", "txtSurface");
      Enter(results, "txtSurface", "Gravel");
      results.Invoke("SaveClose");
      Show("With the result window, save gravel roads", results.Child, "errorGrid", "generalGrid");
      results.Invoke("DisableControl", "txtSurface");
      results.Invoke("SaveClose");
      Show("Save with no field enabled", results.Child, "errorGrid", "generalGrid");
      // A plain empty ArrayList is passed instead of a list of bulk-update errors.
      Show("Open the errors window with a plain list", ServerApplication.Open(Moniker.GetMonikerName(typeof(RoadErrorsApplet)), new ArrayList()));
    }

    /// <summary>
    /// Empties the store and adds roads 1-3 with their lanes, and crews 1-3.
    /// </summary>
    public static void Seed() {
      EntityStore.Clear();
      new Road { Name = "Main Street", Class = "Street", Surface = "Asphalt", SpeedLimit = 50 }.Add();
      new Road { Name = "Ring Road", Class = "Highway", Surface = "Asphalt", SpeedLimit = 100 }.Add();
      new Road { Name = "Mill Lane", Class = "Street", Surface = "Gravel", SpeedLimit = 30 }.Add();
      // Gives six lanes in all: a North and a South lane for each of the three roads, each 3.5
      // wide and marked White.
      foreach (int road in new[] { 1, 2, 3 }) {
        foreach (string side in new[] { "North", "South" }) {
          Lane lane = new Lane { Side = side, Width = 3.5m, Marking = "White" };
          // Only the key is set on the lane's Road, and its other fields stay empty.
          lane.Road.PrimaryKey = road;
          lane.Add();
        }
      }
      foreach (string crew in new[] { "Patch crew", "Line painters", "Bridge crew" }) {
        new Crew { Name = crew }.Add();
      }
    }

    /// <summary>
    /// The user types into a field or picks a list's value.
    /// </summary>
    public static void Enter(AppletWindow window, string id, string text) {
      ((ITextControl)window.Page.FindControl(id)).Text = text;
    }

    static void ShowFields(string step, AppletWindow window) {
      Show(step, window);
      string[] fields = { "txtName", "txtClass", "txtSurface", "txtSpeedLimit", "ddlLaneAction", "txtWidth", "txtMarking", "txtExpire", "txtSide" };
      // Every listed ID must exist on the page as a WebControl; a missing one gives null and
      // throws NullReferenceException when Enabled is read.
      Console.WriteLine("enabled: " + String.Join(", ", fields.Select(id => (WebControl)window.Page.FindControl(id)).Where(c => c.Enabled)
        .Select(c => c.ID + (c is TextBox && ((TextBox)c).Required ? " (required)" : ""))));
    }

    static void ShowRoads() {
      ComponentCollection<Road> roads = new ComponentCollection<Road>();
      roads.Load();
      foreach (Road road in roads) {
        // road.Lanes loads a fresh collection for each road. A lane with no ExpireDate prints
        // nothing after its marking, because ?. yields null and the concatenation treats it as
        // empty.
        Console.WriteLine("road {0} {1}: {2}, {3}, {4} km/h; lanes: {5}", road.PrimaryKey, road.Name, road.Class, road.Surface, road.SpeedLimit,
          String.Join(", ", road.Lanes.Cast<Lane>().Select(l => l.Side + " " + l.Width + " " + l.Marking + " " + l.ExpireDate?.ToString("yyyy-MM-dd"))));
      }
    }

    /// <summary>
    /// What the user ticks and deletes in a grid.
    /// </summary>
    public static GridState StateOf(AppletWindow window, string gridId) {
      // The control must be a Grid, or the cast throws.
      return ((Grid)window.Page.FindControl(gridId)).State;
    }

    /// <summary>
    /// The grid as the page draws it.
    /// </summary>
    public static string Render(AppletWindow window, string gridId) {
      StringWriter text = new StringWriter();
      // The control writes its HTML into the StringWriter, which is then returned as text.
      window.Page.FindControl(gridId).RenderControl(new HtmlTextWriter(text));
      return text.ToString();
    }

    static void Show(string step, AppletWindow window, params string[] grids) {
      Console.WriteLine("== " + step);
      foreach (string message in window.Messages) {
        Console.WriteLine("message: " + message);
      }
      // Cleared after printing, so each step shows only the messages raised since the previous
      // Show.
      window.Messages.Clear();
      foreach (string grid in grids) {
        Console.Write(Render(window, grid));
      }
    }
  }
}
