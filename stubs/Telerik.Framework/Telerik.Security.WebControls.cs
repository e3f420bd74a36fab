// Stand-in for the host: the editor of the rights that the roles have on a secured object.
using System;
using System.ComponentModel;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Security.Permissions;

namespace Telerik.Security.WebControls
{
    /// <summary>
    /// A table of the site's roles and the rights of <see cref="Item"/>, with a grant and a deny box for
    /// each; saving raises <see cref="Updating"/> (which may cancel) and stores the rights.
    /// </summary>
    public class PermissionSet : CompositeControl
    {
        private Table table;
        private ISecured item;

        public event CancelEventHandler Updating;

        /// <summary>The secured object whose rights are edited; setting it shows its rights anew.</summary>
        public ISecured Item
        {
            get { return item; }
            set
            {
                item = value;
                ChildControlsCreated = false;
            }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            if (Item == null || !Roles.Enabled)
                return;
            string roleProvider = Roles.Provider.Name;
            Rights rights = Item.GetRights();
            table = new Table();
            table.ID = "rights";
            TableRow header = new TableRow();
            header.Cells.Add(new TableHeaderCell());
            foreach (string key in rights.Keys)
            {
                TableHeaderCell cell = new TableHeaderCell();
                cell.Text = key;
                header.Cells.Add(cell);
            }
            table.Rows.Add(header);
            foreach (string role in Roles.GetAllRoles())
            {
                ApplicationPermission stored;
                Item.GetPermissions(roleProvider).TryGetValue(role, out stored);
                TableRow row = new TableRow();
                TableCell name = new TableCell();
                name.Text = role;
                row.Cells.Add(name);
                foreach (string key in rights.Keys)
                {
                    int bit = (int)rights.GetValue(key);
                    TableCell cell = new TableCell();
                    cell.Controls.Add(CreateBox("g_" + role + "_" + key, "grant", stored != null && (stored.Grant & bit) != 0));
                    cell.Controls.Add(CreateBox("d_" + role + "_" + key, "deny", stored != null && (stored.Deny & bit) != 0));
                    row.Cells.Add(cell);
                }
                table.Rows.Add(row);
            }
            Controls.Add(table);
            Button save = new Button();
            save.ID = "save";
            save.Text = "Save";
            save.Click += new EventHandler(Save_Click);
            Controls.Add(save);
        }

        private CheckBox CreateBox(string id, string text, bool isChecked)
        {
            CheckBox box = new CheckBox();
            box.ID = id;
            box.Text = text;
            box.Checked = isChecked;
            box.Enabled = Enabled;
            return box;
        }

        private void Save_Click(object sender, EventArgs e)
        {
            CancelEventArgs args = new CancelEventArgs();
            if (Updating != null)
                Updating(this, args);
            if (args.Cancel)
                return;
            Rights rights = Item.GetRights();
            foreach (string role in Roles.GetAllRoles())
            {
                int grant = 0, deny = 0;
                foreach (string key in rights.Keys)
                {
                    int bit = (int)rights.GetValue(key);
                    if (((CheckBox)table.FindControl("g_" + role + "_" + key)).Checked)
                        grant |= bit;
                    if (((CheckBox)table.FindControl("d_" + role + "_" + key)).Checked)
                        deny |= bit;
                }
                Item.SetPermissions(grant, deny, Roles.Provider.Name, role);
            }
        }
    }
}
