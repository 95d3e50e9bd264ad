using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Welririx.Core.Business;
using Welririx.Core.Business.Metadata;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System.Web.UI;
using Welririx.Metadata.EntityFramework;

namespace Welririx.Core {

  /// <summary>
  /// 
  /// <para>
  /// The applet will allow the users to update various fields on
  /// the components that they have selected.
  /// </para>
  /// 
  /// <para>
  /// Steps to create the applet
  /// <list type="number">
  /// <item><description>Create applet code behind</description></item>
  ///   <list type="number">
  ///   <item>Code the abstract properties</item>
  ///   <item>If there are additional properties or state values that need to be saved
  ///   they can be declared here</item>
  ///   <item>Override InitializeForm() to prepare the form before the bindings are gathered</item>
  ///   </list>
  /// 
  /// <item><description>Create applet HTML</description></item>
  ///   <list type="number">
  ///   <item>Create the controls and determine the button commands</item>
  ///   
  ///   <description>There are a couple of commands that have extra
  ///   applicability here that don't get mentioned anywhere else</description>
  ///   <list type="number">
  ///   <item>Bulk Update Specific
  ///     <list type="number">
  ///     <item>cmdSearchSelected - 
  ///       This command works for groupboxes whose records are found by searching
  ///       on the fields of the given groupbox. The groupbox is set up with the
  ///       EnableControl overload that takes the parent bind, the search id and the
  ///       action id; the resulting SearchInfo variable holds the items being searched on.
  ///       If you have multiple search groupboxes that only have one child similar to
  ///       them (child applets), the search would be confined to the children records.
  ///       To get around this you can use the parentOnChild parameter to help specify that
  ///       the given child component actually needs to come before the breadcrumb, which
  ///       will start the search at the parent.
  ///     </item>
  ///     </list>
  ///   </item>
  ///   <item>Grid Navigation</item>
  ///   <item>Bulk Update Standard
  ///     <list type="number">
  ///     <item>cmdShowMessageBox</item>
  ///     <item>cmdClose</item>
  ///     <item>cmdSaveClose</item>
  ///     <item>cmdPopupAddress</item>
  ///     <item>cmdClearForm</item>
  ///     </list>
  ///   </item>
  ///   </list>
  ///   </list>
  /// <item><description>The rest of the properties are self explanatory</description></item>
  /// </list>
  /// </para>
  /// 
  /// </summary>
  public abstract class BulkUpdateApplet : ChildVisualApplet {

    /// <summary>
    /// Keyed by control ID; holds each bound control's bind and its original Required flag,
    /// captured before the control is forced to not required.
    /// </summary>
    IDictionary<string, ControlInfo> _ctrlInfo = new Dictionary<string, ControlInfo>();

    /// <summary>
    /// IDs of controls whose binds are copied to every selected record; EnableControl(id) adds to
    /// it and DisableControl(id) removes from it.
    /// </summary>
    IList<string> _applicableIds = new List<string>();

    /// <summary>
    /// This dictionary will contain the controlID as the index with the value
    /// being the control IDs that are within this group.
    /// </summary>
    IDictionary<string, IList<string>> _controlStructure = new Dictionary<string, IList<string>>();

    /// <summary>
    /// Primary keys of the selected records, each loaded into a fresh component at save time.
    /// </summary>
    ArrayList _selectedItems = new ArrayList();

    /// <summary>
    /// Keyed by the action control ID; one entry per searched groupbox set up through the
    /// EnableControl overloads.
    /// </summary>
    IDictionary<string, SearchInfo> _search = new Dictionary<string, SearchInfo>();

    /// <summary>
    /// Gets the relative view page if normal view page is used
    /// </summary>
    /// <value>The path to the view page</value>
    protected abstract string ViewPage { get; }

    /// <summary>
    /// Gets the type of component we will use to do bulk updates
    /// </summary>
    /// <value>The type of the comp.</value>
    protected abstract Type ComponentType { get; }

    /// <summary>
    /// Gets the ID of the component we will use to do bulk updates
    /// </summary>
    /// <value>The comp list ID.</value>
    protected abstract string CompListID { get; }

    /// <summary>
    /// Gets the height.
    /// </summary>
    /// <value>The height.</value>
    protected abstract int Height { get; }

