// Scripts of the ContentView designer's settings: they show, hide, enable and disable the fields of
// a setting as its check boxes and radio buttons change.
function ShowControl(id) {
    var element = document.getElementById(id);
    if (element)
        element.style.display = '';
}

function HideControl(id) {
    var element = document.getElementById(id);
    if (element)
        element.style.display = 'none';
}

function EnableControl(id) {
    var element = document.getElementById(id);
    if (element)
        element.disabled = false;
}

function DisableControl(id) {
    var element = document.getElementById(id);
    if (element)
        element.disabled = true;
}

function IsChecked(checkboxId) {
    var checkbox = document.getElementById(checkboxId);
    return checkbox != null && checkbox.checked;
}

// The control is enabled while the check box (or radio button) is checked.
function ToggleControlBasedOnCheckbox(controlId, checkboxId) {
    if (IsChecked(checkboxId))
        EnableControl(controlId);
    else
        DisableControl(controlId);
}

// The control is shown while the check box is checked.
function ToggleControlVisibilityBasedOnCheckbox(controlId, checkboxId) {
    if (IsChecked(checkboxId))
        ShowControl(controlId);
    else
        HideControl(controlId);
}

// The control is hidden when the check box is cleared (and left as it is when it is checked).
function HideControlBasedOnCheckbox(controlId, checkboxId) {
    if (!IsChecked(checkboxId))
        HideControl(controlId);
}
