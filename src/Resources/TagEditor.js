// The tag editor of a content item (ContentTagEditor): the item's tags are the list items of the
// tags list and, as "a;b;", the value of the selected tags field that is posted back with the form.
// TagEditor.Create receives the client ids of the editor's controls; the other functions are
// called by its links and buttons.
var TagEditor = {
    Create: function (editorId, newTagPanelId, showNewTagPanelId, yourTagsPanelId, allTagsPanelId, tagNameId,
        tagsListId, selectedTagsId, yourTagsListId, allTagsListId, allTagsAutoCompleteId) {
        var $ = function (id) { return document.getElementById(id); };
        TagEditor.editor = $(editorId);
        TagEditor.newTagPanel = $(newTagPanelId);
        TagEditor.yourTagsPanel = $(yourTagsPanelId);
        TagEditor.allTagsPanel = $(allTagsPanelId);
        TagEditor.tagName = $(tagNameId);
        TagEditor.tagsList = $(tagsListId);
        TagEditor.selectedTags = $(selectedTagsId);
        var allTags = $(allTagsAutoCompleteId).value;
        TagEditor.allTags = allTags ? allTags.split(';') : [];
        if (TagEditor.tagName) {
            TagEditor.tagName.setAttribute('list', allTagsAutoCompleteId + '_list');
            var options = document.createElement('datalist');
            options.id = allTagsAutoCompleteId + '_list';
            for (var i = 0; i < TagEditor.allTags.length; i++) {
                var option = document.createElement('option');
                option.value = TagEditor.allTags[i];
                options.appendChild(option);
            }
            TagEditor.editor.appendChild(options);
            TagEditor.tagName.onkeydown = function (e) {
                if ((e || window.event).keyCode == 13) { AddTag(); return false; }
            };
        }
    },

    Selected: function () {
        var value = TagEditor.selectedTags.value, tags = value.split(';'), result = [];
        for (var i = 0; i < tags.length; i++)
            if (tags[i])
                result.push(tags[i]);
        return result;
    },

    Save: function (tags) {
        TagEditor.selectedTags.value = tags.length == 0 ? '' : tags.join(';') + ';';
    },

    Show: function (panel) {
        var panels = [TagEditor.newTagPanel, TagEditor.yourTagsPanel, TagEditor.allTagsPanel];
        for (var i = 0; i < panels.length; i++)
            panels[i].style.display = panels[i] == panel && panel.style.display == 'none' ? '' : 'none';
    },

    Add: function (name) {
        name = name.replace(/^\s+|\s+$/g, '').replace(/;/g, '');
        var tags = TagEditor.Selected();
        if (!name || tags.indexOf(name) >= 0)
            return;
        tags.push(name);
        TagEditor.Save(tags);
        var item = document.createElement('li');
        item.appendChild(document.createTextNode(name + ' '));
        var remove = document.createElement('a');
        remove.href = '#';
        remove.appendChild(document.createTextNode('remove'));
        remove.onclick = function () { RemoveTag(item, name); return false; };
        item.appendChild(remove);
        TagEditor.tagsList.appendChild(item);
    }
};

function OnShowNewTagPanel() {
    TagEditor.Show(TagEditor.newTagPanel);
    if (TagEditor.newTagPanel.style.display != 'none')
        TagEditor.tagName.focus();
}

function OnCloseNewTagPanel() {
    TagEditor.newTagPanel.style.display = 'none';
}

function OnShowYourTags() {
    TagEditor.Show(TagEditor.yourTagsPanel);
}

function OnShowAllTags() {
    TagEditor.Show(TagEditor.allTagsPanel);
}

function AddTag() {
    var names = TagEditor.tagName.value.split(',');
    for (var i = 0; i < names.length; i++)
        TagEditor.Add(names[i]);
    TagEditor.tagName.value = '';
    TagEditor.tagName.focus();
}

function AddTagFromList(name) {
    TagEditor.Add(name);
}

function RemoveTag(item, name) {
    var tags = TagEditor.Selected(), kept = [];
    for (var i = 0; i < tags.length; i++)
        if (tags[i] != name)
            kept.push(tags[i]);
    TagEditor.Save(kept);
    item.parentNode.removeChild(item);
}