    /// <summary>
    /// Gets the width.
    /// </summary>
    /// <value>The width.</value>
    protected abstract int Width { get; }

    /// <summary>
    /// Gets the title.
    /// </summary>
    /// <value>The title.</value>
    protected abstract string Title { get; }

    /// <summary>
    /// The five state keys must match those in RetrieveStateSettings and CleanUpStateSettings, or
    /// the page loses them between requests.
    /// </summary>
    protected override void SaveStateSettings() {
      SaveStateValue("_binds", _ctrlInfo);
      SaveStateValue("_controlStructure", _controlStructure);
      SaveStateValue("_applicableIds", _applicableIds);
      SaveStateValue("_selectedItems", _selectedItems);
      SaveStateValue("_search", _search);
      base.SaveStateSettings();
    }

    /// <summary>
    /// Each cast uses "as", so a missing or mistyped state value leaves the field null rather than
    /// throwing here.
    /// </summary>
    protected override Result RetrieveStateSettings() {
      _ctrlInfo = GetStateValue("_binds") as IDictionary<string, ControlInfo>;
      _controlStructure = GetStateValue("_controlStructure") as IDictionary<string, IList<string>>;
      _applicableIds = GetStateValue("_applicableIds") as IList<string>;
      _selectedItems = GetStateValue("_selectedItems") as ArrayList;
      _search = GetStateValue("_search") as IDictionary<string, SearchInfo>;

      return base.RetrieveStateSettings();
    }

    protected override void CleanUpStateSettings() {
      ClearStateValue("_binds");
      ClearStateValue("_controlStructure");
      ClearStateValue("_applicableIds");
      ClearStateValue("_selectedItems");
      ClearStateValue("_search");
      base.CleanUpStateSettings();
    }

    /// <summary>
    /// <para>
    /// If you use this feature, the bulk update errors are assumed to be in the tree list
    /// pattern where there are grouping errors and then there are errors
    /// within each grouping. Therefore you need to make a new column with an empty
    /// IList.
    /// </para>
    /// 
    /// </summary>
    protected virtual bool UseResultWindow {
      get { return false; }
    }

    /// <summary>
    /// <para>
    /// Moniker of GenericBulkUpdateResultApplet or another applet
    /// that extends BulkUpdateResultApplet.
    /// </para>
    /// </summary>
    protected virtual string ResultWindowAppletMoniker {
      get {
        throw new NotImplementedException("ResultWindowApplet needs to be implemented when UseResultWindow is true.");
      }
    }

    /// <summary>
    /// Initializes the view.
    /// </summary>
    public override Result InitView() {
      throw new NotSupportedException("A list of items needs to be passed to InitView");
    }

    /// <summary>
    /// Initializes the view.
    /// </summary>
    public override Result InitView(object list) {
      // The window is opened before the argument is checked, so a bad argument still opens it but
      // returns a critical result.
      Result r = OpenModalWindow(ViewPage, Width, Height, Title);

      // The items are copied so the selection survives in state after the caller's enumerable is
      // gone; an empty enumerable gives zero selected items.
      if (list is IEnumerable) {
        // first convert the list to an arraylist
        _selectedItems = new ArrayList();
        foreach (object o in (IEnumerable)list) {
          _selectedItems.Add(o);
        }
      } else if (list is IEnumerator) {
        _selectedItems = new ArrayList();
        while (((IEnumerator)list).MoveNext()) {
          _selectedItems.Add(((IEnumerator)list).Current);
        }
      } else {
        r = new Result(0, ResultSeverity.Critical, "Parameter needs to be an IEnumerable");
      }

      return r;
    }

    /// <summary>
    /// Does the initial load and adds the comp of type ComponentType to the
    /// comp list.
    /// </summary>
    protected override Result InitialLoad() {
      // InitializeForm runs first so the form is ready before bindings are gathered; on failure
      // nothing is added to the comp list.
      Result r = InitializeForm();

      if (r.IsSuccess) {
        string compMonikerName = Moniker.GetMonikerName(ComponentType);
        IComponent comp = ServerApplication.NewComponent(compMonikerName, this.CurrentUser);
        // The blank component under CompListID takes the values the user enters and becomes the
        // original that is copied to each record.
        this.CompList.Add(CompListID, comp);

        r += base.InitialLoad();

        // Gathering runs after the base load, and every bound control found is disabled and made
        // not required until it is enabled.
        IList<string> controlIds = GatherControlInfo(Page.Controls);

        // The page path key lets the whole page be treated as one group in EnableDisableControl.
        _controlStructure.Add(PagePath, controlIds);
      }

      return r;
    }

