// Stand-in for the framework's bind-path reader, shared by Component and Grid.
using System;
using System.Globalization;
using System.Reflection;
using Welririx.Core.Business;

namespace Welririx.Utility {
  /// <summary>
  /// Reads and writes dotted property paths such as "Road.Name", converting written values.
  /// </summary>
  public static class BindPath {
    /// <summary>
    /// The value at the bind, or null when the bind is empty or a step on the way is null. A
    /// component read from is loaded first when its key is set.
    /// </summary>
    public static object Read(object target, string bind) {
      if (String.IsNullOrEmpty(bind)) {
        return null;
      }
      if (target is Component) {
        ((Component)target).LoadOnce();
      }
      PropertyInfo property;
      object owner = Owner(target, bind, out property);
      return owner == null ? null : property.GetValue(owner);
    }

    /// <summary>
    /// Sets the value at the bind, converted to the property's type (to the current value's type
    /// for a property declared object).
    /// </summary>
    public static void Write(object target, string bind, object value) {
      PropertyInfo property;
      object owner = Owner(target, bind, out property);
      object current = property.GetValue(owner);
      Type type = property.PropertyType == typeof(object) && current != null ? current.GetType() : property.PropertyType;
      property.SetValue(owner, ChangeType(value, type));
    }

    /// <summary>
    /// Empty text and null give null or the default of a value type; a key given for a component
    /// type gives a component with that key.
    /// </summary>
    public static object ChangeType(object value, Type type) {
      Type inner = Nullable.GetUnderlyingType(type) ?? type;
      if (value == null || value is DBNull || "".Equals(value)) {
        return inner == type && type.IsValueType ? Activator.CreateInstance(type) : null;
      }
      if (type.IsInstanceOfType(value)) {
        return value;
      }
      if (typeof(Component).IsAssignableFrom(inner)) {
        Component component = (Component)Activator.CreateInstance(inner);
        Write(component, "PrimaryKey", value);
        return component;
      }
      if (inner.IsEnum) {
        return Enum.Parse(inner, value.ToString(), true);
      }
      return Convert.ChangeType(value, inner, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Walks to the object that holds the bind's last property; a component walked into is
    /// loaded first when its key is set.
    /// </summary>
    static object Owner(object target, string bind, out PropertyInfo property) {
      string[] parts = bind.Split('.');
      property = null;
      for (int i = 0; i < parts.Length && target != null; i++) {
        if (i > 0 && target is Component) {
          ((Component)target).LoadOnce();
        }
        property = target.GetType().GetProperty(parts[i]);
        if (property == null) {
          throw new MissingMemberException(target.GetType().Name, parts[i]);
        }
        if (i < parts.Length - 1) {
          target = property.GetValue(target);
        }
      }
      return target;
    }
  }
}
