using System;
using System.Linq;
using Example;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
  /// <summary>
  /// The link screen's jobs, run through the example's RoadCrewLinkApplet in the ASP.NET host.
  /// Each body runs in the host's app domain, so it captures no variables.
  /// </summary>
  public class LinkAppletTests {
    internal static void Run(CrossAppDomainDelegate body) {
      ServerApplication.Run(AppDomain.CurrentDomain.BaseDirectory, body);
    }

    internal static Grid GridOf(AppletWindow window, string id) {
      return (Grid)window.Page.FindControl(id);
    }

    internal static string[] Names(AppletWindow window, string id) {
      return GridOf(window, id).State.Rows.Select(row => (string)((IComponent)row).GetProperty("Name")).ToArray();
    }

    [Fact]
    public void OpenFillsTheLinkPageGrids() {
      Run(() => {
        Program.Seed();
        AppletWindow window = ServerApplication.Open(Program.RoadCrews, new[] { 3, 1 }, new[] { 2 });

        Grid left = GridOf(window, "leftGrid");
        Grid links = GridOf(window, "linkGrid");
        Assert.Equal("Roads", left.Title);
        Assert.Equal("Crews", GridOf(window, "rightGrid").Title);
        Assert.Equal("Links", links.Title);
        Assert.Equal(new[] { "Name", "Road" }, new[] { left.Columns[1].Bind, left.Columns[1].DisplayName });
        Assert.Equal(new[] { "Road.Name", "Crew.Name" }, new[] { links.Columns[1].Bind, links.Columns[2].Bind });
        Assert.Equal(new[] { "Main Street", "Mill Lane" }, Names(window, "leftGrid"));
        Assert.Equal(new[] { "Line painters" }, Names(window, "rightGrid"));
        Assert.Contains("<tr><td>1</td><td>Main Street</td></tr>", Program.Render(window, "leftGrid"));
        Assert.Empty(window.Messages);
      });
    }
  }
}
