// Stand-in for the host: Telerik.Personalization (per-user settings, the dashboard, recent items).
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Personalization
{
    /// <summary>
    /// Keeps settings per signed-in user (HttpContext.Current.User.Identity.Name; anonymous requests
    /// and code outside a request share the empty name), in memory: global ones by key, module ones
    /// by module name and key. Values are lost when the application restarts.
    /// </summary>
    public class PersonalizationManager
    {
        private static readonly PersonalizationManager defaultInstance = new PersonalizationManager();

        private readonly Dictionary<string, Dictionary<string, object>> users =
            new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

        private PersonalizationManager()
        {
        }

        public static PersonalizationManager DefaultInstance
        {
            get { return defaultInstance; }
        }

        /// <summary>The user's value for the key, or defaultValue when there is none of type T.</summary>
        public T GetGlobalValue<T>(string key, T defaultValue)
        {
            return GetValue(GlobalKey(key), defaultValue);
        }

        public void SaveGlobalValue<T>(string key, T value)
        {
            SetValue(GlobalKey(key), value);
        }

        /// <summary>The user's value for the key of the module, or default(T) when there is none.</summary>
        public T GetModuleValue<T>(string key, string moduleName)
        {
            return GetModuleValue(key, moduleName, default(T));
        }

        /// <summary>The user's value for the key of the module, or defaultValue when there is none of type T.</summary>
        public T GetModuleValue<T>(string key, string moduleName, T defaultValue)
        {
            return GetValue(ModuleKey(key, moduleName), defaultValue);
        }

        public void SaveModuleValue<T>(string key, string moduleName, T value)
        {
            SetValue(ModuleKey(key, moduleName), value);
        }

        private static string GlobalKey(string key)
        {
            return "/" + key;
        }

        private static string ModuleKey(string key, string moduleName)
        {
            return moduleName + "/" + key;
        }

        private static string CurrentUserName
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null || context.User == null || context.User.Identity == null)
                {
                    return string.Empty;
                }
                return context.User.Identity.Name ?? string.Empty;
            }
        }

        private T GetValue<T>(string key, T defaultValue)
        {
            lock (users)
            {
                Dictionary<string, object> values;
                object value;
                if (users.TryGetValue(CurrentUserName, out values) && values.TryGetValue(key, out value) && value is T)
                {
                    return (T)value;
                }
                return defaultValue;
            }
        }

        private void SetValue(string key, object value)
        {
            lock (users)
            {
                string userName = CurrentUserName;
                Dictionary<string, object> values;
                if (!users.TryGetValue(userName, out values))
                {
                    values = new Dictionary<string, object>(StringComparer.Ordinal);
                    users[userName] = values;
                }
                values[key] = value;
            }
        }
    }

    /// <summary>A module that offers a panel of personal settings.</summary>
    public interface IPersonalizedModule
    {
        IPersonalizationSetting CreateSettingPanel();
    }

    /// <summary>A module that offers items for the user's dashboard.</summary>
    public interface IPersonalizedDashboard
    {
        /// <summary>The keys of the dashboard settings the module offers, with their titles.</summary>
        IDictionary<string, string> DashboardSettings { get; }

        IList<IPersonalizedDashboardItem> DashboardItems { get; }
    }

    /// <summary>An item shown on the user's dashboard.</summary>
    public interface IPersonalizedDashboardItem
    {
    }

    /// <summary>A panel of personal settings of a module.</summary>
    public interface IPersonalizationSetting
    {
    }

    /// <summary>A module that lists the items a user changed lately.</summary>
    public interface IPersonalizationRecentItemProvider
    {
        /// <summary>At most count items of the named user, newest first.</summary>
        IList<PersonalizationRecentItem> GetRecentItems(string userName, int count);

        /// <summary>At most count items of the current user, newest first.</summary>
        IList<PersonalizationRecentItem> GetRecentItems(int count);
    }

    /// <summary>An item a user changed lately: what it is, its title, when and where to open it.</summary>
    public class PersonalizationRecentItem
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public DateTime LastModified { get; set; }
        public string Url { get; set; }
    }

    /// <summary>
    /// The base of a module's panel of personal settings. Derived panels read and save values through
    /// <see cref="SettingManager"/> and report a save with <see cref="RaiseSaveClicked"/>, which raises
    /// <see cref="SaveClicked"/> for the page that hosts the panel.
    /// </summary>
    public class PersonalizationSettingPanel : CompositeControl, IPersonalizationSetting
    {
        /// <summary>False when the current user may not use the panel.</summary>
        public virtual bool CanBecomeVisible
        {
            get { return true; }
        }

        /// <summary>The title of the panel.</summary>
        public string SettingText { get; set; }

        /// <summary>Where the panel is placed among the panels of other modules.</summary>
        public int SettingOrder { get; set; }

        /// <summary>The virtual path of the panel's layout template.</summary>
        public string TemplatePath { get; set; }

        protected PersonalizationManager SettingManager
        {
            get { return PersonalizationManager.DefaultInstance; }
        }

        public event EventHandler<PersonalizationSettingSaveEventArgs> SaveClicked;

        protected virtual void RaiseSaveClicked(bool isError, string message)
        {
            EventHandler<PersonalizationSettingSaveEventArgs> handler = SaveClicked;
            if (handler != null)
            {
                handler(this, new PersonalizationSettingSaveEventArgs(isError, message));
            }
        }
    }

    /// <summary>The outcome of saving a panel of personal settings, and the message to show.</summary>
    public class PersonalizationSettingSaveEventArgs : EventArgs
    {
        public PersonalizationSettingSaveEventArgs(bool isError, string message)
        {
            this.IsError = isError;
            this.Message = message;
        }

        public bool IsError { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>
    /// A dashboard item: a titled grid of <see cref="DataSource"/>, a box where the user sets how
    /// many rows to show, and a button to close the item. The layout comes from the template at
    /// <see cref="TemplatePath"/>, or a default one; it holds a GridView "itemsGrid" and may hold an
    /// ITextControl "title", an ITextControl "rowPerPage" and IButtonControls "saveButton" and
    /// "closeButton". Saving keeps the row count as the user's module value under
    /// <see cref="RowPerPageSettingKey"/> and raises <see cref="Saved"/>, whose handlers may replace
    /// the data source; closing sets the user's global value under <see cref="CloseSettingKey"/> to
    /// false. The grid is bound when the item is rendered.
    /// </summary>
    public class PersonalizedDashboardItem : CompositeControl, IPersonalizedDashboardItem
    {
        private GridView grid;
        private ITextControl rowPerPageBox;

        public PersonalizedDashboardItem()
        {
            this.ProviderColumnIndex = -1;
        }

        public string ModuleName { get; set; }
        public string Title { get; set; }

        /// <summary>The global setting that is set to false when the user closes the item.</summary>
        public string CloseSettingKey { get; set; }

        /// <summary>The module setting that keeps the number of rows.</summary>
        public string RowPerPageSettingKey { get; set; }

        public string TemplatePath { get; set; }

        /// <summary>The grid column that shows the provider; hidden unless <see cref="ShowProviderName"/>.</summary>
        public int ProviderColumnIndex { get; set; }

        public bool ShowProviderName { get; set; }

        public object DataSource { get; set; }

        public event EventHandler<PersonalizedDashboardItemSettingSaveEventArgs> Saved;

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            ITemplate layout = null;
            if (!string.IsNullOrEmpty(TemplatePath) && Page != null && File.Exists(Page.MapPath(TemplatePath)))
            {
                layout = Page.LoadTemplate(TemplatePath);
            }
            (layout ?? new DefaultLayout()).InstantiateIn(this);

            ITextControl title = Find(this, "title") as ITextControl;
            if (title != null)
            {
                title.Text = Title;
            }
            grid = Find(this, "itemsGrid") as GridView;
            if (grid == null)
            {
                throw new InvalidOperationException("The dashboard item template has no GridView with the ID 'itemsGrid'.");
            }
            grid.RowCreated += new GridViewRowEventHandler(Grid_RowCreated);
            rowPerPageBox = Find(this, "rowPerPage") as ITextControl;
            IButtonControl save = Find(this, "saveButton") as IButtonControl;
            if (save != null)
            {
                save.Click += new EventHandler(Save_Click);
            }
            IButtonControl close = Find(this, "closeButton") as IButtonControl;
            if (close != null)
            {
                close.Click += new EventHandler(Close_Click);
            }
        }

        /// <summary>The control with the ID in the layout, also inside the user control of a template file.</summary>
        private static Control Find(Control parent, string id)
        {
            foreach (Control child in parent.Controls)
            {
                Control found = child.ID == id ? child : Find(child, id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        protected override void OnPreRender(EventArgs e)
        {
            EnsureChildControls();
            grid.DataSource = DataSource;
            grid.DataBind();
            if (rowPerPageBox != null && !string.IsNullOrEmpty(RowPerPageSettingKey))
            {
                int rows = PersonalizationManager.DefaultInstance.GetModuleValue<int>(RowPerPageSettingKey, ModuleName, -1);
                rowPerPageBox.Text = rows < 0 ? string.Empty : rows.ToString();
            }
            base.OnPreRender(e);
        }

        protected virtual void OnSaved(PersonalizedDashboardItemSettingSaveEventArgs e)
        {
            EventHandler<PersonalizedDashboardItemSettingSaveEventArgs> handler = Saved;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void Grid_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (!ShowProviderName && ProviderColumnIndex >= 0 && ProviderColumnIndex < e.Row.Cells.Count)
            {
                e.Row.Cells[ProviderColumnIndex].Visible = false;
            }
        }

        private void Save_Click(object sender, EventArgs e)
        {
            int rows;
            if (rowPerPageBox == null || !int.TryParse(rowPerPageBox.Text, out rows) || rows < 0)
            {
                return;
            }
            if (!string.IsNullOrEmpty(RowPerPageSettingKey))
            {
                PersonalizationManager.DefaultInstance.SaveModuleValue<int>(RowPerPageSettingKey, ModuleName, rows);
            }
            OnSaved(new PersonalizedDashboardItemSettingSaveEventArgs(rows));
        }

        private void Close_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(CloseSettingKey))
            {
                PersonalizationManager.DefaultInstance.SaveGlobalValue<bool>(CloseSettingKey, false);
            }
            Visible = false;
        }

        private sealed class DefaultLayout : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                Label title = new Label();
                title.ID = "title";
                container.Controls.Add(title);

                GridView grid = new GridView();
                grid.ID = "itemsGrid";
                grid.AutoGenerateColumns = true;
                container.Controls.Add(grid);

                TextBox rowPerPage = new TextBox();
                rowPerPage.ID = "rowPerPage";
                rowPerPage.Columns = 3;
                container.Controls.Add(rowPerPage);

                Button save = new Button();
                save.ID = "saveButton";
                save.Text = "Save";
                save.CausesValidation = false;
                container.Controls.Add(save);

                Button close = new Button();
                close.ID = "closeButton";
                close.Text = "Close";
                close.CausesValidation = false;
                container.Controls.Add(close);
            }
        }
    }

    /// <summary>The number of rows the user saved for a dashboard item.</summary>
    public class PersonalizedDashboardItemSettingSaveEventArgs : EventArgs
    {
        public PersonalizedDashboardItemSettingSaveEventArgs(int rowPerPage)
        {
            this.RowPerPage = rowPerPage;
        }

        public int RowPerPage { get; private set; }
    }
}
