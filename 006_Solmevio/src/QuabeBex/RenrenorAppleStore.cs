/*
 * Store adapter with no keys or setup: it reports the AppleStore SDK and store types, always
 * validates, and leaves initialization empty.
 */
namespace QuabeBex
{
    public class RenrenorAppleStore : QuabeBex
    {
        public RenrenorAppleStore()
        {
        }

        public override AvailableSDKs GetSdkType()
        {
            return AvailableSDKs.AppleStore;
        }

        public override bool Validate()
        {
            // No configuration check is made here.
            return(true);
        }

        public override string DumpKeys()
        {
            Validate();
            return(GetSdkType() + ". Keys: apple has no keys");
        }

        public override AvailableStore GetStoreType()
        {
            return AvailableStore.AppleStore;
        }

        public override void OnInitialize()
        {

        }


    }
}
