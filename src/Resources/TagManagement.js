// Scripts of the tag lists: the rename and delete actions of a tag show while the pointer is over
// the tag, and the rename form opens and closes in place.
function TagActions(container) {
    var actions = [];
    for (var child = container.firstChild; child; child = child.nextSibling)
        if (child.nodeType == 1 && child.tagName == 'A')
            actions.push(child);
    return actions;
}

function OnTagContainer_MouseOver(container) {
    var actions = TagActions(container);
    for (var i = 0; i < actions.length; i++)
        actions[i].style.display = '';
}

function OnTagContainer_MouseOut(container) {
    var actions = TagActions(container);
    for (var i = 0; i < actions.length; i++)
        actions[i].style.display = 'none';
}

function TagRenameContainer(element) {
    while (element && element.tagName != 'LI')
        element = element.parentNode;
    if (!element)
        return null;
    var divs = element.getElementsByTagName('DIV');
    return divs.length > 0 ? divs[0] : null;
}

function OnShowRename(link) {
    var container = TagRenameContainer(link);
    if (container)
        container.style.display = '';
}

function OnCancelRenameTag(link) {
    var container = TagRenameContainer(link);
    if (container)
        container.style.display = 'none';
}
