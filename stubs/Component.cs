// Stand-in for the framework's business components: components by primary key, kept in the
// in-memory EntityStore.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welririx.Metadata.EntityFramework;
using Welririx.Utility;

namespace Welririx.Core.Business {
  public interface IComponent {
    string MonikerName { get; }
    object PrimaryKey { get; set; }
    object GetProperty(string bind);
    Result SetProperty(string bind, object value);
    Result Load();
    Result Add();
    Result Update();
    Result Delete();
  }

  public interface IComponentCollection : IComponent, IEnumerable<IComponent> {
    IComponent NewChild();
  }

  /// <summary>
  /// A record whose public properties are its fields.
  /// </summary>
  public abstract class Component : IComponent {
    internal bool Loaded;

    public string MonikerName {
      get { return Moniker.GetMonikerName(GetType()); }
    }

    public virtual object PrimaryKey { get; set; }

    public object GetProperty(string bind) {
      return BindPath.Read(this, bind);
    }

    public Result SetProperty(string bind, object value) {
      try {
        BindPath.Write(this, bind, value);
        return Result.Success;
      } catch (Exception e) {
        return new Result(-1, ResultSeverity.Critical, e.Message);
      }
    }

    public Result Load() {
      return EntityStore.Load(this);
    }

    /// <summary>
    /// Loads a component whose key is set and which is not loaded yet.
    /// </summary>
    internal void LoadOnce() {
      if (!Loaded && !IsEmptyValue(PrimaryKey)) {
        Load();
      }
    }

    public Result Add() {
      Result r = Validate();
      return r.HasFailed ? r : EntityStore.Add(this);
    }

    public Result Update() {
      Result r = Validate();
      return r.HasFailed ? r : EntityStore.Update(this);
    }

    public Result Delete() {
      return EntityStore.Delete(this);
    }

    /// <summary>
    /// The component type's own rule, checked before it is added or updated.
    /// </summary>
    protected virtual Result Validate() {
      return Result.Success;
    }

    /// <summary>
    /// Components of one type are equal when their keys are.
    /// </summary>
    public override bool Equals(object obj) {
      Component other = obj as Component;
      return other != null && other.GetType() == GetType() && Equals(other.PrimaryKey, PrimaryKey);
    }

    public override int GetHashCode() {
      return PrimaryKey == null ? 0 : PrimaryKey.GetHashCode();
    }

    /// <summary>
    /// Null, DBNull, empty or blank text, and numeric zero.
    /// </summary>
    public static bool IsEmptyValue(object value) {
      if (value == null || value is DBNull || value is string) {
        return String.IsNullOrWhiteSpace(value as string);
      }
      TypeCode code = Convert.GetTypeCode(value);
      return code >= TypeCode.SByte && code <= TypeCode.Decimal && Convert.ToDecimal(value) == 0;
    }
  }

  /// <summary>
  /// The stored components of type T whose values match the filters set through SetProperty.
  /// </summary>
  public class ComponentCollection<T> : IComponentCollection where T : Component, new() {
    readonly Dictionary<string, object> _filters = new Dictionary<string, object>();
    readonly List<IComponent> _items = new List<IComponent>();

    public string MonikerName {
      get { return Moniker.GetMonikerName(GetType()); }
    }

    public object PrimaryKey { get; set; }

    public object GetProperty(string bind) {
      object value;
      _filters.TryGetValue(bind, out value);
      return value;
    }

    public Result SetProperty(string bind, object value) {
      _filters[bind] = value;
      return Result.Success;
    }

    public Result Load() {
      _items.Clear();
      _items.AddRange(EntityStore.All<T>().Where(item => _filters.All(f => Matches(item.GetProperty(f.Key), f.Value))));
      return Result.Success;
    }

    static bool Matches(object actual, object wanted) {
      actual = actual is IComponent ? ((IComponent)actual).PrimaryKey : actual;
      wanted = wanted is IComponent ? ((IComponent)wanted).PrimaryKey : wanted;
      return actual == null ? wanted == null : actual.Equals(BindPath.ChangeType(wanted, actual.GetType()));
    }

    /// <summary>
    /// A blank T that carries the filter values.
    /// </summary>
    public IComponent NewChild() {
      T child = new T();
      foreach (KeyValuePair<string, object> filter in _filters) {
        child.SetProperty(filter.Key, filter.Value);
      }
      return child;
    }

    public Result Add() { throw new NotSupportedException(); }
    public Result Update() { throw new NotSupportedException(); }
    public Result Delete() { throw new NotSupportedException(); }

    public IEnumerator<IComponent> GetEnumerator() {
      return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }
  }

  public static class Moniker {
    /// <summary>
    /// "FullName, AssemblyName", resolved with Type.GetType.
    /// </summary>
    public static string GetMonikerName(Type type) {
      return type.FullName + ", " + type.Assembly.GetName().Name;
    }
  }

  /// <summary>
  /// The components an applet's page binds to, by id ("Road_0").
  /// </summary>
  public class ComponentList {
    readonly Dictionary<string, IComponent> _items = new Dictionary<string, IComponent>();

    public void Add(string id, IComponent component) {
      _items[id] = component;
    }

    public IComponent GetByID(string id) {
      IComponent component;
      _items.TryGetValue(id, out component);
      return component;
    }
  }
}
