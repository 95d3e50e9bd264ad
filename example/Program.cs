using System;
using System.IO;
using System.Web.UI;
using Welririx.Core.Business;
using Welririx.Metadata.EntityFramework;
using Welririx.UI.Web;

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

      AppletWindow link = ServerApplication.Open(RoadCrews, new[] { 3, 1, 2 }, new[] { 2, 1 });
      Show("Open the link screen with roads 3, 1, 2 and crews 2, 1", link, "leftGrid", "rightGrid");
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
