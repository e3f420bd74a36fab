// Scripts of the categories view: shows or hides the form of a category (rename and move, add a
// sub-category) whose element id is given.
function ToggleDiv(id) {
    var div = document.getElementById(id);
    if (div)
        div.style.display = div.style.display == 'none' ? '' : 'none';
}
