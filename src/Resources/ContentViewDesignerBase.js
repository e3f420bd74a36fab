// Script of the ContentView designer: its presentation modes. One mode is selected at a time; the
// settings of the selected mode are shown and those of the others hidden. The hidden fields tell the
// server which mode is selected (its ID and client ID) and, by a new value, that the user changed it.
var DesignerBase = {
    modes: [],

    Create: function (selectedModeIdFieldId, selectedModeClientIdFieldId, designerIsDirtyId) {
        DesignerBase.modeIdField = document.getElementById(selectedModeIdFieldId);
        DesignerBase.modeClientIdField = document.getElementById(selectedModeClientIdFieldId);
        DesignerBase.dirtyField = document.getElementById(designerIsDirtyId);
        DesignerBase.modes = [];
    },

    Show: function () {
        var selected = DesignerBase.modeClientIdField.value;
        for (var i = 0; i < DesignerBase.modes.length; i++) {
            var mode = DesignerBase.modes[i];
            var isSelected = mode.clientId == selected;
            var element = document.getElementById(mode.clientId);
            if (element) {
                element.className = isSelected && mode.selectedCssClass ? mode.selectedCssClass : mode.cssClass;
                var radios = element.getElementsByTagName('input');
                for (var j = 0; j < radios.length; j++)
                    if (radios[j].type == 'radio')
                        radios[j].checked = isSelected;
            }
            var settings = document.getElementById(mode.settingsClientId);
            if (settings)
                settings.style.display = isSelected ? '' : 'none';
        }
    }
};

function AddMode(modeClientId, settingsClientId, cssClass, selectedCssClass) {
    DesignerBase.modes.push({ clientId: modeClientId, settingsClientId: settingsClientId, cssClass: cssClass, selectedCssClass: selectedCssClass });
    DesignerBase.Show();
}

function ChangeMode(modeClientId, modeId) {
    if (DesignerBase.modeClientIdField.value == modeClientId)
        return;
    DesignerBase.modeIdField.value = modeId;
    DesignerBase.modeClientIdField.value = modeClientId;
    DesignerBase.dirtyField.value = new Date().getTime();
    DesignerBase.Show();
}