    protected virtual Result InitializeForm() {
      return Result.Success;
    }

    /// <summary>
    /// Gets the number of selected items.
    /// </summary>
    /// <value>The number of selected items.</value>
    protected int NumberOfSelectedItems {
      get { return _selectedItems.Count; }
    }

    /// <summary>
    /// Gathers the control info.
    /// </summary>
    /// <param name="controls">The controls.</param>
    IList<string> GatherControlInfo(ControlCollection controls) {
      IList<string> returnList = new List<string>();

      // Bound controls are leaves: their children are not searched. Unbound containers are
      // searched, and their IDs are recorded only when they have one.
      foreach (Control c in controls) {

        if (c is IBinding) {
          IBinding ctrl = c as IBinding;

          // Controls without an ID or a bind are ignored, so they cannot be enabled through this
          // applet.
          if (!String.IsNullOrEmpty(c.ID) && !String.IsNullOrEmpty(ctrl.Bind)) {
            returnList.Add(c.ID);

            ControlInfo info = new ControlInfo();
            info.Bind = ctrl.Bind;
            info.ID = c.ID;
            // Assumes every bound control has a bool Required member; the cast throws otherwise.
            info.Required = (bool)MethodSet.GetObjectMemberValue(c, "Required");
            MethodSet.SetObjectProperty(c, "Required", false);
            MethodSet.SetObjectProperty(c, "Enabled", false);
            // Dictionary.Add throws if two bound controls share an ID across containers.
            _ctrlInfo.Add(c.ID, info);
          }
        } else if (c.HasControls()) {
          IList<string> idsWithinGroup = GatherControlInfo(c.Controls);
          if (!String.IsNullOrEmpty(c.ID)) {
            // Nested groups are recorded both here and in the parent's list only through their own
            // leaf IDs; a group's list holds only its direct bound controls.
            _controlStructure.Add(c.ID, idsWithinGroup);
          }
        }
      }

      return returnList;
    }


    #region IBulkUpdate Members

    /// <summary>
    /// Changes the action.
    /// </summary>
    /// <param name="addUpdateID">The update controlId.</param>
    /// <param name="searchID">The search controlId.</param>
    /// <param name="actionID">The action controlId.</param>
    public Result ChangeAction(string addUpdateID, string searchID, string actionID) {

      // Unknown action IDs are ignored and still return success.
      if (_search.ContainsKey(actionID)) {
        object o = GetControlValContaining(actionID);

        SearchInfo info = _search[actionID];
        // The control value must be the name of a BulkUpdateAction member; anything else makes
        // Enum.Parse throw.
        info.Action = (BulkUpdateAction)Enum.Parse(typeof(BulkUpdateAction), o.ToString());

        // None disables the search fields; Clear and Set enable them. Only Set enables the expire
        // control.
        switch (info.Action) {
          case BulkUpdateAction.None:
            EnableDisableControl(searchID, false, info.SearchIds);
            if (!String.IsNullOrEmpty(info.ExpireId)) {
              EnableControl(GetDecoratedName(info.ExpireId), false);
            }
            break;
          case BulkUpdateAction.Clear:
            EnableDisableControl(searchID, true, info.SearchIds);
            if (!String.IsNullOrEmpty(info.ExpireId)) {
              EnableControl(GetDecoratedName(info.ExpireId), false);
            }
            break;
          case BulkUpdateAction.Set:
            EnableDisableControl(searchID, true, info.SearchIds);
            if (!String.IsNullOrEmpty(info.ExpireId)) {
              EnableControl(GetDecoratedName(info.ExpireId), true);
            }
            break;
        }

        // SearchInfo is a struct, so the changed copy must be written back or the action is lost.
        _search[actionID] = info;
        AfterChangeAction(actionID, info.Action);
      }

      return Result.Success;
    }

