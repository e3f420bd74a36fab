<%@ Control Language="C#" LinePragmas="false" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<%@ Register TagPrefix="sf" Namespace="Telerik.Cms.Web.UI" Assembly="Telerik.Cms" %>
<div class="sf_contentItemsList">
    <sf:MessageControl ID="message" runat="server" />
    <div class="sf_toolbar">
        <asp:HyperLink ID="createNewButton" runat="server" CssClass="sf_createNew"><asp:Literal ID="createNewButtonText" runat="server" /></asp:HyperLink>
        <asp:LinkButton ID="groupOperationsLink" runat="server" CssClass="sf_groupOperations" OnClientClick="return false;">Group operations</asp:LinkButton>
        <asp:LinkButton ID="btnDeleteGroupGrid" runat="server" CssClass="sf_deleteGroup" OnClientClick="return false;">Delete selected</asp:LinkButton>
    </div>
    <div class="sf_search">
        <asp:Label ID="searchFieldLabel" runat="server" AssociatedControlID="searchField" />
        <asp:DropDownList ID="searchField" runat="server" />
        <asp:Label ID="searchWordsLabel" runat="server" AssociatedControlID="searchWords" Text="for" />
        <asp:TextBox ID="searchWords" runat="server" />
        <asp:Button ID="searchButton" runat="server" />
    </div>
    <asp:TextBox ID="FilterExpressionField" runat="server" style="display:none" />
    <asp:HiddenField ID="cultureInfoField" runat="server" />
    <telerik:RadGrid ID="ItemsGrid" runat="server" CssClass="sf_itemsGrid" />
    <div id="<%= ItemsGrid.ClientID %>_pager" class="sf_pager"></div>
    <asp:Panel ID="emptyWindow" runat="server" style="display:none">
        <p class="sf_empty">There are no items yet. <asp:HyperLink ID="createNewEmpty" runat="server" Text="Create the first one" /></p>
    </asp:Panel>
