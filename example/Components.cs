/*
 * Defines the road-maintenance records used by the screens: roads, their lanes, crews, and
 * road–crew links, each a Component. A lane and a link hold Road (and Crew) objects rather than
 * bare keys. A link's key is built from the two keys it joins.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Example {
  public class Road : Component {
    public Road() {
      PrimaryKey = 0;
    }

    public string Name { get; set; }
    public string Class { get; set; }
    public string Surface { get; set; }
    public int SpeedLimit { get; set; }

    public ComponentCollection<Lane> Lanes {
      get {
        // Each read builds and loads a new collection, so repeated reads go back to the store, and
        // changes made to a returned collection are not held by the road.
        ComponentCollection<Lane> lanes = new ComponentCollection<Lane>();
        lanes.SetProperty("Road", this);
        lanes.Load();
        return lanes;
      }
    }

    /// <summary>
    /// A highway is never gravel.
    /// </summary>
    protected override Result Validate() {
      // The comparison is exact and case-sensitive, so "highway" or "gravel" passes. In the seeded
      // data, road 2 (Ring Road, class Highway) is the only one this rule stops from taking a
      // Gravel surface.
      if (Class == "Highway" && Surface == "Gravel") {
        return new Result(-1, ResultSeverity.Critical, Name + ": a highway can't have a gravel surface");
      }
      return Result.Success;
    }
  }

  public class Lane : Component {
    public Lane() {
      PrimaryKey = 0;
      // The lane starts with its own Road, so the road's key can be set directly on it, as Seed
      // does with lane.Road.PrimaryKey.
      Road = new Road();
    }

    public Road Road { get; set; }
    public string Side { get; set; }
    public decimal Width { get; set; }
    public string Marking { get; set; }
    public DateTime? ExpireDate { get; set; }
  }

  public class Crew : Component {
    public Crew() {
      PrimaryKey = 0;
    }

    public string Name { get; set; }
  }

  /// <summary>
  /// A link between a road and a crew; its key is "roadKey crewKey".
  /// </summary>
  public class RoadCrew : Component {
    public RoadCrew() {
      // Both parts exist from construction, so the key getter needs no null checks unless Road or
      // Crew is later set to null.
      Road = new Road();
      Crew = new Crew();
    }

    public Road Road { get; set; }
    public Crew Crew { get; set; }

    public override object PrimaryKey {
      // The key is worked out from road 1 and crew 2 as "1 2", the form Program passes to the link
      // grid's Delete. The setter drops any value, so the key follows Road and Crew only.
      get { return Road.PrimaryKey + " " + Crew.PrimaryKey; }
      set { }
    }
  }
}
