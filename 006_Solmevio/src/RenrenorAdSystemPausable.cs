/// <summary>
/// Joins RenrenorPausable only after OnAdSystemInitialized carries a true bool as parameter 0, then
/// restarts the ads' startup-cooldown clock. It reports itself as executing for as long as an ad is
/// playing.
/// </summary>
public class RenrenorAdSystemPausable : UnityEngine.MonoBehaviour, IPausable
{
    protected void Awake()
    {
        RenrenorTriggerManager.AddEvent( RenrenorTriggerManager.EVENT.OnAdSystemInitialized, AdSystemInitialized );
    }

    private void AdSystemInitialized( RenrenorTriggerEvent pEvent )
    {
        if( pEvent.HasParam<bool>( 0 ) )
        {
            bool bInited = pEvent.GetParam<bool>( 0 );
            if( bInited )
            {
                InitializePausable();
            }
        }
    }

    public void InitializePausable()
    {
        RenrenorPausable.GetInstance().AddPausable( this );
        RenrenorDirect.Ads.ResetTimeAdSystemWasInitialized();
    }

    public bool IsExecuting()
    {
        return RenrenorDirect.Ads.IsPlayingAd();
    }
}