    /// <summary>
    /// Enables the control.
    /// </summary>
    /// <param name="id">The control id.</param>
    public Result EnableControl(string id) {
      // Enables every bound control inside the group, or the control itself, and adds each one to
      // the main applicable list.
      EnableDisableControl(id, true, _applicableIds);

      AfterEnableControl(id);

      return Result.Success;
    }

    /// <summary>
    /// Disables the control.
    /// </summary>
    /// <param name="id">The control id.</param>
    public Result DisableControl(string id) {
      EnableDisableControl(id, false, _applicableIds);

      AfterDisableControl(id);

      return Result.Success;
    }

    /// <summary>
    /// This method does the setup for the groupboxes that are going to be
    /// updated but not as part of the main applicableIds (the main ids that
    /// all components are updated with).
    /// </summary>
    /// <param name="id">controlID so we can gather the ids within the group</param>
    /// <param name="parentBind">The bind used to call the parent component.
    /// Example: HighwayEvent_0.HighwayEvent.HighwayEvents.Highway_0:
    /// Highway_0.Highway.Lanes.HLLane_0:
    /// HLLane_0.HLLane.Sweepings.HLSweeping_0:
    /// HLSweeping_0.HLSweeping.Sweeping:
    /// Sweeping</param>
    /// <param name="searchID">The control ID for the search fields in the groupbox</param>
    /// <param name="actionID">The control ID of the actions</param>
    public Result EnableControl(string id, string parentBind, string searchID, string actionID) {
      return EnableControl(id, parentBind, searchID, actionID, String.Empty);
    }

    /// <summary>
    /// This method does the setup for the groupboxes that are going to be
    /// updated but not as part of the main applicableIds (the main ids that
    /// all components are updated with).
    /// </summary>
    /// <param name="id">controlID so we can gather the ids within the group</param>
    /// <param name="parentBind">The bind used to call the parent component.
    /// Example: HighwayEvent_0.HighwayEvent.HighwayEvents.Highway_0:
    /// Highway_0.Highway.Lanes.HLLane_0:
    /// HLLane_0.HLLane.Sweepings.HLSweeping_0:
    /// HLSweeping_0.HLSweeping.Sweeping:
    /// Sweeping</param>
    /// <param name="searchID">The control ID for the search fields in the groupbox</param>
    /// <param name="actionID">The control ID of the actions</param>
    /// <param name="parentOnChild">sends the applicable ids with a SqlMusthave so
    /// it will always return true for the underlying child with the parent assocation
    /// </param>
    public Result EnableControl(string id, string parentBind, string searchID, string actionID, string parentOnChild) {
      return EnableControl(id, parentBind, searchID, actionID, parentOnChild, String.Empty);
    }

    /// <summary>
    /// This method does the setup for the groupboxes that are going to be
    /// updated but not as part of the main applicableIds (the main ids that
    /// all components are updated with).
    /// </summary>
    /// <param name="id">controlID so we can gather the ids within the group</param>
    /// <param name="parentBind">The bind used to call the parent component.
    /// Example: HighwayEvent_0.HighwayEvent.HighwayEvents.Highway_0:
    /// Highway_0.Highway.Lanes.HLLane_0:
    /// HLLane_0.HLLane.Sweepings.HLSweeping_0:
    /// HLSweeping_0.HLSweeping.Sweeping:
    /// Sweeping</param>
    /// <param name="searchID">The control ID for the search fields in the groupbox</param>
    /// <param name="actionID">The control ID of the actions</param>
    /// <param name="parentOnChild">sends the applicable ids with a SqlMusthave so
    /// it will always return true for the underlying child with the parent assocation
    /// </param>
    /// <param name="expireID">if the control needs an expire option inside it.
    /// Its value is read as a date.</param>
    public Result EnableControl(string id, string parentBind, string searchID, string actionID, string parentOnChild, string expireID) {
      // Starts with action None, so the group does nothing until ChangeAction picks an action.
      Result r = Result.Success;

      SearchInfo info = new SearchInfo();
      info.ParentBind = parentBind;
      info.Action = BulkUpdateAction.None;
      info.ParentOnChild = parentOnChild;

      info.ApplicableIds = new List<string>();
      info.SearchIds = new List<string>();
      if (!String.IsNullOrEmpty(expireID)) {
        info.ExpireId = expireID;
        // The expire control is kept out of the applicable IDs so its date is not copied as a
        // field value.
        EnableDisableControl(id, true, info.ApplicableIds, new List<string>() { expireID });
      } else {
        EnableDisableControl(id, true, info.ApplicableIds);
      }

      r = EnableControl(GetDecoratedName(actionID), true);

      // Calling this again with the same action ID still enables the controls but keeps the first
      // SearchInfo, so the new lists are discarded.
      if (!_search.ContainsKey(actionID)) {
        _search.Add(actionID, info);
      }

      AfterEnableControl(id);

      return r;
    }

