// Stand-in for the framework's data layer: an in-memory store, per component type, of key to
// saved values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Utility;

namespace Welririx.Metadata.EntityFramework {
  public static class EntityStore {
    static readonly Dictionary<Type, Dictionary<object, Dictionary<string, object>>> _tables =
      new Dictionary<Type, Dictionary<object, Dictionary<string, object>>>();

    /// <summary>
    /// Empties every table.
    /// </summary>
    public static void Clear() {
      _tables.Clear();
    }

    static Dictionary<object, Dictionary<string, object>> Table(Type type) {
      Dictionary<object, Dictionary<string, object>> table;
      if (!_tables.TryGetValue(type, out table)) {
        _tables[type] = table = new Dictionary<object, Dictionary<string, object>>();
      }
      return table;
    }

    /// <summary>
    /// The saved properties: read-write ones, less the key and collections.
    /// </summary>
    static IEnumerable<PropertyInfo> Saved(Type type) {
      return type.GetProperties().Where(p => p.CanRead && p.CanWrite && p.Name != "PrimaryKey"
        && !typeof(IComponentCollection).IsAssignableFrom(p.PropertyType));
    }

    static void Fill(Component component, object key, Dictionary<string, object> values) {
      component.PrimaryKey = key;
      foreach (PropertyInfo p in Saved(component.GetType())) {
        p.SetValue(component, BindPath.ChangeType(values[p.Name], p.PropertyType));
      }
      component.Loaded = true;
    }

    static void Save(Component component) {
      Table(component.GetType())[component.PrimaryKey] = Saved(component.GetType()).ToDictionary(p => p.Name, p => {
        object value = p.GetValue(component);
        return value is IComponent ? ((IComponent)value).PrimaryKey : value;
      });
      component.Loaded = true;
    }

    static Result Missing(Component component) {
      return new Result(-1, ResultSeverity.Critical, component.GetType().Name + " " + component.PrimaryKey + " not found");
    }

    internal static Result Load(Component component) {
      Dictionary<string, object> values;
      if (component.PrimaryKey == null || !Table(component.GetType()).TryGetValue(component.PrimaryKey, out values)) {
        return Missing(component);
      }
      Fill(component, component.PrimaryKey, values);
      return Result.Success;
    }

    /// <summary>
    /// An empty key takes the next whole number; a taken key gives 6011.
    /// </summary>
    internal static Result Add(Component component) {
      Dictionary<object, Dictionary<string, object>> table = Table(component.GetType());
      if (Component.IsEmptyValue(component.PrimaryKey)) {
        int next = table.Count;
        do {
          component.PrimaryKey = BindPath.ChangeType(++next, (component.PrimaryKey ?? next).GetType());
        } while (table.ContainsKey(component.PrimaryKey));
      }
      if (table.ContainsKey(component.PrimaryKey)) {
        return new Result(6011, ResultSeverity.Critical, component.GetType().Name + " " + component.PrimaryKey + " already exists");
      }
      Save(component);
      return Result.Success;
    }

    internal static Result Update(Component component) {
      if (!Table(component.GetType()).ContainsKey(component.PrimaryKey)) {
        return Missing(component);
      }
      Save(component);
      return Result.Success;
    }

    internal static Result Delete(Component component) {
      Table(component.GetType()).Remove(component.PrimaryKey);
      return Result.Success;
    }

    internal static IEnumerable<T> All<T>() where T : Component, new() {
      return Table(typeof(T)).Select(row => {
        T item = new T();
        Fill(item, row.Key, row.Value);
        return item;
      }).ToList();
    }
  }
}