</div>
<script type="text/javascript">
// The rows of the list: a page of items from ContentService.GetContentItems, drawn into the grid
// with links to the item's preview and edit views, sorting by the column headers and paging.
(function () {
    var list = {
        grid: '<%= ItemsGrid.ClientID %>',
        filterField: '<%= FilterExpressionField.ClientID %>',
        cultureField: '<%= cultureInfoField.ClientID %>',
        empty: '<%= emptyWindow.ClientID %>',
        groupDelete: '<%= btnDeleteGroupGrid.ClientID %>',
        provider: '<%= HttpUtility.JavaScriptStringEncode(Convert.ToString(DataBinder.Eval(Parent.Parent, "ProviderName"))) %>',
        viewUrl: '<%= HttpUtility.JavaScriptStringEncode(Convert.ToString(DataBinder.Eval(Parent.Parent, "ItemViewUrl"))) %>',
        editUrl: '<%= HttpUtility.JavaScriptStringEncode(Convert.ToString(DataBinder.Eval(Parent.Parent, "ItemEditUrl"))) %>',
        allowModify: <%= DataBinder.Eval(Parent.Parent, "AllowModify").Equals(true) ? "true" : "false" %>,
        allowDelete: <%= DataBinder.Eval(Parent.Parent, "AllowDelete").Equals(true) ? "true" : "false" %>,
        columns: [
            { title: 'Name', field: 'Name', sort: 'Name' },
            { title: 'Author', field: 'Author', sort: 'Author' },
            { title: 'Status', value: function (item) { return item.Status; } },
            { title: 'Modified', sort: 'DateModified', value: function (item) { return item.DateModified ? item.DateModified.toLocaleString() : ''; } }
        ],
        pageSize: 10,
        page: 0,
        sort: 'DateModified DESC'
    };

    function el(tag, text) {
        var e = document.createElement(tag);
        if (text !== undefined && text !== null)
            e.appendChild(document.createTextNode(text));
        return e;
    }

    function link(text, href, onclick) {
        var a = el('a', text);
        a.href = href;
        if (onclick)
            a.onclick = onclick;
        return a;
    }

    function load() {
        var service = Telerik.Cms.Engine.Services.ContentService;
        var culture = document.getElementById(list.cultureField);
        service.GetContentItems(list.page * list.pageSize, list.pageSize, list.sort,
            document.getElementById(list.filterField).value, ['Name', 'Title', 'Author'],
            culture ? culture.value : '', list.provider, draw, failed);
    }

    function failed(error) {
        alert(error.get_message());
    }

    function header(table) {
        var head = table.tHead || table.createTHead();
        while (head.rows.length > 0)
            head.deleteRow(0);
        var row = head.insertRow(-1);
        if (list.allowDelete)
            row.appendChild(el('th'));
        for (var i = 0; i < list.columns.length; i++) {
            var column = list.columns[i], th = el('th');
            if (column.sort) {
                var asc = list.sort == column.sort + ' ASC';
                th.appendChild(link(column.title + (asc ? ' \u25B2' : list.sort == column.sort + ' DESC' ? ' \u25BC' : ''), '#',
                    (function (expression) {
                        return function () { list.sort = list.sort == expression + ' ASC' ? expression + ' DESC' : expression + ' ASC'; list.page = 0; load(); return false; };
                    })(column.sort)));
            } else {
                th.appendChild(document.createTextNode(column.title));
            }
            row.appendChild(th);
        }
        row.appendChild(el('th'));
    }

    function draw(result) {
        var table = document.getElementById(list.grid);
        header(table);
        var body = table.tBodies[0];
        while (body.rows.length > 0)
            body.deleteRow(0);
        var items = result.Data;
        for (var i = 0; i < items.length; i++) {
            var item = items[i], row = body.insertRow(-1), cell;
            if (list.allowDelete) {
                var check = el('input');
                check.type = 'checkbox';
                check.value = item.ID;
                row.insertCell(-1).appendChild(check);
            }
            for (var c = 0; c < list.columns.length; c++) {
                var column = list.columns[c];
                var text = column.value ? column.value(item) : item.MetaFields[column.field] || '';
                cell = row.insertCell(-1);
                if (c == 0)
                    cell.appendChild(link(text || item.MetaFields.Title || '(no name)', list.viewUrl.replace('{#ID#}', item.ID)));
                else
                    cell.appendChild(document.createTextNode(text));
            }
            cell = row.insertCell(-1);
            if (list.allowModify && !item.IsDisabled)
                cell.appendChild(link('Edit', list.editUrl.replace('{#ID#}', item.ID)));
            if (list.allowDelete) {
                cell.appendChild(document.createTextNode(' '));
                cell.appendChild(link('Delete', '#', (function (id) {
                    return function () { remove([id]); return false; };
                })(item.ID)));
            }
        }
        document.getElementById(list.empty).style.display = result.Count == 0 && list.page == 0 ? '' : 'none';
        pager(result.Count);
    }

    function pager(count) {
        var pages = Math.ceil(count / list.pageSize), div = document.getElementById(list.grid + '_pager');
        div.innerHTML = '';
        if (pages < 2)
            return;
        if (list.page > 0)
            div.appendChild(link('Previous', '#', function () { list.page--; load(); return false; }));
        div.appendChild(el('span', ' Page ' + (list.page + 1) + ' of ' + pages + ' '));
        if (list.page < pages - 1)
            div.appendChild(link('Next', '#', function () { list.page++; load(); return false; }));
    }

    function remove(ids) {
        if (ids.length == 0 || !confirm(ids.length == 1 ? 'Delete this item?' : 'Delete the ' + ids.length + ' selected items?'))
            return;
        var service = Telerik.Cms.Engine.Services.ContentService;
        if (ids.length == 1)
            service.DeleteContent(ids[0], list.provider, load, failed);
        else
            service.GroupDeleteContent(ids, list.provider, load, failed);
    }

    function selected() {
        var ids = [], boxes = document.getElementById(list.grid).getElementsByTagName('input');
        for (var i = 0; i < boxes.length; i++)
            if (boxes[i].type == 'checkbox' && boxes[i].checked)
                ids.push(boxes[i].value);
        return ids;
    }

    Sys.Application.add_load(function () {
        var button = document.getElementById(list.groupDelete);
        if (button && list.allowDelete)
            button.onclick = function () { remove(selected()); return false; };
        load();
    });
})();
</script>
