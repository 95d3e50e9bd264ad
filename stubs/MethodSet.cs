// Stand-in for the framework's reflection helpers.
using Welririx.Utility;

namespace Welririx.Core.Business.Metadata {
  public static class MethodSet {
    public static object GetObjectMemberValue(object target, string name) {
      return BindPath.Read(target, name);
    }

    public static void SetObjectProperty(object target, string name, object value) {
      BindPath.Write(target, name, value);
    }
  }
}
