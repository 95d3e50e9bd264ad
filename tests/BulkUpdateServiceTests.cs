/*
 * Each test drives BulkUpdateService.ApplyChanges against the example store, then reads every
 * stored lane back to see which records changed. Every test calls Program.Seed first, so counts
 * and values start from the same seeded data. The helpers build loaded roads as the parent
 * records, a template lane whose properties are written, one-entry criteria, and a sorted listing
 * of the lanes that match a predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Welririx.Core;
using Welririx.Core.Business;
using Xunit;

namespace Tests {
  /// <summary>
  /// The group pass rules of BulkUpdateService, on the example's roads and lanes.
  /// </summary>
  public class BulkUpdateServiceTests {
    /// <summary>
    /// Child bind path from a road down to its lanes, used by most calls here.
    /// </summary>
    const string RoadLanes = "Road_0.Road.Lanes.Lane_0";

    /// <summary>
    /// Each road is loaded by its key, so ApplyChanges gets stored records and not empty ones.
    /// </summary>
    static IComponent[] Roads(params int[] keys) {
      return keys.Select(key => {
        Road road = new Road { PrimaryKey = key };
        road.Load();
        return (IComponent)road;
      }).ToArray();
    }

    static Lane Original() {
      return new Lane { Width = 4m, Marking = "Red" };
    }

    static Dictionary<string, string> Criteria(string bind, string text) {
      return new Dictionary<string, string> { { bind, text } };
    }

    /// <summary>
    /// Each lane is listed as "road key, space, side", for example "1 North", and the list is
    /// sorted so asserts can compare fixed arrays.
    /// </summary>
    static string[] Lanes(Func<Lane, bool> which) {
      return LinkAppletTests.Stored<Lane>().Where(which).Select(l => l.Road.PrimaryKey + " " + l.Side).OrderBy(l => l).ToArray();
    }

    [Fact]
    public void SetGivesTheLanesMatchingTheCriteriaIgnoringCaseTheValuesAndTheExpireDate() {
      Program.Seed();
      IList<BulkUpdateError> errors;
      // The criterion is "NORTH" while the asserted lanes read "North", so this expects
      // case-insensitive matching.
      int saved = BulkUpdateService.ApplyChanges(Original(), Roads(1, 2), RoadLanes, new[] { "Width", "Marking" },
        Criteria("Side", "NORTH"), BulkUpdateAction.Set, "", new DateTime(2027, 1, 31), out errors);

      Assert.Equal(2, saved);
      Assert.Empty(errors);
      Assert.Equal(new[] { "1 North", "2 North" }, Lanes(l => l.Width == 4m && l.Marking == "Red" && l.ExpireDate == new DateTime(2027, 1, 31)));
      // The four lanes still 3.5 wide are the ones the criteria left untouched.
      Assert.Equal(4, Lanes(l => l.Width == 3.5m).Length);
    }

    [Fact]
    public void ParentOnChildTestsTheNamedHopAndKeepsEveryChildBelowAMatch() {
      Program.Seed();
      ComponentCollection<Lane> lanes = new ComponentCollection<Lane>();
      lanes.SetProperty("Side", "North");
      lanes.Load();
      IList<BulkUpdateError> errors;
      // The bind names a parent hop before the colon, and the criterion is tested at the hop
      // "Road_0". Only North lanes are passed in, yet both lanes of road 2 are expected to change.
      int saved = BulkUpdateService.ApplyChanges(Original(), lanes.ToList(), "Lane_0.Lane.Road.Road_0:Road_0.Road.Lanes.Lane_1",
        new[] { "Marking" }, Criteria("Class", "highway"), BulkUpdateAction.Set, "Road_0", out errors);

      Assert.Equal(2, saved);
      Assert.Equal(new[] { "2 North", "2 South" }, Lanes(l => l.Marking == "Red"));
    }

    [Fact]
    public void ClearEmptiesTheBindsAndAddGivesEachRecordANewChild() {
      Program.Seed();
      IList<BulkUpdateError> errors;
      Assert.Equal(2, BulkUpdateService.ApplyChanges(Original(), Roads(1), RoadLanes, new[] { "Marking" },
        new Dictionary<string, string>(), BulkUpdateAction.Clear, "", out errors));
      Assert.Equal(new[] { "1 North", "1 South" }, Lanes(l => l.Marking == null));

      Assert.Equal(2, BulkUpdateService.ApplyChanges(Original(), Roads(2, 3), RoadLanes, new[] { "Width", "Marking" },
        Criteria("Side", "North"), BulkUpdateAction.Add, "", out errors));
      // Added lanes get no side, so their listed keys end in a space.
      Assert.Equal(new[] { "2 ", "3 " }, Lanes(l => l.Width == 4m && l.Marking == "Red"));
    }

    [Fact]
    public void AParentBindPropertyThatDoesNotExistGivesOneErrorWithNoRecord() {
      Program.Seed();
      IList<BulkUpdateError> errors;
      // Road has no Ramps, so the expected result is zero saves and a single error carrying no
      // record.
      int saved = BulkUpdateService.ApplyChanges(Original(), Roads(1, 2), "Road_0.Road.Ramps.Ramp_0", new[] { "Width" },
        new Dictionary<string, string>(), BulkUpdateAction.Set, "", out errors);

      Assert.Equal(0, saved);
      Assert.Null(errors.Single().Record);
      Assert.True(errors.Single().Error.HasFailed);
    }
  }
}