    protected virtual void AfterEnableControl(string controlID) {
    }

    protected virtual void AfterDisableControl(string controlID) {
    }

    /// <summary>
    /// This disables the controls inside the given id.
    /// Reverse the EnableControl.
    /// (They don't get reset into the user specified mode)
    /// </summary>
    /// <param name="id"></param>
    /// <param name="parentBind"></param>
    /// <param name="searchID"></param>
    /// <param name="actionID"></param>
    public Result DisableControl(string id, string parentBind, string searchID, string actionID) {
      // Throws KeyNotFoundException if the action ID was never enabled.
      EnableDisableControl(id, false, _search[actionID].ApplicableIds);
      // Search fields are removed from ApplicableIds rather than SearchIds, so SearchIds stays as
      // it was until the entry is removed below.
      EnableDisableControl(searchID, false, _search[actionID].ApplicableIds);

      string expireID = _search[actionID].ExpireId;
      if (!String.IsNullOrEmpty(expireID)) {
        EnableControl(GetDecoratedName(expireID), false);
      }

      EnableControl(GetDecoratedName(actionID), false);

      _search.Remove(actionID);

      AfterDisableControl(id);

      // Resets the action control to "Add" after the entry is dropped.
      return SetControlValueContaining(actionID, "Add");
    }

    protected virtual void AfterChangeAction(string actionID, BulkUpdateAction action) { }

    protected virtual Result AfterUpdate(int numCompsUpdated, IList<BulkUpdateError> errors) { return Result.Success; }

    protected virtual Result BeforeUpdate(IComponent original, IList<IComponent> list, IList<string> applicableBinds) { return Result.Success; }

    protected virtual Result BeforeUpdateWithAction(IComponent original, IEnumerable list, string parentBind, ICollection<string> applicableBinds, IDictionary<string, string> criteria, BulkUpdateAction action) { return Result.Success; }
    #endregion

    /// <summary>
    /// Adds or removes a search field for a group; duplicates are not added. Throws if the group
    /// was not enabled.
    /// </summary>
    protected void ModifySearchCriteria(string actionID, string ctrlID, bool add) {

      if (_search.ContainsKey(actionID)) {
        SearchInfo info = _search[actionID];
        if (add) {
          if (!info.SearchIds.Contains(ctrlID))
            info.SearchIds.Add(ctrlID);
        } else {
          if (info.SearchIds.Contains(ctrlID))
            info.SearchIds.Remove(ctrlID);
        }
      } else {
        throw new ArgumentException("The given action id is invalid");
      }
    }

    protected void ModifyAddUpdate(string actionID, string ctrlID, bool add) {

      if (_search.ContainsKey(actionID)) {

        SearchInfo info = _search[actionID];
        if (add) {
          // Unlike ModifySearchCriteria, Add does not check for duplicates, so a repeated ID is
          // listed twice.
          info.ApplicableIds.Add(ctrlID);
        } else {
          info.ApplicableIds.Remove(ctrlID);
        }
      } else {
        throw new ArgumentException("The given action id is invalid");
      }
    }


    /// <summary>
    /// Enables/Disables a control and setups up the Bind so that if the user
    /// decides to choose an option from the grid it will be applied to each 
    /// applicable component.
    /// </summary>
    /// <param name="id">Control ID of the control you want</param>
    /// <param name="enable">Enable/Disable it?</param>
    /// <param name="listToUpdate">The list of ids that gets the control added or removed</param>
    private void EnableDisableControl(string id, bool enable, IList<string> listToUpdate) {
      EnableDisableControl(id, enable, listToUpdate, null);
    }

