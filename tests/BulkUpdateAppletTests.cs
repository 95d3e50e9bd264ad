/*
 * Tests for the road bulk update applets. Each test reseeds the data and opens an applet on the
 * road keys 1, 2 and 3. It then acts as the user: it types into controls through Program.Enter and
 * clicks commands through AppletWindow.Invoke, which first copies the enabled bound controls'
 * values into their components and then runs the rule. The tests check the text boxes' Enabled and
 * Required flags, the window's Messages (message boxes and any result that is not a plain success)
 * and the stored Road and Lane records. Each test body runs through LinkAppletTests.Run.
 */
using System;
using System.Collections;
using System.Linq;
using Example;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Tests {
  /// <summary>
  /// The bulk update screens' jobs, run through the example's applets in the ASP.NET host.
  /// </summary>
  public class BulkUpdateAppletTests {
    /// <summary>
    /// Passed to EnableControl and DisableControl together with the lane group's control ids. It
    /// has the comp list "Id.Path" shape: split at its first dot it gives "Road_0" and
    /// "Road.Lanes.Lane_0".
    /// </summary>
    const string Lanes = "Road_0.Road.Lanes.Lane_0";

    /// <summary>
    /// An int[] is not an object[], so it does not expand into the params array of Open. The applet
    /// gets one argument, the whole array, and Open therefore picks the one-parameter InitView.
    /// </summary>
    static AppletWindow OpenRoads(Type applet) {
      Program.Seed();
      return ServerApplication.Open(Moniker.GetMonikerName(applet), new[] { 1, 2, 3 });
    }

    /// <summary>
    /// A null from FindControl casts to null, so an unknown id fails on the first member access. An
    /// id that names another control type fails on the cast.
    /// </summary>
    static TextBox Box(AppletWindow window, string id) {
      return (TextBox)window.Page.FindControl(id);
    }

    /// <summary>
    /// Entering the action before the click matters, because Invoke copies the dropdown's text into
    /// its bound component before ChangeAction runs.
    /// </summary>
    static void Pick(AppletWindow window, string action) {
      Program.Enter(window, "ddlLaneAction", action);
      window.Invoke("ChangeAction", "gbLanes", "gbLaneSearch", "ddlLaneAction");
    }

    static Lane[] StoredLanes() {
      return LinkAppletTests.Stored<Lane>();
    }

    static string[] Surfaces() {
      return LinkAppletTests.Stored<Road>().Select(r => r.Surface).ToArray();
    }

    /// <summary>
    /// This passes a single int, not a list. That argument also reaches the one-parameter InitView,
    /// which is expected to refuse it with exactly one message.
    /// </summary>
    [Fact]
    public void OpenDisablesTheBoundFieldsAndRefusesAParameterThatIsNoList() {
      LinkAppletTests.Run(() => {
        AppletWindow window = OpenRoads(typeof(RoadBulkUpdateApplet));
        foreach (string id in new[] { "txtName", "txtSurface", "txtWidth", "txtExpire", "txtSide" }) {
          Assert.False(Box(window, id).Enabled || Box(window, id).Required, id);
        }

        window = ServerApplication.Open(Moniker.GetMonikerName(typeof(RoadBulkUpdateApplet)), 5);
        Assert.Equal(new[] { "Parameter needs to be an IEnumerable" }, window.Messages);
      });
    }

    [Fact]
    public void EnableAndDisableAFieldOrAGroupBox() {
      LinkAppletTests.Run(() => {
        AppletWindow window = OpenRoads(typeof(RoadBulkUpdateApplet));
        window.Invoke("EnableControl", "gbRoad");
        Assert.True(Box(window, "txtName").Enabled && Box(window, "txtName").Required);
        Assert.True(Box(window, "txtSpeedLimit").Enabled && !Box(window, "txtSpeedLimit").Required);

        // Disabling is expected to empty the box as well, so "Lane" must not remain in it.
        Program.Enter(window, "txtClass", "Lane");
        window.Invoke("DisableControl", "txtClass");
        Assert.False(Box(window, "txtClass").Enabled);
        Assert.Equal("", Box(window, "txtClass").Text);
        window.Invoke("DisableControl", "gbRoad");
        Assert.False(Box(window, "txtName").Enabled || Box(window, "txtName").Required);
      });
    }

    [Fact]
    public void TheLanesGroupSetsTheMatchingLanesOfEachRoad() {
      LinkAppletTests.Run(() => {
        AppletWindow window = OpenRoads(typeof(RoadBulkUpdateApplet));
        window.Invoke("EnableControl", "gbLanes", Lanes, "gbLaneSearch", "ddlLaneAction", "", "txtExpire");
        Assert.True(Box(window, "txtWidth").Enabled);
        Assert.False(Box(window, "txtSide").Enabled || Box(window, "txtExpire").Enabled);
        Pick(window, "Clear");
        Assert.True(Box(window, "txtSide").Enabled && !Box(window, "txtExpire").Enabled);
        Pick(window, "Set");
        Assert.True(Box(window, "txtExpire").Enabled);

        // The side is typed as "north" but is expected to match lanes stored as "North". Only
        // those lanes take the width 3.25; the others keep the seeded 3.5.
        Program.Enter(window, "txtWidth", "3.25");
        Program.Enter(window, "txtMarking", "Yellow");
        Program.Enter(window, "txtExpire", "2027-06-30");
        Program.Enter(window, "txtSide", "north");
        window.Invoke("DefaultSaveRule");
        Assert.Equal(new[] { "All records were updated." }, window.Messages);
        Assert.All(StoredLanes(), lane => Assert.Equal(lane.Side == "North" ? 3.25m : 3.5m, lane.Width));
        Assert.Equal(3, StoredLanes().Count(lane => lane.Marking == "Yellow" && lane.ExpireDate == new DateTime(2027, 6, 30)));

        Pick(window, "None");
        Assert.False(Box(window, "txtSide").Enabled || Box(window, "txtExpire").Enabled);
        window.Invoke("DisableControl", "gbLanes", Lanes, "gbLaneSearch", "ddlLaneAction");
        Assert.False(Box(window, "txtWidth").Enabled);
        // Disabling the group is expected to put the action list back to "Add".
        Assert.Equal("Add", ((System.Web.UI.ITextControl)window.Page.FindControl("ddlLaneAction")).Text);
      });
    }

    /// <summary>
    /// The Clear action with no width entered is refused by the applet's lane check. No lane may
    /// change, so every width stays 3.5.
    /// </summary>
    [Fact]
    public void BeforeUpdateWithActionRefusingStopsTheGroupsSave() {
      LinkAppletTests.Run(() => {
        AppletWindow window = OpenRoads(typeof(RoadBulkUpdateApplet));
        window.Invoke("EnableControl", "gbLanes", Lanes, "gbLaneSearch", "ddlLaneAction");
        Pick(window, "Clear");
        window.Invoke("DefaultSaveRule");

        Assert.Equal(new[] { "A lane's width can't be cleared." }, window.Messages);
        Assert.All(StoredLanes(), lane => Assert.Equal(3.5m, lane.Width));
      });
    }

    /// <summary>
    /// The seeded surfaces are Asphalt, Asphalt, Gravel. Setting Gravel on all three leaves only
    /// road 2 (Ring Road) unchanged. That gives Gravel, Asphalt, Gravel and one listed refusal, and
    /// the window stays open.
    /// </summary>
    [Fact]
    public void SaveCopiesTheEnabledFieldsAndListsTheRoadsRefused() {
      LinkAppletTests.Run(() => {
        AppletWindow window = OpenRoads(typeof(RoadBulkUpdateApplet));
        window.Invoke("EnableControl", "txtSurface");
        Program.Enter(window, "txtSurface", "Gravel");
        window.Invoke("SaveClose");
        Assert.True(window.IsOpen);
        Assert.Equal(new[] { "<ul><li>Ring Road: a highway can't have a gravel surface</li></ul>" }, window.Messages);
        Assert.Equal(new[] { "Gravel", "Asphalt", "Gravel" }, Surfaces());

        // Messages grows across clicks, so it is emptied before the next check.
        window.Messages.Clear();
        Program.Enter(window, "txtSurface", "Concrete");
        window.Invoke("DefaultSaveRule");
        Assert.Equal(new[] { "All records were updated." }, window.Messages);
        window.Invoke("SaveClose");
        Assert.False(window.IsOpen);
        Assert.Equal(3, window.ClosedWith);
      });
    }

    /// <summary>
    /// Enabling gbRoad makes txtName required. Saving with it empty must change nothing, so the
    /// surfaces keep their seeded values.
    /// </summary>
    [Fact]
    public void SaveRefusesAnEnabledRequiredFieldLeftEmpty() {
      LinkAppletTests.Run(() => {
        AppletWindow window = OpenRoads(typeof(RoadBulkUpdateApplet));
        window.Invoke("EnableControl", "gbRoad");
        Program.Enter(window, "txtSurface", "Concrete");
        window.Invoke("SaveClose");

        Assert.Equal(new[] { "txtName is required." }, window.Messages);
        Assert.Equal(new[] { "Asphalt", "Asphalt", "Gravel" }, Surfaces());
        Assert.True(window.IsOpen);
      });
    }

    /// <summary>
    /// Here the refusals open a child window instead of a message. Road 2's refusal goes to
    /// errorGrid. Saving with no field enabled gives only a general error, and errorGrid is hidden.
    /// </summary>
    [Fact]
    public void TheResultWindowListsRecordErrorsAndGeneralErrorsApart() {
      LinkAppletTests.Run(() => {
        AppletWindow window = OpenRoads(typeof(RoadBulkUpdateWithResultsApplet));
        window.Invoke("EnableControl", "txtSurface");
        Program.Enter(window, "txtSurface", "Gravel");
        window.Invoke("SaveClose");
        Assert.Equal(new object[] { 2 }, Program.StateOf(window.Child, "errorGrid").Rows.Select(e => ((BulkUpdateError)e).Record.PrimaryKey));
        Assert.False(window.Child.Page.FindControl("generalGrid").Visible);

        window.Invoke("DisableControl", "txtSurface");
        window.Invoke("SaveClose");
        Assert.False(window.Child.Page.FindControl("errorGrid").Visible);
        Assert.Equal(new[] { "Nothing was saved." }, Program.StateOf(window.Child, "generalGrid").Rows.Select(e => ((BulkUpdateError)e).Error.Message));

        // An untyped ArrayList is refused, because the errors applet wants a list of
        // BulkUpdateError.
        window = ServerApplication.Open(Moniker.GetMonikerName(typeof(RoadErrorsApplet)), new ArrayList());
        Assert.Equal(new[] { "Parameter needs to be an IEnumerable<BulkUpdateError>" }, window.Messages);
      });
    }
  }
}
