// Stand-in for the EZ GUI asset (Above & Beyond Software): UIPanel, the usual panel; it does what
// UIPanelBase does.
public class UIPanel : UIPanelBase
{
}
