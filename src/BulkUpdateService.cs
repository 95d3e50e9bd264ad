using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welririx.Core.Business;

namespace Welririx.Core {
  /// <summary>
  /// Copies the values of an original component onto many records, and applies a group's action
  /// to the child records below them.
  /// </summary>
  public static class BulkUpdateService {

    /// <summary>
    /// Sets every bind to the original's value on each record and updates it.
    /// </summary>
    /// <returns>The number of records saved.</returns>
    public static int ApplyChanges(IComponent original, IList<IComponent> list, IList<string> binds, out IList<BulkUpdateError> errors) {
      errors = new List<BulkUpdateError>();
      return binds.Count == 0 ? 0 : Save(original, list, binds, null, errors, false);
    }

    public static int ApplyChanges(IComponent original, IEnumerable list, string parentBind, ICollection<string> binds, IDictionary<string, string> criteria, BulkUpdateAction action, string parentOnChild, out IList<BulkUpdateError> errors) {
      return ApplyToChildren(original, list, parentBind, binds, criteria, action, parentOnChild, null, out errors);
    }

    /// <summary>
    /// As the overload without a date; Set also gives each child that ExpireDate.
    /// </summary>
    public static int ApplyChanges(IComponent original, IEnumerable list, string parentBind, ICollection<string> binds, IDictionary<string, string> criteria, BulkUpdateAction action, string parentOnChild, DateTime expireDate, out IList<BulkUpdateError> errors) {
      return ApplyToChildren(original, list, parentBind, binds, criteria, action, parentOnChild, expireDate, out errors);
    }

    /// <summary>
    /// Walks the hops of parentBind ("Road_0.Road.Lanes.Lane_0:...", each hop's third part the
    /// property leading on) from the records to the children, keeps those that match the
    /// criteria (or those below a matching component of the hop named by parentOnChild), and
    /// applies the action.
    /// </summary>
    static int ApplyToChildren(IComponent original, IEnumerable list, string parentBind, ICollection<string> binds, IDictionary<string, string> criteria, BulkUpdateAction action, string parentOnChild, DateTime? expireDate, out IList<BulkUpdateError> errors) {
      errors = new List<BulkUpdateError>();
      if (action == BulkUpdateAction.None) {
        return 0;
      }

      IEnumerable<IComponent> owners = null;
      IEnumerable<IComponent> children = list.Cast<IComponent>();
      string childProperty = null;
      try {
        foreach (string[] hop in parentBind.Split(':').Select(h => h.Split('.')).Where(h => h.Length > 2)) {
          owners = children;
          childProperty = hop[2];
          children = owners.SelectMany(c => Items(c.GetProperty(childProperty))).ToList();
          if (hop[hop.Length - 1] == parentOnChild) {
            children = Matching(children, criteria);
          }
        }
      } catch (MissingMemberException e) {
        errors.Add(new BulkUpdateError { Error = new Result(-1, ResultSeverity.Critical, e.Message) });
        return 0;
      }

      if (String.IsNullOrEmpty(parentOnChild)) {
        children = Matching(children, criteria);
      }

      switch (action) {
        case BulkUpdateAction.Add:
          IEnumerable<IComponent> added = owners.Select(o => ((IComponentCollection)o.GetProperty(childProperty)).NewChild()).ToList();
          return Save(original, added, binds, null, errors, true);
        case BulkUpdateAction.Clear:
          return Save(null, children, binds, null, errors, false);
        default:
          return Save(original, children, binds, expireDate, errors, false);
      }
    }

    static IEnumerable<IComponent> Items(object value) {
      if (value is IEnumerable<IComponent>) {
        return (IEnumerable<IComponent>)value;
      }
      return value is IComponent ? new[] { (IComponent)value } : new IComponent[0];
    }

    static IEnumerable<IComponent> Matching(IEnumerable<IComponent> components, IDictionary<string, string> criteria) {
      return components.Where(c => criteria.All(k => String.Equals(Convert.ToString(c.GetProperty(k.Key), CultureInfo.InvariantCulture), k.Value, StringComparison.OrdinalIgnoreCase))).ToList();
    }

    /// <summary>
    /// Sets the binds to the original's values (null without an original) and the expire date,
    /// then adds or updates each record; a failure is listed and not counted.
    /// </summary>
    static int Save(IComponent original, IEnumerable<IComponent> records, IEnumerable<string> binds, DateTime? expireDate, IList<BulkUpdateError> errors, bool add) {
      int saved = 0;
      foreach (IComponent record in records) {
        Result r = Result.Success;
        foreach (string bind in binds) {
          r += record.SetProperty(bind, original == null ? null : original.GetProperty(bind));
        }
        if (expireDate.HasValue) {
          r += record.SetProperty("ExpireDate", expireDate.Value);
        }
        if (r.IsSuccess) {
          r += add ? record.Add() : record.Update();
        }
        if (r.HasFailed) {
          errors.Add(new BulkUpdateError { Record = record, Error = r });
        } else {
          saved++;
        }
      }
      return saved;
    }
  }
}
