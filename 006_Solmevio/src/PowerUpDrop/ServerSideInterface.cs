/*
 * Reports power-up drops and pickups to the web service through coroutines run by Scheduler.
 * Resource bonuses outside replay playback are retried once per second until the server answers
 * with passed equal to 1; every other effect is reported once without waiting for an answer. A
 * drop stays hidden until its report is done, and a pickup raises the OnPowerupCollect event only
 * after its report.
 */
using System.Collections;
using UnityEngine;

namespace PowerUpDrop {
    public class ServerSideInterface : PowerUpDrop.IServerSideInterface {
        /// <summary>
        /// One shared instance created with the class, exposed through Instance.
        /// </summary>
        private static ServerSideInterface m_Instance = new ServerSideInterface();
        public ServerSideInterface() { }

        public void InformAboutDrop(DropSystem.IDrop<IEffect> effect) {
            Scheduler.Execute(InformAboutDropRequest(effect));
        }

        public void InformAboutPickup(IEffect effect) {
            Scheduler.Execute(InformAboutPickupRequest(effect));
        }

        protected IEnumerator InformAboutDropRequest(DropSystem.IDrop<IEffect> effect) {
            // We need to do the drop, but keep it hidden before the webservice call. This way we are
            // sure that, after the call, we are able to dispose of the Drop if the call fails
            effect.SetVisible(false);
            int iId = effect.Content.Id;

            if (RequiresServerCheck(effect.Content))
            {
                bool bRequestFinished = false;
                bool bRequesting;
                // The loop body runs at least once: it waits while the request is in flight, then
                // always sleeps one second, even after a success, before checking
                // bRequestFinished.
                do
                {
                    bRequesting = true;
                    WebServiceHandler.GetInstance().InformAboutPowerupDrop(iId, delegate (int passed, string act, string result, JsonObjectHelper resultJson) {
                        bRequesting = false;
                        if (passed == 1)
                            bRequestFinished = true;
                    });

                    while (bRequesting)
                        yield return null;

                    yield return new WaitForSeconds(1f);
                } while (!bRequestFinished);
            }
            else
            {
                // A null callback sends the report without waiting, so DropIt runs without a
                // reply.
                WebServiceHandler.GetInstance().InformAboutPowerupDrop(iId, null);
            }

            if (effect != null)
                effect.DropIt(-1);
        }

        protected IEnumerator InformAboutPickupRequest(IEffect effect) {
            int iId = effect.Id;

            if (RequiresServerCheck(effect))
            {
                bool bRequestFinished = false;
                bool bRequesting;
                // Same retry as for drops, written as a while loop; it behaves the same because
                // bRequestFinished starts false.
                while (!bRequestFinished)
                {
                    bRequesting = true;
                    WebServiceHandler.GetInstance().InformAboutPowerupPickup(iId, delegate (int passed, string act, string result, JsonObjectHelper resultJson) {
                        bRequesting = false;
                        if (passed == 1)
                            bRequestFinished = true;
                    });

                    while (bRequesting)
                        yield return null;

                    yield return new WaitForSeconds(1f);
                }
            }
            else
            {
                WebServiceHandler.GetInstance().InformAboutPowerupPickup(iId, null);
            }

            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnPowerupCollect, new object[] { effect });
        }

        protected bool RequiresServerCheck(IEffect effect)
        {
            // Only CrystalBonus, ThoriumBonus and OilBonus need a confirmed report, and not while
            // a replay is playing.
            if (effect is Effects.CrystalBonus || effect is Effects.ThoriumBonus || effect is PowerUpDrop.Effects.OilBonus)
            {
                return !ReplaySystem.Instance.IsPlaying;
            }
            return false;
        }

        public static ServerSideInterface Instance {
            get {
                return m_Instance;
            }
        }
    }
}
