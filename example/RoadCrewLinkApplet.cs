/*
 * Sets up the road-crew link screen. Link records come from a RoadCrew collection, with roads on
 * the left and crews on the right, and each side bound through the link's Road or Crew property.
 * Both sides open PickerApplet to add records and use NameComparer to spot duplicates and set the
 * order of records. Deleting a link needs access level 1 and adding one needs level 2.
 */
using System;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;

namespace Example {
  /// <summary>
  /// Links roads (left) to the crews that maintain them (right).
  /// </summary>
  public class RoadCrewLinkApplet : LinkApplet {
    protected override string Title { get { return "Road crews"; } }
    protected override string HeaderTitle { get { return "Link roads to crews"; } }
    protected override string ResultTitle { get { return "Links"; } }
    protected override Type LinkComponentTypeCollection { get { return typeof(ComponentCollection<RoadCrew>); } }
    protected override int DeleteLinkAccess { get { return 1; } }
    protected override int AddLinkAccess { get { return 2; } }

    /// <summary>
    /// A new LinkInfo, with a new comparer, is built on every read.
    /// </summary>
    protected override LinkInfo LeftSide {
      get {
        return new LinkInfo { Title = "Roads", GridHeader = "Road", LinkBind = "Road", GridTextBind = "Name",
          PopupAppletMoniker = Moniker.GetMonikerName(typeof(PickerApplet)), Comparer = new NameComparer() };
      }
    }

    protected override LinkInfo RightSide {
      get {
        // The crew collection's moniker goes to PickerApplet.InitView(object). The left side
        // passes nothing, so the picker falls back to roads.
        return new LinkInfo { Title = "Crews", GridHeader = "Crew", LinkBind = "Crew", GridTextBind = "Name",
          PopupAppletMoniker = Moniker.GetMonikerName(typeof(PickerApplet)), Comparer = new NameComparer(),
          PopupArguments = new object[] { Moniker.GetMonikerName(typeof(ComponentCollection<Crew>)) } };
      }
    }
  }

  /// <summary>
  /// Records with the same name are the same; records are listed by name.
  /// </summary>
  public class NameComparer : ILinkComparer {
    static string NameOf(IComponent c) {
      return (string)c.GetProperty("Name");
    }

    public bool Equals(IComponent x, IComponent y) {
      // Two records with the same Name are the same even when their keys differ. Two null names
      // are also equal.
      return NameOf(x) == NameOf(y);
    }

    public int GetHashCode(IComponent c) {
      // A null name hashes like "", which keeps this consistent with Equals treating two null
      // names as the same.
      return (NameOf(c) ?? "").GetHashCode();
    }

    public int Compare(IComponent x, IComponent y) {
      // The order is ordinal and case-sensitive, and a null name sorts first. For example, "Bridge
      // crew" comes before "Line painters", which comes before "Patch crew".
      return String.CompareOrdinal(NameOf(x), NameOf(y));
    }
  }
}
