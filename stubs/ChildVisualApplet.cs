// Stand-in for the framework's applet base: the screen controller that the host (AppletWindow)
// creates afresh for every call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Business.Metadata;
using Welririx.UI.Web.Events;
using Welririx.Utility;

namespace Welririx.UI.Web.Controls {
  public abstract class ChildVisualApplet {
    internal AppletWindow Window;

    public virtual Result InitView() {
      return Result.Success;
    }

    public virtual Result InitView(object value) {
      return Result.Success;
    }

    /// <summary>
    /// Fills each bound control from its comp list component.
    /// </summary>
    protected internal virtual Result InitialLoad() {
      Result r = Result.Success;
      foreach (Control c in AppletWindow.All(Page)) {
        string path;
        IComponent component = AppletWindow.Bound(CompList, c, out path);
        if (component != null) {
          r += SetValue(c, component.GetProperty(path));
        }
      }
      return r;
    }

    public virtual Result DefaultSaveRule() {
      return Result.Success;
    }

    public virtual Result DefaultCloseRule() {
      return CloseView();
    }

    protected internal virtual void SaveStateSettings() {
    }

    protected internal virtual Result RetrieveStateSettings() {
      return Result.Success;
    }

    protected internal virtual void CleanUpStateSettings() {
    }

    protected void SaveStateValue(string key, object value) {
      Window.State[key] = value;
    }

    protected object GetStateValue(string key) {
      object value;
      Window.State.TryGetValue(key, out value);
      return value;
    }

    protected T GetStateValue<T>(string key) {
      object value = GetStateValue(key);
      return value is T ? (T)value : default(T);
    }

    protected void ClearStateValue(string key) {
      Window.State.Remove(key);
    }

    protected Result OpenModalWindow(string viewPage, int width, int height, string title) {
      Window.ViewPage = viewPage;
      Window.Title = title;
      return Result.Success;
    }

    protected Result CloseView() {
      Window.IsOpen = false;
      return Result.Success;
    }

    /// <summary>
    /// Closes the window, then hands the value to the parent's callback.
    /// </summary>
    protected Result CloseModalView(object value) {
      CloseView();
      Window.ClosedWith = value;
      if (Window.Callback != null) {
        Window.Parent.Call(parent => (Result)Window.Callback.Invoke(parent, new object[] { new object[] { value } }), true);
      }
      return Result.Success;
    }

    protected Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type) {
      Window.Messages.Add(message);
      return Result.Success;
    }

    protected Result CallChildApplet(string moniker, ChildAppletCallback callback, params object[] args) {
      ServerApplication.Open(moniker, args, Window, callback == null ? null : callback.Method);
      return Result.Success;
    }

    protected IComponent NewComponent(string moniker) {
      return ServerApplication.NewComponent(moniker, CurrentUser);
    }

    protected ComponentList CompList {
      get { return Window.CompList; }
    }

    protected string CurrentUser {
      get { return Environment.UserName; }
    }

    protected System.Web.UI.Page Page {
      get { return Window.Page; }
    }

    protected string PagePath {
      get { return Window.ViewPage; }
    }

    /// <summary>
    /// The control of that ID or UniqueID anywhere on the page.
    /// </summary>
    protected Control FindControl(string name) {
      return AppletWindow.All(Page).FirstOrDefault(c => c.ID == name || c.UniqueID == name);
    }

    protected T FindControl<T>(string name) where T : Control {
      return FindControl(name) as T;
    }

    Control FindControlContaining(string id) {
      return AppletWindow.All(Page).FirstOrDefault(c => c.ID == id)
        ?? AppletWindow.All(Page).FirstOrDefault(c => c.UniqueID != null && c.UniqueID.Contains(id));
    }

    protected string GetDecoratedName(string id) {
      Control c = FindControl(id);
      return c == null ? id : c.UniqueID;
    }

    protected object GetControlValContaining(string id) {
      return AppletWindow.ValueOf(FindControlContaining(id));
    }

    protected T GetControlValContaining<T>(string id) {
      return (T)BindPath.ChangeType(GetControlValContaining(id), typeof(T));
    }

    protected Result SetControlValueContaining(string id, object value) {
      return SetValue(FindControlContaining(id), value);
    }

    protected Result SetControlValue(string name, object value) {
      return SetValue(FindControl(name), value);
    }

    static Result SetValue(Control c, object value) {
      ITextControl text = c as ITextControl;
      if (text == null) {
        return new Result(-1, ResultSeverity.Critical, "No control with a value: " + (c == null ? "missing" : c.ID));
      }
      text.Text = Convert.ToString(value, CultureInfo.InvariantCulture);
      return Result.Success;
    }

    protected Result SetControlAttribute(string name, string attribute, object value) {
      Control c = FindControl(name);
      if (c == null) {
        return new Result(-1, ResultSeverity.Critical, "No control " + name);
      }
      try {
        MethodSet.SetObjectProperty(c, attribute, value);
        return Result.Success;
      } catch (Exception e) {
        return new Result(-1, ResultSeverity.Critical, e.Message);
      }
    }

    protected Result EnableControl(string name, bool enable) {
      return SetControlAttribute(name, "Enabled", enable);
    }

    /// <summary>
    /// False, with a message naming each, when an enabled required text box is empty.
    /// </summary>
    protected bool ValidatePageControls() {
      bool valid = true;
      foreach (TextBox box in AppletWindow.All(Page).OfType<TextBox>()) {
        if (box.Enabled && box.Required && AppletWindow.ValueOf(box) == null) {
          Window.Messages.Add(box.ID + " is required.");
          valid = false;
        }
      }
      return valid;
    }

    /// <summary>
    /// The string of the resources named after the applet's type, or else after a base type.
    /// </summary>
    protected string LoadLocalString(string key, params object[] args) {
      return LoadLocalString(key, GetType(), args);
    }

    protected string LoadLocalString(string key, Type type, params object[] args) {
      for (Type t = type; t != null; t = t.BaseType) {
        string text = t.Assembly.GetManifestResourceInfo(t.FullName + ".resources") == null ? null : new ResourceManager(t).GetString(key);
        if (text != null) {
          return String.Format(text, args);
        }
      }
      throw new MissingManifestResourceException(key);
    }
  }
}
