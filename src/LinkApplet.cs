/*
 * Drives a modal page for linking items from two lists in pairs, and for removing those links.
 * InitView(left, right) opens the page, derives the item types from a fresh link component, and
 * loads, de-duplicates and sorts both lists. InitialLoad then binds the grids. Requests from the
 * page add or remove list items, create links for the selected keys, delete links, and list the
 * links that touch the current selection. The lists, monikers and duplicate flag survive between
 * requests only through SaveStateSettings and RetrieveStateSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Utility;

namespace Welririx.Core
{
    public abstract class LinkApplet : ChildVisualApplet
    {
        /// <summary>
        /// Both side lists start empty, so LeftList and RightList are non-null even when a side is
        /// never passed to InitView.
        /// </summary>
        private IList<IComponent> _left = new List<IComponent>();
        private IList<IComponent> _right = new List<IComponent>();
        /// <summary>
        /// Stays null until InitView runs. ShowLinkedRecords and CreateLink both write to it, so
        /// InitView must come first.
        /// </summary>
        private IList<IComponent> _links;
        /// <summary>
        /// Set by InitView when either input side held duplicates, and read once by InitialLoad to
        /// raise a warning.
        /// </summary>
        private bool _duplicateItemFound;
        /// <summary>
        /// Moniker of the link component type. DeleteLink and CreateLink use it to create new link
        /// instances.
        /// </summary>
        private string _linkMoniker = String.Empty;
        /// <summary>
        /// Monikers of the item types on each side, read from the link's LinkBind properties. They
        /// are used to load grid items and to set the text column of each grid.
        /// </summary>
        private string _leftMoniker = String.Empty;
        private string _rightMoniker = String.Empty;

        #region Abstract Properties

        protected abstract string Title { get; }
        protected abstract string HeaderTitle { get; }
        protected abstract string ResultTitle { get; }

        /// <summary>
        /// The collection type of link components. Its moniker name is used to create the
        /// collection in InitView and to query existing links in ShowLinkedRecords.
        /// </summary>
        protected abstract Type LinkComponentTypeCollection { get; }

        // These methods hold what component to use when populating each grid and the Link component
        // Currently the LinkApplet only supports 2 sided linking.
        protected abstract LinkInfo LeftSide { get; }
        protected abstract LinkInfo RightSide { get; }
        /// <summary>
        /// Access ID given to the link grid's delete action in SetupPage.
        /// </summary>
        protected abstract Int32 DeleteLinkAccess { get; }
        /// <summary>
        /// Access ID that controls whether the create-link label is visible, set in SetupPage.
        /// </summary>
        protected abstract Int32 AddLinkAccess { get; }

        #endregion

        #region State control

        /// <summary>
        /// Every field is written here, so the same values are available when the page posts back
        /// on a later request.
        /// </summary>
        protected override void SaveStateSettings()
        {
            SaveStateValue("_linkMoniker", _linkMoniker);
            SaveStateValue("_leftMoniker", _leftMoniker);
            SaveStateValue("_rightMoniker", _rightMoniker);
            SaveStateValue("_left", _left);
            SaveStateValue("_right", _right);
            SaveStateValue("_links", _links);
            SaveStateValue("_duplicateItemFound", _duplicateItemFound);
            base.SaveStateSettings();
        }

        protected override Result RetrieveStateSettings()
        {
            // The reads use "as", so a value that is missing or of another type comes back as
            // null. After a lost state the lists are null rather than empty.
            _linkMoniker = GetStateValue("_linkMoniker") as String;
            _leftMoniker = GetStateValue("_leftMoniker") as String;
            _rightMoniker = GetStateValue("_rightMoniker") as String;
            _left = GetStateValue("_left") as IList<IComponent>;
            _right = GetStateValue("_right") as IList<IComponent>;
            _links = GetStateValue("_links") as IList<IComponent>;
            // The flag is read with the generic overload, because "as" cannot be used on a bool.
            _duplicateItemFound = GetStateValue<Boolean>("_duplicateItemFound");
            return base.RetrieveStateSettings();
        }

        /// <summary>
        /// Clears the same keys that SaveStateSettings writes. A key added in one of the three
        /// methods must be added to the other two.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            ClearStateValue("_linkMoniker");
            ClearStateValue("_leftMoniker");
            ClearStateValue("_rightMoniker");
            ClearStateValue("_left");
            ClearStateValue("_right");
            ClearStateValue("_links");
            ClearStateValue("_duplicateItemFound");
            base.CleanUpStateSettings();
        }
        #endregion

        #region Virtual Properties

        protected virtual String ViewPage
        {
            get { return "Core/LinkApplet/Link.aspx"; }
        }

        protected virtual Int32 Height
        {
            get { return 800; }
        }

        protected virtual Int32 Width
        {
            get { return 860; }
        }

        #endregion

        #region Properties

        protected IList<IComponent> RightList
        {
            get { return _right; }
        }

        protected IList<IComponent> LeftList
        {
            get { return _left; }
        }

        #endregion
        #region InitView

        /// <summary>
        /// The parameterless entry point always throws. Callers must use the overload that takes
        /// the two item sources.
        /// </summary>
        public override Result InitView()
        {
            throw new NotSupportedException("A list of items needs to be passed to InitView");
        }

        /// <summary>
        /// A null source leaves that side's list as it was, which is the empty list from the field
        /// initializer on a fresh applet.
        /// </summary>
        public Result InitView(object left, object right)
        {
            // The modal window is opened first. Its result is returned as is, while the setup
            // steps below report failure only by throwing.
            Result result = OpenModalWindow(ViewPage, Width, Height, Title);

            String linkComponentTypeName = Moniker.GetMonikerName(LinkComponentTypeCollection);

            // A throwaway child of the link collection is created so that its side properties can
            // be read. Their monikers then name the component types each grid holds.
            IComponentCollection componentCollection = NewComponent(linkComponentTypeName) as IComponentCollection;

            IComponent component = componentCollection.NewChild();

            _linkMoniker = component.MonikerName;

            _leftMoniker = ((IComponent) component.GetProperty(LeftSide.LinkBind)).MonikerName;
            _rightMoniker = ((IComponent) component.GetProperty(RightSide.LinkBind)).MonikerName;
            _links = new List<IComponent>();
            // Reset before population, so a value kept from earlier state cannot survive a new
            // InitView.
            _duplicateItemFound = false;

            if (left != null)
            {
                // Both inputs are cast to IEnumerable. Each element is treated as a key, loaded
                // into a component of the side's moniker, de-duplicated and sorted by the side's
                // comparer.
                _left = PopulateCollection(left as IEnumerable, _leftMoniker, LeftSide.GridTextBind, LeftSide.PrimaryKey, LeftSide.Comparer, out _duplicateItemFound);
            }

            if (right != null)
            {
                // Duplicates on either side give the warning shown by InitialLoad.
                bool rightDuplicates;
                _right = PopulateCollection(right as IEnumerable, _rightMoniker, RightSide.GridTextBind, RightSide.PrimaryKey, RightSide.Comparer, out rightDuplicates);
                // ORed in, so a duplicate on the left is not lost when the right side has none.
                _duplicateItemFound |= rightDuplicates;
            }

            return result;
        }

        /// <summary>
        /// Returns true when at least one loaded item matched one already kept. The comparer
        /// decides equality. For keys {5, 7, 5}, if the comparer treats the two loaded 5s as equal,
        /// uniqueItems holds two items and the method returns true.
        /// </summary>
        private Boolean GetUniqueComponents(IEnumerable selectedKeys, String itemMoniker, String primaryBind, ILinkComparer comparer, out IList<IComponent> uniqueItems)
        {
            Result result = Result.Success;
            uniqueItems = new List<IComponent>();
            // Components are loaded through the "PrimaryKey" property unless the side names
            // another key property.
            if (String.IsNullOrEmpty(primaryBind))
                primaryBind = "PrimaryKey";

            bool duplicatesFound = false;
            // Each key costs one component creation and one Load. A failed SetProperty or Load
            // aborts the whole population with a ResultException.
            foreach (object key in selectedKeys)
            {
                IComponent item = NewComponent(itemMoniker);
                result += item.SetProperty(primaryBind, key);
                if (result.HasFailed)
                {
                    throw new ResultException(result);
                }

                result += item.Load();
                if (result.HasFailed)
                {
                    throw new ResultException(result);
                }

                // Uses the Enumerable.Contains overload that takes an equality comparer. The first
                // occurrence is kept and later matches are dropped.
                if (!uniqueItems.Contains(item, comparer))
                    uniqueItems.Add(item);
                else duplicatesFound = true;
            }

            return duplicatesFound;
        }

        private IList<IComponent> PopulateCollection(IEnumerable selectedItems, String itemMoniker, String sortBy, String primaryBind, ILinkComparer comparer, out bool duplicatesFound)
        {
            IList<IComponent> uniqueItems;
            duplicatesFound = GetUniqueComponents(selectedItems, itemMoniker, primaryBind, comparer, out uniqueItems);

            // The same comparer also orders the result, so it must serve both for equality and for
            // sorting.
            return uniqueItems.OrderBy(c => c, comparer).ToList();
        }

        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            // The duplicate warning is created first, and the page setup result is added to it, so
            // both reach the caller.
            if (_duplicateItemFound)
                result = new Result(-1L, ResultSeverity.Warning, LoadLocalString("Duplicates"));

            result += SetupPage();
            return result;
        }

        protected virtual Result SetupPage()
        {
            // The grids are found by decorated IDs. If the page does not contain them, the casts
            // yield null and the setters below throw.
            Grid leftGrid = FindControl(GetDecoratedName("leftGrid")) as Grid;
            Grid rightGrid = FindControl(GetDecoratedName("rightGrid")) as Grid;
            Grid linkGrid = FindControl(GetDecoratedName("linkGrid")) as Grid;
            GroupBox gbMain = FindControl(GetDecoratedName("gbMain")) as GroupBox;
            Label lblCreateLink = FindControl(GetDecoratedName("lblCreateLink")) as Label;

            gbMain.GroupBoxTitle = HeaderTitle;
            // Column 1 of each side grid is the text column. It binds the side's display property
            // on the side's item moniker.
            leftGrid.Columns[1].Bind = LeftSide.GridTextBind;
            rightGrid.Columns[1].Bind = RightSide.GridTextBind;
            leftGrid.Columns[1].Moniker = _leftMoniker;
            rightGrid.Columns[1].Moniker = _rightMoniker;
            leftGrid.Columns[1].DisplayName = LeftSide.GridHeader;
            rightGrid.Columns[1].DisplayName = RightSide.GridHeader;
            leftGrid.Title = LeftSide.Title;
            rightGrid.Title = RightSide.Title;
            linkGrid.Title = ResultTitle;

            // When a side has no popup applet, its grid lets the user add rows inline through a
            // popup column, and the grid's row-add rule is cleared.
            if (string.IsNullOrEmpty(LeftSide.PopupAppletMoniker))
            {
                leftGrid.Columns[1].HasPopup = true;
                leftGrid.InlineEdit = true;
                leftGrid.OnRowAddRuleId = String.Empty;
            }

            if (string.IsNullOrEmpty(RightSide.PopupAppletMoniker))
            {
                rightGrid.Columns[1].HasPopup = true;
                rightGrid.InlineEdit = true;
                rightGrid.OnRowAddRuleId = String.Empty;
            }

            // Link grid columns bind dotted paths through the link. For example, a LinkBind of
            // "Owner" and a GridTextBind of "Name" give "Owner.Name".
            linkGrid.Columns[1].Bind = LeftSide.LinkBind + "." + LeftSide.GridTextBind;
            linkGrid.Columns[1].DisplayName = LeftSide.Title;
            linkGrid.Columns[2].Bind = RightSide.LinkBind + "." + RightSide.GridTextBind;
            linkGrid.Columns[2].DisplayName = RightSide.Title;
            linkGrid.DeleteAccessID = DeleteLinkAccess;
            lblCreateLink.ViewAccessId = AddLinkAccess;

            // The lists filled by InitView are pushed to the grids only here, on the first load.
            leftGrid.AddData(_left);
            rightGrid.AddData(_right);

            return Result.Success;
        }
        #endregion

        #region Methods registered to business rule
        #region Buttons on Master Grid

        /// <summary>
        /// Opens the side's popup applet. AddItemToLeftGrid receives whatever values that applet
        /// returns.
        /// </summary>
        public Result NewLeftGridItem()
        {
            return CallChildApplet(LeftSide.PopupAppletMoniker, AddItemToLeftGrid, LeftSide.PopupArguments);
        }

        public Result NewRightGridItem()
        {
            return CallChildApplet(RightSide.PopupAppletMoniker, AddItemToRightGrid, RightSide.PopupArguments);
        }

        #region Item Finishers

        /// <summary>
        /// An empty or null return from the popup is ignored. Otherwise the key taken from the
        /// values is loaded and added to the left list, and the grid is refreshed with the whole
        /// list.
        /// </summary>
        public virtual Result AddItemToLeftGrid(params object[] target)
        {
            if (target != null && target.Length > 0)
            {
                // By default this is the first returned value. Subclasses override
                // GetLeftSidePrimaryKey when the popup returns something else.
                object primaryKey = GetLeftSidePrimaryKey(target);
                String primaryBind = "PrimaryKey";
                if (!String.IsNullOrEmpty(LeftSide.PrimaryKey))
                    primaryBind = LeftSide.PrimaryKey;

                // Throws a warning ResultException when the key is already in the list, so
                // RefreshGrid is then skipped.
                AddItemToList(_left, primaryKey, _leftMoniker, primaryBind);
                RefreshGrid("leftGrid", _left);
            }

            return Result.Success;
        }

        public virtual Result AddItemToRightGrid(params object[] target)
        {
            if (target != null && target.Length > 0)
            {
                object primaryKey = GetRightSidePrimaryKey(target);
                String primaryBind = "PrimaryKey";
                if (!String.IsNullOrEmpty(RightSide.PrimaryKey))
                    primaryBind = RightSide.PrimaryKey;

                AddItemToList(_right, primaryKey, _rightMoniker, primaryBind);
                RefreshGrid("rightGrid", _right);
            }

            return Result.Success;
        }

        /// <summary>
        /// Replaces the grid's data with the full list rather than adding only the new rows, so the
        /// list field and the grid stay in step.
        /// </summary>
        private void RefreshGrid(String id, IList<IComponent> list)
        {
            GridState gridState = GetControlValContaining(id) as GridState;
            Result result = gridState.AddData(list);

            if (result.HasFailed)
            {
                throw new ResultException(result);
            }
        }

        /// <summary>
        /// Loads each key into its own component and adds it to the list.
        /// </summary>
        private void AddItemToList(IList<IComponent> list, Object obj, String moniker, String bind)
        {
            // The single-key path below uses this instance. The enumerable path creates a new
            // component for each element.
            IComponent theComponent = NewComponent(moniker);

            // If the object is an IEnumerable (array, collection, etc) then
            // iterate over the individual objects.
            if (obj is IEnumerable)
            {
                // An enumerable key is taken element by element. Elements that are already
                // components are added directly, without the duplicate check.
                foreach (object selectedItem in (IEnumerable)obj)
                {
                    // If the item isn't IComponent that means its a primary key
                    // in which case we need to load it.
                    if (selectedItem is IComponent)
                    {
                        list.Add(selectedItem as IComponent);
                    }
                    else if (!AlreadyAdded(list, bind, selectedItem))
                    {
                        theComponent = NewComponent(moniker);
                        Result result = theComponent.SetProperty(bind, selectedItem);
                        result += theComponent.Load();
                        if (result.HasFailed)
                        {
                            throw new ResultException(result);
                        }
                        list.Add(theComponent);
                    }
                    else
                    {
                        // The first element that is already present stops the loop. Elements added
                        // before it stay in the list.
                        throw new ResultException(new Result(-1L, ResultSeverity.Warning, "Item already exists in the list."));
                    }
                }
            }
            else
            {
                if (!AlreadyAdded(list, bind, obj))
                {
                    Result result = theComponent.SetProperty(bind, obj);
                    result += theComponent.Load();
                    if (result.HasFailed)
                    {
                        throw new ResultException(result);
                    }
                    list.Add(theComponent);
                }
                else
                {
                    throw new ResultException(new Result(-1L, ResultSeverity.Warning, "Item already exists in the list."));
                }
            }
        }

        /// <summary>
        /// Compares with the key's Equals, so the runtime types must agree. A boxed int 5 does not
        /// equal a boxed long 5 or the string "5". Items whose property is null never match.
        /// </summary>
        private static Boolean AlreadyAdded(IList<IComponent> list, String bind, Object key)
        {
            Boolean alreadyAdded = false;
            foreach (IComponent l in list)
            {
                Object testKey = l.GetProperty(bind);
                if (testKey != null && testKey.Equals(key))
                {
                    alreadyAdded = true;
                    break;
                }
            }
            return alreadyAdded;
        }

        /// <summary>
        /// Returns the first argument, or null when there are none.
        /// </summary>
        private static Object GetPrimaryKey(params object[] target)
        {
            object primaryKey = null;

            if (target != null && target.Length > 0)
            {
                primaryKey = target[0];
            }

            return primaryKey;
        }

        protected virtual object GetLeftSidePrimaryKey(params object[] target)
        {
            return GetPrimaryKey(target);
        }

        protected virtual object GetRightSidePrimaryKey(params object[] target)
        {
            return GetPrimaryKey(target);
        }

        #endregion

        #region Refreshers

        /// <summary>
        /// _links is cleared and rebuilt, so the link grid shows only links for the current
        /// selection. A side is queried only when its PrimaryKey setting is empty.
        /// </summary>
        public Result ShowLinkedRecords()
        {
            GridState leftGridState = GetControlValContaining("leftGrid") as GridState;
            GridState rightGridState = GetControlValContaining("rightGrid") as GridState;

            GridState linkGridState = GetControlValContaining("linkGrid") as GridState;

            _links.Clear();

            if (string.IsNullOrEmpty(LeftSide.PrimaryKey))
            {
                ShowLinkedRecords(LeftSide.LinkBind, leftGridState.GetSelectedList().Keys);
            }
            
            if (string.IsNullOrEmpty(RightSide.PrimaryKey))
            {
                ShowLinkedRecords(RightSide.LinkBind, rightGridState.GetSelectedList().Keys);
            }

            // The link grid receives the rebuilt list even when nothing was selected, which
            // empties the grid.
            linkGridState.AddData(_links);

            return Result.Success;
        }

        /// <summary>
        /// Loads every link that holds each selected key on the given side. Keys Component reports
        /// as empty are skipped. A failed load stops with its result.
        /// </summary>
        private void ShowLinkedRecords(String bind, ICollection keys)
        {
            // One collection is loaded for each selected key. The collection is filtered by
            // setting the side's LinkBind property to that key before Load.
            String linkComponentTypeName = Moniker.GetMonikerName(LinkComponentTypeCollection);

            foreach (object key in keys)
            {
                if (!Component.IsEmptyValue(key))
                {
                    IComponentCollection rs = NewComponent(linkComponentTypeName) as IComponentCollection;

                    Result result = rs.SetProperty(bind, key);
                    result += rs.Load();
                    if (result.HasFailed)
                    {
                        throw new ResultException(result);
                    }

                    foreach (IComponent link in rs)
                    {
                        // Links already gathered are skipped, so a link reached from both sides'
                        // selections appears once.
                        if (DoesNotContainLink(link, bind))
                        {
                            _links.Add(link);
                        }
                    }
                }
            }
        }

        private Boolean DoesNotContainLink(IComponent link, String bind)
        {
            bool contains = false;

            foreach (IComponent arrayLink in _links)
            {
                // Compared by value, so a link loaded again from the other side is listed once.
                if (Equals(arrayLink.PrimaryKey, link.PrimaryKey) && Equals(arrayLink.GetProperty(bind), link.GetProperty(bind)))
                {
                    contains = true;
                    break;
                }
            }

            return (!contains);
        }

        /// <summary>
        /// Only "leftGrid" and "rightGrid" are accepted. Any other ID throws ArgumentException.
        /// </summary>
        public Result RemoveItem(String grid)
        {
            GridState gridState = GetControlValContaining(grid) as GridState;

            String primaryBind = "PrimaryKey";
            IList<IComponent> list;
            switch (grid)
            {
                case "leftGrid":
                    list = _left;
                    if (!String.IsNullOrEmpty(LeftSide.PrimaryKey))
                        primaryBind = LeftSide.PrimaryKey;
                    break;
                case "rightGrid":
                    list = _right;
                    if (!String.IsNullOrEmpty(RightSide.PrimaryKey))
                        primaryBind = RightSide.PrimaryKey;
                    break;
                default:
                    throw new ArgumentException(grid + " is not a valid value");
            }

            // Only the first deleted key is handled on each call.
            Object key = gridState.DeletedKeys[0];

            // First() throws InvalidOperationException when no item in the list has a property
            // equal to the key.
            IComponent toRemove = list.Where(a => a.GetProperty(primaryBind).Equals(key)).First();
            list.Remove(toRemove);

            // The grid is refreshed from its state after the item is removed from the backing
            // list.
            return gridState.Refresh(true);
        }

        public Result DeleteLink()
        {
            GridState linkGridState = GetControlValContaining("linkGrid") as GridState;

            // Keys may be null when nothing was deleted. In that case only the refresh below runs.
            ArrayList keys = linkGridState.DeletedKeys;
            Result result = Result.Success;

            if (keys != null)
            {
                // Paths to each side's key inside the link, such as "Owner.PrimaryKey" when the
                // side does not name its own key property.
                String leftMonikerPrimaryBind = LeftSide.LinkBind + "." + (string.IsNullOrEmpty(LeftSide.PrimaryKey) ? "PrimaryKey" : LeftSide.PrimaryKey);
                String rightMonikerPrimaryBind = RightSide.LinkBind + "." + (string.IsNullOrEmpty(RightSide.PrimaryKey) ? "PrimaryKey" : RightSide.PrimaryKey);

                foreach (object linkKey in keys)
                {
                    IComponent component = NewComponent(_linkMoniker);
                    // A key with a space is read as a left and a right key, which identify the
                    // link through its two ends. Otherwise the whole string is the link's own
                    // primary key.
                    String[] parts = ((string)linkKey).Split(' ');
                    if (parts.Length > 1)
                    {
                        Object leftPropertyType = component.GetProperty(leftMonikerPrimaryBind);
                        Object rightPropertyType = component.GetProperty(rightMonikerPrimaryBind);
                        Object leftPropertyValue = parts[0];
                        Object rightPropertyValue = parts[1];

                        // If the property value is null, we can't check what type it is,
                        // so we'll just leave it as a string.
                        if (leftPropertyType != null)
                            leftPropertyValue = Convert.ChangeType(parts[0], leftPropertyType.GetType());

                        if (rightPropertyType != null)
                            rightPropertyValue = Convert.ChangeType(parts[1], rightPropertyType.GetType());

                        component.SetProperty(leftMonikerPrimaryBind, leftPropertyValue);
                        component.SetProperty(rightMonikerPrimaryBind, rightPropertyValue);

                        // The link is loaded through its ends, so the delete below acts on the
                        // stored record.
                        result += component.Load();
                    }
                    else
                    {
                        component.PrimaryKey = Convert.ChangeType(parts[0], component.PrimaryKey.GetType());
                    }

                    // Delete runs for every key. Its result is added to the total instead of
                    // stopping the loop.
                    result += component.Delete();
                }
            }

            // The link grid is rebuilt after the deletes, so it no longer shows the removed links.
            result += ShowLinkedRecords();

            return result;
        }

        #endregion

        #region Create Link Button

        public Result CreateLink()
        {
            Result result = Result.Success;

            GridState leftGridState = GetControlValContaining("leftGrid") as GridState;
            GridState rightGridState = GetControlValContaining("rightGrid") as GridState;

            ICollection leftSelectedKeys = leftGridState.GetSelectedList().Keys;
            ICollection rightSelectedKeys = rightGridState.GetSelectedList().Keys;

            // Both sides need a selection, and both may not have several. For example, one left
            // and three right keys create three links, while two and two are refused.
            if (leftSelectedKeys.Count == 0 || rightSelectedKeys.Count == 0)
            {
                result = new Result(0L, ResultSeverity.Warning, LoadLocalString("SelectRequired", LeftSide.Title, RightSide.Title));
            }
            else if (leftSelectedKeys.Count > 1 && rightSelectedKeys.Count > 1)
            {
                result = new Result(0L, ResultSeverity.Warning, LoadLocalString("MultipleRecords"));
            }
            else
            {
                result += CreateLink(leftSelectedKeys, rightSelectedKeys);
            }

            // Selections on both grids are cleared whatever the outcome, and ShowLinkedRecords
            // then runs with no side selected.
            result += leftGridState.ClearSelections();
            result += rightGridState.ClearSelections();

            result += ShowLinkedRecords();

            return result;
        }

        protected virtual Result CreateLink(ICollection leftSelectedKeys, ICollection rightSelectedKeys)
        {
            Result result = Result.Success;

            String leftMonikerPrimaryBind = LeftSide.LinkBind + "." + (string.IsNullOrEmpty(LeftSide.PrimaryKey) ? "PrimaryKey" : LeftSide.PrimaryKey);
            String rightMonikerPrimaryBind = RightSide.LinkBind + "." + (string.IsNullOrEmpty(RightSide.PrimaryKey) ? "PrimaryKey" : RightSide.PrimaryKey);

            foreach (object leftKey in leftSelectedKeys)
            {
                foreach (object rightKey in rightSelectedKeys)
                {
                    // A new link component is created for every pair, so each pair of keys is its
                    // own record.
                    IComponent link = NewComponent(_linkMoniker);

                    result = link.SetProperty(leftMonikerPrimaryBind, leftKey);
                    result += link.SetProperty(rightMonikerPrimaryBind, rightKey);

                    result += link.Add();

                    // A failure with this code is let through, and the link is still added to
                    // _links. Any other failure aborts the remaining pairs with a ResultException.
                    if (result.HasFailed && result.Code != 6011) // IC already exists
                    {
                        throw new ResultException(result);
                    }

                    _links.Add(link);
                }
            }

            return result;
        }

        #endregion

        #endregion

        #endregion
    }

    /// <summary>
    /// A plain value holder for a control's ID, the property it binds to, and whether a value is
    /// required.
    /// </summary>
    internal struct ControlInfo
    {
        public String ID;
        public String Bind;
        public Boolean Required;
    }
}
