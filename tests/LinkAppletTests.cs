/*
 * These tests run each body inside the ASP.NET host and open RoadCrewLinkApplet with one list of
 * road keys and one of crew keys. They then set grid selections or deletions, invoke rules by
 * name, and check the stored RoadCrew links, the grid rows and the window messages. The helpers
 * find grids on the page, load every stored component of a type, and return sorted keys.
 * Parallelization is turned off for the assembly, so tests that reseed the store run one after
 * another.
 */
using System;
using System.Linq;
using Example;
using Welririx.Core;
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
    /// <summary>
    /// The host is rooted at the test output folder.
    /// </summary>
    internal static void Run(CrossAppDomainDelegate body) {
      ServerApplication.Run(AppDomain.CurrentDomain.BaseDirectory, body);
    }

    /// <summary>
    /// A control that is found but is not a Grid makes this cast throw. A missing control gives
    /// null.
    /// </summary>
    internal static Grid GridOf(AppletWindow window, string id) {
      return (Grid)window.Page.FindControl(id);
    }

    /// <summary>
    /// Every stored T.
    /// </summary>
    internal static T[] Stored<T>() where T : Component, new() {
      // The collection is loaded with no property set, and Cast throws if a loaded item is not a
      // T.
      ComponentCollection<T> all = new ComponentCollection<T>();
      all.Load();
      return all.Cast<T>().ToArray();
    }

    internal static string[] Names(AppletWindow window, string id) {
      // Each row is read through IComponent, and its Name is cast to string.
      return GridOf(window, id).State.Rows.Select(row => (string)((IComponent)row).GetProperty("Name")).ToArray();
    }

    [Fact]
    public void OpenFillsTheLinkPageGrids() {
      Run(() => {
        Program.Seed();
        // The left side gets keys 3 and 1 and the right side gets key 2. The render check below
        // shows that key 1 is Main Street.
        AppletWindow window = ServerApplication.Open(Program.RoadCrews, new[] { 3, 1 }, new[] { 2 });

        Grid left = GridOf(window, "leftGrid");
        Grid links = GridOf(window, "linkGrid");
        Assert.Equal("Roads", left.Title);
        Assert.Equal("Crews", GridOf(window, "rightGrid").Title);
        Assert.Equal("Links", links.Title);
        // Column 0 is not checked here; column 1 carries the name bind under the side's display
        // name.
        Assert.Equal(new[] { "Name", "Road" }, new[] { left.Columns[1].Bind, left.Columns[1].DisplayName });
        Assert.Equal(new[] { "Road.Name", "Crew.Name" }, new[] { links.Columns[1].Bind, links.Columns[2].Bind });
        Assert.Equal(new[] { "Main Street", "Mill Lane" }, Names(window, "leftGrid"));
        Assert.Equal(new[] { "Line painters" }, Names(window, "rightGrid"));
        Assert.Contains("<tr><td>1</td><td>Main Street</td></tr>", Program.Render(window, "leftGrid"));
        Assert.Empty(window.Messages);
      });
    }

    /// <summary>
    /// Opens with roads 1 and 3 and crews 1 and 2, each from a freshly seeded store.
    /// </summary>
    static AppletWindow OpenRoadsAndCrews() {
      Program.Seed();
      return ServerApplication.Open(Program.RoadCrews, new[] { 1, 3 }, new[] { 1, 2 });
    }

    /// <summary>
    /// The link is made by setting the keys of its Road and Crew references before Add stores it.
    /// The asserts show its key as "road crew", for example "1 2".
    /// </summary>
    static void Link(int road, int crew) {
      RoadCrew link = new RoadCrew();
      link.Road.PrimaryKey = road;
      link.Crew.PrimaryKey = crew;
      link.Add();
    }

    static string[] StoredLinks() {
      return Stored<RoadCrew>().Select(l => (string)l.PrimaryKey).OrderBy(k => k).ToArray();
    }

    static string[] ListedLinks(AppletWindow window) {
      return Program.StateOf(window, "linkGrid").Rows.Select(l => (string)((IComponent)l).PrimaryKey).OrderBy(k => k).ToArray();
    }

    [Fact]
    public void OpenWarnsOfAKeyRepeatedOnTheLeftAlone() {
      Run(() => {
        Program.Seed();
        // Key 3 appears twice on the left only. The expected result is one row per road and a
        // single duplicate message.
        AppletWindow window = ServerApplication.Open(Program.RoadCrews, new[] { 3, 1, 3 }, new[] { 2 });

        Assert.Equal(new[] { "Main Street", "Mill Lane" }, Names(window, "leftGrid"));
        Assert.Equal(new[] { "Some records were listed more than once; each is shown once." }, window.Messages);
      });
    }

    [Fact]
    public void CreateLinkLinksOneRoadToTwoCrews() {
      Run(() => {
        AppletWindow window = OpenRoadsAndCrews();
        Program.StateOf(window, "leftGrid").Select(1);
        // One road and two crews are ticked, so two links are expected: "1 1" and "1 2".
        Program.StateOf(window, "rightGrid").Select(1, 2);

        Assert.Equal(ResultSeverity.Success, window.Invoke("CreateLink").Severity);
        Assert.Equal(new[] { "1 1", "1 2" }, StoredLinks());
        Assert.Contains("<tr><td>1 2</td><td>Main Street</td><td>Line painters</td></tr>", Program.Render(window, "linkGrid"));
      });
    }

    [Fact]
    public void CreateLinkWarnsOfBadSelectionsAndLetsAnExistingLinkThrough() {
      Run(() => {
        AppletWindow window = OpenRoadsAndCrews();
        // With nothing selected, the rule warns and stores nothing.
        Assert.Equal(ResultSeverity.Warning, window.Invoke("CreateLink").Severity);
        Assert.Equal("Select at least one record in Roads and one in Crews.", window.Messages.Last());

        // Two roads with two crews is rejected with a warning, and the store stays empty.
        Program.StateOf(window, "leftGrid").Select(1, 3);
        Program.StateOf(window, "rightGrid").Select(1, 2);
        Assert.Equal(ResultSeverity.Warning, window.Invoke("CreateLink").Severity);
        Assert.StartsWith("Select only one record", window.Messages.Last());
        Assert.Empty(StoredLinks());

        Link(1, 2);
        Program.StateOf(window, "leftGrid").Select(1);
        Program.StateOf(window, "rightGrid").Select(2);
        // Link "1 2" already exists, so this is the code the test expects. Afterwards one link is
        // still stored and listed, with no duplicate.
        Assert.Equal(6011, window.Invoke("CreateLink").Code);
        Assert.Equal(new[] { "1 2" }, StoredLinks());
        Assert.Equal(new[] { "1 2" }, ListedLinks(window));
      });
    }

    [Fact]
    public void ShowLinkedRecordsListsEachLinkOfTheTickedRecordsOnce() {
      Run(() => {
        AppletWindow window = OpenRoadsAndCrews();
        Link(1, 1);
        Link(1, 2);
        Link(3, 1);
        Link(3, 2);
        // Road 1 and crew 1 are ticked. Links touching either are "1 1", "1 2" and "3 1", with "1
        // 1" listed once and "3 2" left out.
        Program.StateOf(window, "leftGrid").Select(1);
        Program.StateOf(window, "rightGrid").Select(1);

        window.Invoke("ShowLinkedRecords");

        Assert.Equal(new[] { "1 1", "1 2", "3 1" }, ListedLinks(window));
      });
    }

    [Fact]
    public void DeleteLinkDeletesTheLinkOfTheDeletedRow() {
      Run(() => {
        AppletWindow window = OpenRoadsAndCrews();
        Link(1, 1);
        Link(1, 2);
        Program.StateOf(window, "leftGrid").Select(1);
        window.Invoke("ShowLinkedRecords");
        // This only marks the row with key "1 2" as deleted in the link grid. The DeleteLink rule
        // then removes that link from both the store and the grid.
        Program.StateOf(window, "linkGrid").Delete("1 2");

        window.Invoke("DeleteLink");

        Assert.Equal(new[] { "1 1" }, StoredLinks());
        Assert.Equal(new[] { "1 1" }, ListedLinks(window));
      });
    }

    [Fact]
    public void LeftPopupAddsEachChosenRoadAndWarnsOfOneListedAlready() {
      Run(() => {
        Program.Seed();
        AppletWindow window = ServerApplication.Open(Program.RoadCrews, new[] { 1 }, new[] { 1 });
        // The popup opens as window.Child. Choosing two roads adds both and closes it.
        window.Invoke("NewLeftGridItem");
        Program.StateOf(window.Child, "pickGrid").Select(2, 3);
        window.Child.Invoke("Choose");

        Assert.False(window.Child.IsOpen);
        Assert.Equal(new[] { "Main Street", "Ring Road", "Mill Lane" }, Names(window, "leftGrid"));

        // Road 2 is already listed, so choosing it again gives a single message.
        window.Invoke("NewLeftGridItem");
        Program.StateOf(window.Child, "pickGrid").Select(2);
        window.Child.Invoke("Choose");
        Assert.Equal(new[] { "Item already exists in the list." }, window.Messages);
      });
    }

    [Fact]
    public void PopupsGetTheirSidesArguments() {
      Run(() => {
        Program.Seed();
        AppletWindow window = ServerApplication.Open(Program.RoadCrews, new[] { 1 }, new[] { 1 });
        window.Invoke("NewRightGridItem");
        // The right popup lists all three crews. Choosing key 3 adds Bridge crew next to the
        // listed Patch crew.
        Assert.Equal(new[] { "Patch crew", "Line painters", "Bridge crew" }, Names(window.Child, "pickGrid"));
        Program.StateOf(window.Child, "pickGrid").Select(3);
        window.Child.Invoke("Choose");
        Assert.Equal(new[] { "Patch crew", "Bridge crew" }, Names(window, "rightGrid"));

        // This applet gives the left popup the right side's arguments, so the left popup lists
        // crews.
        window = ServerApplication.Open(Moniker.GetMonikerName(typeof(LeftArgumentsLinkApplet)), new[] { 1 }, new[] { 1 });
        window.Invoke("NewLeftGridItem");
        Assert.Equal(new[] { "Patch crew", "Line painters", "Bridge crew" }, Names(window.Child, "pickGrid"));
      });
    }

    [Fact]
    public void RemoveItemTakesTheDeletedRowOutOfItsList() {
      Run(() => {
        AppletWindow window = OpenRoadsAndCrews();
        // The Delete calls only mark rows. RemoveItem takes the marked row out of the named grid
        // and leaves no deleted keys behind.
        Program.StateOf(window, "leftGrid").Delete(3);
        window.Invoke("RemoveItem", "leftGrid");
        Program.StateOf(window, "rightGrid").Delete(1);
        window.Invoke("RemoveItem", "rightGrid");

        Assert.Empty(Program.StateOf(window, "leftGrid").DeletedKeys);
        Assert.Equal(new[] { "Main Street" }, Names(window, "leftGrid"));
        Assert.Equal(new[] { "Line painters" }, Names(window, "rightGrid"));
      });
    }

    [Fact]
    public void ASideWithNoPopupAppletTakesInlineEntry() {
      Run(() => {
        Program.Seed();
        AppletWindow window = ServerApplication.Open(Moniker.GetMonikerName(typeof(InlineLinkApplet)), new[] { 1 }, new[] { 1 });
        Grid left = GridOf(window, "leftGrid");
        Grid right = GridOf(window, "rightGrid");

        // The left side has no popup applet, so its grid is expected to edit inline with no add
        // rule. The right side keeps its popup and its NewRightGridItem add rule.
        Assert.True(left.Columns[1].HasPopup && left.InlineEdit);
        Assert.Equal("", left.OnRowAddRuleId);
        Assert.False(right.Columns[1].HasPopup || right.InlineEdit);
        Assert.Equal("NewRightGridItem", right.OnRowAddRuleId);
      });
    }
  }

  /// <summary>
  /// Roads entered inline: the left side has no popup applet.
  /// </summary>
  public class InlineLinkApplet : RoadCrewLinkApplet {
    /// <summary>
    /// Takes the base side and drops its popup moniker, which is the case
    /// ASideWithNoPopupAppletTakesInlineEntry checks.
    /// </summary>
    protected override LinkInfo LeftSide {
      get {
        LinkInfo side = base.LeftSide;
        side.PopupAppletMoniker = null;
        return side;
      }
    }
  }

  /// <summary>
  /// The left side's popup is given arguments: the collection of crews.
  /// </summary>
  public class LeftArgumentsLinkApplet : RoadCrewLinkApplet {
    protected override LinkInfo LeftSide {
      get {
        LinkInfo side = base.LeftSide;
        // The left side reuses the right side's popup arguments, so the left popup is fed the crew
        // collection.
        side.PopupArguments = RightSide.PopupArguments;
        return side;
      }
    }
  }
}
