// Collapses every node of an archive tree when the page loads (ContentArchive with
// IsExpandedList off); the tree passes its element.
function treeCollapseAllNodes(tree)
{
    if (!tree)
        return;
    var lists = tree.getElementsByTagName("ul");
    for (var i = 0; i < lists.length; i++)
    {
        if (lists[i].parentNode != tree)
            lists[i].style.display = "none";
    }
    var toggles = tree.getElementsByTagName("span");
    for (var j = 0; j < toggles.length; j++)
    {
        if (toggles[j].className == "rtMinus")
            toggles[j].className = "rtPlus";
    }
}