    /// <summary>
    /// Done so that we can exclude children that are parent only.
    /// If we have two searchBoxes and the children is the only record in each
    /// you don't need to filter on it at all because its association will always be
    /// true. Therefore we can exclude it with this
    /// </summary>
    private void EnableDisableControl(string id, bool enable, IList<string> listToUpdate, IList<string> exclude) {
      Result r = Result.Success;
      if (_controlStructure.ContainsKey(id)) {
        foreach (string control in _controlStructure[id]) {

          // Excluded controls keep their current enabled state, values and list membership.
          if (exclude == null || !exclude.Contains(control)) {

            bool required = false;
            if (enable) {
              if (!listToUpdate.Contains(control))
                listToUpdate.Add(control);
              // On enable, the control's original Required flag is restored; on disable it is
              // always cleared to false.
              required = _ctrlInfo[control].Required;
            } else if (listToUpdate.Contains(control)) {
              listToUpdate.Remove(control);
            }

            r += EnableControl(GetDecoratedName(control), enable);
            r += SetControlAttribute(GetDecoratedName(control), "Required", required);

            if (!enable) {
              // Disabling also clears the value so a stale entry cannot be applied.
              r += SetControlValue(GetDecoratedName(control), null);
            }
          }
        }
      } else {
        bool required = false;
        if (enable) {
          if (!listToUpdate.Contains(id))
            listToUpdate.Add(id);
          // Throws KeyNotFoundException if the id is neither a group nor a gathered bound control.
          required = _ctrlInfo[id].Required;
        } else if (listToUpdate.Contains(id)) {
          listToUpdate.Remove(id);
        }

        r += EnableControl(GetDecoratedName(id), enable);
        r += SetControlAttribute(GetDecoratedName(id), "Required", required);
        if (!enable) {
          r += SetControlValue(GetDecoratedName(id), null);
        }
      }

      // All control changes are attempted first; any failure is then raised as a single exception.
      if (r.HasFailed) {
        throw new ResultException(r);
      }
    }

    protected IList<IComponent> GetItemsToUpdate() {
      IList<IComponent> comps = new List<IComponent>();

      Result r = Result.Success;
      string componentMonikerName = Moniker.GetMonikerName(ComponentType);

      // Records are loaded one at a time, and the first failed load aborts the whole save before
      // anything is changed.
      foreach (object o in _selectedItems) {
        IComponent comp = ServerApplication.NewComponent(componentMonikerName, this.CurrentUser);
        comp.PrimaryKey = o;

        r += comp.Load();

        if (r.HasFailed) {
          throw new ResultException(r);
        }
        comps.Add(comp);
      }

      return comps;
    }

    protected IList<string> GetMainApplicableBinds() {
      return GetBinds(_applicableIds, false);
    }

    protected IList<string> GetTabApplicableBinds(SearchInfo search) {
      return GetBinds(search.ApplicableIds, true);
    }

    private IList<string> GetBinds(IList<string> controlIds, bool stripAllComponents) {
      IList<string> returnList = new List<string>();

      string bind;
      foreach (string id in controlIds) {
        bind = _ctrlInfo[id].Bind;
        // Main binds lose their leading component only when it is CompListID; group binds always
        // lose it. "Comp.Field.Sub" becomes "Field.Sub".
        if (stripAllComponents || bind.StartsWith(CompListID + ".")) {
          bind = StripComponentFromBind(bind);
        }
        returnList.Add(bind);
      }

      return returnList;
    }

