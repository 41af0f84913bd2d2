/*
 * Keeps the management menu's event icons aligned by asking the open ManagementMenu panel to
 * realign whenever an icon is enabled or disabled.
 */
using UnityEngine;

public abstract class ManagementMenuEventIcon : AutoReferenceMonoBehaviour {
    protected virtual void OnEnable() {
        UpdateAlign();
    }

    protected virtual void OnDisable() {
        UpdateAlign();
    }

    protected void UpdateAlign() {
        ManagementMenu _panel = PanelControllerBase.GetPanel<ManagementMenu>();
        if (_panel != null) {
            _panel.UpdateAlignEvents();
        }
    }
}
