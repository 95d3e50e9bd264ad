using System;
using System.IO;
using System.Web.UI;
using Welririx.Core.Business;
using Welririx.Metadata.EntityFramework;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Example {
  /// <summary>
  /// A road-maintenance site: seeds the store, then opens each screen and clicks through its jobs
  /// as a user would, printing what the user sees.
  /// </summary>
  public static class Program {
    public static readonly string RoadCrews = Moniker.GetMonikerName(typeof(RoadCrewLinkApplet));

    static void Main() {
      ServerApplication.Run(AppDomain.CurrentDomain.BaseDirectory, Demo);
    }

    static void Demo() {
      Seed();

      AppletWindow link = ServerApplication.Open(RoadCrews, new[] { 3, 1, 3 }, new[] { 2, 1 });
      Show("Open the link screen with roads 3, 1, 3 and crews 2, 1", link, "leftGrid", "rightGrid");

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
      StateOf(link, "linkGrid").Delete("1 2");
      link.Invoke("DeleteLink");
      Show("Delete link 1 2", link, "linkGrid");

      link.Invoke("NewLeftGridItem");
      Show("Add a road: the picker opens", link.Child, "pickGrid");
      StateOf(link.Child, "pickGrid").Select(2);
      link.Child.Invoke("Choose");
      Show("Choose road 2", link, "leftGrid");
      link.Invoke("NewRightGridItem");
      Show("Add a crew: the picker opens with the crews", link.Child, "pickGrid");
      StateOf(link.Child, "pickGrid").Select(3);
      link.Child.Invoke("Choose");
      Show("Choose crew 3", link, "rightGrid");
      link.Invoke("NewRightGridItem");
      StateOf(link.Child, "pickGrid").Select(1);
      link.Child.Invoke("Choose");
      Show("Choose crew 1, listed already", link);

      StateOf(link, "leftGrid").Delete(3);
      link.Invoke("RemoveItem", "leftGrid");
      StateOf(link, "rightGrid").Delete(2);
      link.Invoke("RemoveItem", "rightGrid");
      Show("Remove road 3 and crew 2", link, "leftGrid", "rightGrid");
    }

    /// <summary>
    /// Empties the store and adds roads 1-3 with their lanes, and crews 1-3.
    /// </summary>
    public static void Seed() {
      EntityStore.Clear();
      new Road { Name = "Main Street", Class = "Street", Surface = "Asphalt", SpeedLimit = 50 }.Add();
      new Road { Name = "Ring Road", Class = "Highway", Surface = "Asphalt", SpeedLimit = 100 }.Add();
      new Road { Name = "Mill Lane", Class = "Street", Surface = "Gravel", SpeedLimit = 30 }.Add();
      foreach (int road in new[] { 1, 2, 3 }) {
        foreach (string side in new[] { "North", "South" }) {
          Lane lane = new Lane { Side = side, Width = 3.5m, Marking = "White" };
          lane.Road.PrimaryKey = road;
          lane.Add();
        }
      }
      foreach (string crew in new[] { "Patch crew", "Line painters", "Bridge crew" }) {
        new Crew { Name = crew }.Add();
      }
    }

    /// <summary>
    /// What the user ticks and deletes in a grid.
    /// </summary>
    public static GridState StateOf(AppletWindow window, string gridId) {
      return ((Grid)window.Page.FindControl(gridId)).State;
    }

    /// <summary>
    /// The grid as the page draws it.
    /// </summary>
    public static string Render(AppletWindow window, string gridId) {
      StringWriter text = new StringWriter();
      window.Page.FindControl(gridId).RenderControl(new HtmlTextWriter(text));
      return text.ToString();
    }

    static void Show(string step, AppletWindow window, params string[] grids) {
      Console.WriteLine("== " + step);
      foreach (string message in window.Messages) {
        Console.WriteLine("message: " + message);
      }
      window.Messages.Clear();
      foreach (string grid in grids) {
        Console.Write(Render(window, grid));
      }
    }
  }
}