    /// <summary>
    /// Does the updating and displays the results
    /// </summary>
    private Result Save(out IList<BulkUpdateError> errors) {
      errors = new List<BulkUpdateError>();

      IComponent original = CompList.GetByID(CompListID);
      IList<IComponent> list = GetItemsToUpdate();
      IList<string> outer = GetMainApplicableBinds();
      Result r = Result.Success;
      int itemsUpdatedCount = 0;

      // A failing BeforeUpdate stops the save before any record is changed.
      r += BeforeUpdate(original, list, outer);
      if (r.HasFailed) {
        throw new ResultException(r);
      }

      r += Update(original, list, outer, errors, ref itemsUpdatedCount);

      if (_search.Count > 0) {

        foreach (string key in _search.Keys) {

          // variables we are going to use for easier coding reference.
          SearchInfo info = _search[key];
          IDictionary<string, string> criteria = GetSearchCriteria(key);
          // The source component for a group is taken from the first part of its first applicable
          // bind, so a group with no applicable IDs throws here.
          IComponent groupOriginal = GetComponent(_ctrlInfo[info.ApplicableIds[0]].Bind);

          // A failing BeforeUpdateWithAction stops the save before this group is changed.
          r += BeforeUpdateWithAction(groupOriginal, list, info.ParentBind, GetTabApplicableBinds(info), criteria, info.Action);
          if (r.HasFailed) {
            throw new ResultException(r);
          }

          if (String.IsNullOrEmpty(info.ExpireId)) {
            r += Update(groupOriginal, list, info.ParentBind, GetTabApplicableBinds(info),
              criteria, info.Action, info.ParentOnChild, errors, ref itemsUpdatedCount);
          } else {
            // The expire value must convert to DateTime.
            DateTime expire = GetControlValContaining<DateTime>(info.ExpireId);
            r += Update(groupOriginal, list, info.ParentBind, GetTabApplicableBinds(info),
              criteria, info.Action, info.ParentOnChild, expire, errors, ref itemsUpdatedCount);
          }
        }
      }

      // itemsUpdatedCount adds the main pass and every group pass, so one record can be counted
      // more than once.
      r += AfterUpdate(itemsUpdatedCount, errors);

      return r;
    }

    #region IBulkUpdate Members
    public Result SaveClose() {
      Result r = Result.Success;

      // Invalid input returns success with no save, so the window stays open.
      if (!ValidatePageControls()) {
        return Result.Success;
      }

      IList<BulkUpdateError> errors;

      r += Save(out errors);

      // With errors the window stays open to show them, and a failed save stays open with its
      // result; otherwise it closes and passes back the number of selected items, not the number
      // updated.
      if (errors.Count > 0) {
        r = ShowErrors(errors);
      } else if (!r.HasFailed) {
        r = CloseModalView(_selectedItems.Count);
      }

      return r;
    }

    public override Result DefaultSaveRule() {

      if (!ValidatePageControls()) {
        return Result.Success;
      }

      IList<BulkUpdateError> errors;
      Result r = Save(out errors);

      // Unlike SaveClose, this always reports, showing a success message when there are no errors.
      r += ShowErrors(errors);

      return r;
    }
    #endregion

    #region Private Methods

    private static string StripComponentFromBind(string bind) {
      // With no dot, IndexOf gives -1 and the whole bind is returned.
      return bind.Substring(bind.IndexOf('.') + 1);
    }

    private IDictionary<string, string> GetSearchCriteria(string key) {

      IDictionary<string, string> retVal = new Dictionary<string, string>();

      IList<string> ids = _search[key].SearchIds;

      string bind;
      object o;
      foreach (string id in ids) {

        bind = StripComponentFromBind(_ctrlInfo[id].Bind);
        o = GetControlValContaining(id);

        // Empty search fields are skipped, so they do not filter; two fields with the same bind
        // make Add throw.
        if (o != null) {
          retVal.Add(bind, o.ToString());
        }
      }

      return retVal;
    }

    private IComponent GetComponent(string bind) {
      // The first part of the bind is the comp list ID, for example "HLLane_0" in
      // "HLLane_0.HLLane.Sweepings".
      string[] binds = bind.Split('.');
      return CompList.GetByID(binds[0]);
    }

    #endregion


    #region Update Methods
    public virtual Result Update(IComponent original, IList<IComponent> list, IList<string> applicableBinds, IList<BulkUpdateError> errors, ref int itemsUpdated) {
      Result r = Result.Success;
      IList<BulkUpdateError> tempErr;

      // Errors from the service are added to the shared list so every pass reports into one
      // result.
      itemsUpdated += BulkUpdateService.ApplyChanges(original, list, applicableBinds, out tempErr);

      if (tempErr != null) {
        foreach (BulkUpdateError err in tempErr) {
          errors.Add(err);
        }
      }

      return r;
    }

