// Stand-in for the EZ GUI asset (Above & Beyond Software): EZTransitionList, the transitions of
// a control, one per state change.
public class EZTransitionList
{
	public EZTransition[] list = new EZTransition[0];
}
