// Stand-in for the framework's host: runs the applets in an in-process ASP.NET application, one
// AppletWindow per opened applet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web.Events {
  public delegate Result ChildAppletCallback(params object[] values);
}

namespace Welririx.UI.Web {
  public static class Converter {
    public static string ResultToString(Result result) {
      return result.Message;
    }
  }

  public static class ServerApplication {
    static Host _host;

    public static IComponent NewComponent(string moniker, object user) {
      return (IComponent)Activator.CreateInstance(Type.GetType(moniker, true));
    }

    /// <summary>
    /// Runs body inside the ASP.NET application of siteRoot, created once per process; an
    /// exception inside comes back carrying the original's text.
    /// </summary>
    public static void Run(string siteRoot, CrossAppDomainDelegate body) {
      if (_host == null) {
        string bin = Directory.CreateDirectory(Path.Combine(siteRoot, "bin")).FullName;
        foreach (string file in Directory.GetFiles(siteRoot).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe"))) {
          File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
        }
        _host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", siteRoot);
      }
      string error = _host.Run(body);
      if (error != null) {
        throw new Exception(error);
      }
    }

    /// <summary>
    /// Opens an applet as a command button does: InitView with as many parameters as args, then
    /// the view page and InitialLoad.
    /// </summary>
    public static AppletWindow Open(string moniker, params object[] args) {
      return Open(moniker, args, null, null);
    }

    internal static AppletWindow Open(string moniker, object[] args, AppletWindow parent, MethodInfo callback) {
      AppletWindow window = new AppletWindow(Type.GetType(moniker, true), parent, callback);
      args = args ?? new object[0];
      MethodInfo init = window.Type.GetMethods().First(m => m.Name == "InitView" && m.GetParameters().Length == args.Length);
      Result r = window.Call(applet => (Result)init.Invoke(applet, args), false);
      if (r.IsSuccess && window.IsOpen && window.ViewPage != null) {
        window.Page = Process(window.ViewPage);
        window.Call(applet => applet.InitialLoad(), true);
      }
      if (parent != null) {
        parent.Child = window;
      }
      return window;
    }

    static System.Web.UI.Page Process(string viewPage) {
      HttpContext context = new HttpContext(new SimpleWorkerRequest(viewPage, "", new StringWriter()));
      HttpContext.Current = context;
      IHttpHandler page = (IHttpHandler)BuildManager.CreateInstanceFromVirtualPath("~/" + viewPage, typeof(System.Web.UI.Page));
      page.ProcessRequest(context);
      return (System.Web.UI.Page)page;
    }

    class Host : MarshalByRefObject {
      public string Run(CrossAppDomainDelegate body) {
        try {
          body();
          return null;
        } catch (Exception e) {
          return e.ToString();
        }
      }

      public override object InitializeLifetimeService() {
        return null;
      }
    }
  }

  /// <summary>
  /// An opened applet: its state bag, page, comp list and what the user sees.
  /// </summary>
  public class AppletWindow {
    internal readonly Dictionary<string, object> State = new Dictionary<string, object>();
    internal readonly ComponentList CompList = new ComponentList();
    internal readonly Type Type;
    internal readonly AppletWindow Parent;
    internal readonly MethodInfo Callback;
    internal string ViewPage;

    internal AppletWindow(Type type, AppletWindow parent, MethodInfo callback) {
      Type = type;
      Parent = parent;
      Callback = callback;
      IsOpen = true;
      Messages = new List<string>();
    }

    public System.Web.UI.Page Page { get; internal set; }
    public string Title { get; internal set; }
    public bool IsOpen { get; internal set; }
    public object ClosedWith { get; internal set; }
    public AppletWindow Child { get; internal set; }

    /// <summary>
    /// Every message box and every result that is not a plain success.
    /// </summary>
    public List<string> Messages { get; private set; }

    /// <summary>
    /// A click on a command bound to the rule: the enabled bound controls' values go to their
    /// components, then the rule runs.
    /// </summary>
    public Result Invoke(string rule, params object[] args) {
      MethodInfo method = Type.GetMethods().First(m => m.Name == rule && m.GetParameters().Length == args.Length);
      Result result = Call(applet => {
        Result r = Result.Success;
        foreach (Control c in All(Page)) {
          string path;
          IComponent component = Bound(CompList, c, out path);
          if (component != null && ((System.Web.UI.WebControls.WebControl)c).Enabled) {
            r += component.SetProperty(path, ValueOf(c));
          }
        }
        return r.HasFailed ? r : (Result)method.Invoke(applet, args);
      }, true);
      foreach (Grid grid in All(Page).OfType<Grid>()) {
        grid.State.EndClick();
      }
      return result;
    }

    /// <summary>
    /// Runs body on a fresh applet that has this window's state, then saves or clears the state.
    /// </summary>
    internal Result Call(Func<ChildVisualApplet, Result> body, bool retrieve) {
      ChildVisualApplet applet = (ChildVisualApplet)Activator.CreateInstance(Type);
      applet.Window = this;
      Result r;
      try {
        r = retrieve ? applet.RetrieveStateSettings() : Result.Success;
        if (r.IsSuccess) {
          r = body(applet);
        }
      } catch (Exception e) {
        ResultException inner = (e is TargetInvocationException ? e.InnerException : e) as ResultException;
        if (inner == null) {
          throw;
        }
        r = inner.Result;
      }
      if (IsOpen) {
        applet.SaveStateSettings();
      } else {
        applet.CleanUpStateSettings();
      }
      if (r.Severity != ResultSeverity.Success) {
        Messages.Add(Converter.ResultToString(r));
      }
      return r;
    }

    internal static IEnumerable<Control> All(Control root) {
      if (root == null) {
        yield break;
      }
      foreach (Control c in root.Controls) {
        yield return c;
        foreach (Control inner in All(c)) {
          yield return inner;
        }
      }
    }

    /// <summary>
    /// The comp list component that a bound control's "Id.Path" bind names, and the path.
    /// </summary>
    internal static IComponent Bound(ComponentList list, Control c, out string path) {
      IBinding binding = c as IBinding;
      int dot = binding == null || binding.Bind == null ? -1 : binding.Bind.IndexOf('.');
      path = dot < 0 ? null : binding.Bind.Substring(dot + 1);
      return dot < 0 ? null : list.GetByID(binding.Bind.Substring(0, dot));
    }

    /// <summary>
    /// A grid's state, else a text or list control's text (null when empty).
    /// </summary>
    internal static object ValueOf(Control c) {
      ITextControl text = c as ITextControl;
      return c is Grid ? ((Grid)c).State : text == null || text.Text == "" ? null : (object)text.Text;
    }
  }
}