    public virtual Result Update(IComponent original, IEnumerable list, string parentBind, ICollection<string> applicableBinds, IDictionary<string, string> criteria, BulkUpdateAction action, IList<BulkUpdateError> errors, ref int itemUpdated) {
      return Update(original, list, parentBind, applicableBinds, criteria, action, String.Empty, errors, ref itemUpdated);
    }

    public virtual Result Update(IComponent original, IEnumerable list, string parentBind, ICollection<string> applicableBinds, IDictionary<string, string> criteria, BulkUpdateAction action, string parentOnChild, IList<BulkUpdateError> errors, ref int itemUpdated) {
      return Update(original, list, parentBind, applicableBinds, criteria, action, parentOnChild, null, errors, ref itemUpdated);
    }

    public virtual Result Update(IComponent original, IEnumerable list, string parentBind, ICollection<string> applicableBinds, IDictionary<string, string> criteria, BulkUpdateAction action, string parentOnChild, DateTime? expireDate, IList<BulkUpdateError> errors, ref int itemUpdated) {
      Result r = Result.Success;
      IList<BulkUpdateError> tempErr;

      // The expire overload is used only when a date is given; otherwise the plain overload runs.
      if (expireDate.HasValue) {
        itemUpdated += BulkUpdateService.ApplyChanges(original, list, parentBind, applicableBinds, criteria, action, parentOnChild, expireDate.Value, out tempErr);
      } else {
        itemUpdated += BulkUpdateService.ApplyChanges(original, list, parentBind, applicableBinds, criteria, action, parentOnChild, out tempErr);
      }
      if (tempErr != null) {
        foreach (BulkUpdateError err in tempErr) {
          errors.Add(err);
        }
      }

      return r;
    }

    #endregion

    /// <summary>
    /// Responsible for showing any errors that are given back from the Update
    /// function. The way it displays the errors is as follows.
    /// If UseResultWindow is not true it shows a message box
    /// with a list of the results returned. If UseResultWindow is true it opens up a new modal
    /// window with an extended BulkUpdateResultApplet.
    /// </summary>
    /// <param name="errors"></param>
    protected virtual Result ShowErrors(IList<BulkUpdateError> errors) {
      StringBuilder sb = new StringBuilder();
      Result r = Result.Success;
      if (errors != null && errors.Count > 0) {

        // The message box lists each error as an HTML list item; the result window gets the raw
        // error list instead.
        if (!UseResultWindow) {
          sb.Append("<ul>");
          foreach (BulkUpdateError err in errors) {
            sb.AppendFormat("<li>{0}</li>", Converter.ResultToString(err.Error));
          }
          sb.Append("</ul>");
          r = OpenMessageBox(sb.ToString(), Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.Ok);
        } else {
          // The returned result is ignored here, so r stays successful.
          CallChildApplet(ResultWindowAppletMoniker, null, errors);
        }
      } else {
        r = OpenMessageBox(LoadLocalString("Success", typeof(BulkUpdateApplet), new string[0]), Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.Info);
      }

      return r;
    }

  }

  /// <summary>
  /// A struct: changes to a copy read from _search are lost unless written back, though the lists
  /// inside are shared.
  /// </summary>
  public struct SearchInfo {
    public IList<string> ApplicableIds { get; set; }
    /// <summary>
    /// These are the ids of the controls that hold the search values
    /// so we can get the view value back out.
    /// 
    /// controlID
    /// </summary>
    public IList<string> SearchIds { get; set; }
    /// <summary>
    /// The parentBind so we can be sure that the component is still
    /// called correctly. It has to be stored here because it won't
    /// change for the specific id.
    /// </summary>
    public string ParentBind { get; set; }
    /// <summary>
    /// The action chosen for the group so the update is the same.
    /// </summary>
    public BulkUpdateAction Action { get; set; }
    /// <summary>
    /// When set, names the child that comes before the breadcrumb so the search starts at the
    /// parent.
    /// </summary>
    public string ParentOnChild { get; set; }

    /// <summary>
    /// When set, this control is enabled only for the Set action, and its date is passed to the
    /// update.
    /// </summary>
    public string ExpireId { get; set; }
  }
}
