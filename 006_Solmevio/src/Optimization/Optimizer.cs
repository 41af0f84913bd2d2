/*
 * Keeps one lazily created Optimizer that forwards barrier building events to a single
 * BarriersArray. InitOptimizationsForManagement creates that array and parents its GameObject
 * under an "Optimizer" root. The selection, placement and confirmation handlers dereference
 * m_pBigBarrier, so they expect that call to have run first. A flag set by
 * SetBarrierLimitInsertionReached is consumed by the next HandleConfirmBuilding.
 */
using UnityEngine;
using System;

namespace Optimization
{
    public class Optimizer
    {
        private static Optimizer m_pInstance;
        private BarriersArray m_pBigBarrier;
        private GameObject m_pGameObject;
        private bool bIsBarrierLimitInsertionReached = false;

        /// <summary>
        /// Runs pAction synchronously; the generic form passes its result back unchanged.
        /// </summary>
        public static void ProfileIt(string sTag, Action pAction)
        {
            pAction();
        }

        public static T ProfileIt<T>(string sTag, Func<T> pAction)
        {
            T oResult = pAction();
            return oResult;
        }

        // ----------- Singleton ---------- //
        public Optimizer() { }

        public static Optimizer GetInstance()
        {
            if (!HasInstance())
                m_pInstance = new Optimizer();
            return m_pInstance;
        }

        public static bool HasInstance() { return m_pInstance != null; }
        // -------------------------------- //


        public void InitOptimizationsForManagement()
        {
            m_pBigBarrier = new BarriersArray();
            AddGameObject(m_pBigBarrier.gameObject);
        }

        private void AddGameObject(GameObject pGameObject)
        {
            // The root is created on the first add and reused for every later one.
            if (m_pGameObject == null)
                CreateGameObjectRoot();
            pGameObject.transform.parent = m_pGameObject.transform;
        }

        private void CreateGameObjectRoot()
        {
            // Creates the Optimizer GameObject to facilitate the
            // maintance of the proper hierachy on building managament
            m_pGameObject = new GameObject("Optimizer");
            m_pGameObject.transform.position = Vector3.zero;
            m_pGameObject.transform.rotation = Quaternion.identity;
        }

        public void A_BarrierHasBeenSelected(params BaseBuilding[] vBaseBuilding)
        {
            // A single building that has no slot in the array is ignored; with several buildings,
            // all of them go to DegenerateSubMesh without this check.
            if (vBaseBuilding.Length == 1 && !m_pBigBarrier.IsRegistered(vBaseBuilding[0]))
                return;
            m_pBigBarrier.DegenerateSubMesh(vBaseBuilding);
        }

        public void A_BarrierHasBeenDeselected(params BaseBuilding[] vBaseBuilding)
        {
        }

        public void HandleConfirmBuilding(params BaseBuilding[] vBaseBuilding)
        {
            m_pBigBarrier.Insert(null, vBaseBuilding);
            // Clearing the flag here means only the confirmation right after
            // SetBarrierLimitInsertionReached restores the first building's sub mesh.
            if (bIsBarrierLimitInsertionReached)
            {
                bIsBarrierLimitInsertionReached = false;
                m_pBigBarrier.RestoreBarrierSubMesh(vBaseBuilding[0]);
            }
        }

        public void SetBarrierLimitInsertionReached()
        {
            bIsBarrierLimitInsertionReached = true;
        }

        public void HandleOnPlaceBarrier(params BaseBuilding[] vBaseBuildings)
        {
            // Only the first building's registration is checked, so at least one building must be
            // passed.
            if (!m_pBigBarrier.IsRegistered(vBaseBuildings[0]))
                return;
            m_pBigBarrier.Update(null, vBaseBuildings);
        }

        public void HandleBarrierSetSelected(bool bIsSelected, BaseTower pBaseTower)
        {
            // Acts only on a change, either selecting a tower that is not yet selected or
            // deselecting one that is, and only when exactly one building is selected in total.
            if (bIsSelected && !pBaseTower.IsSelected())
            {
                if (ManagementInputReceiver.GetInstance().GetSelectedBuildingAll().Length == 1)
                    A_BarrierHasBeenSelected(pBaseTower);
            }
            else if (!bIsSelected && pBaseTower.IsSelected())
            {
                if (ManagementInputReceiver.GetInstance().GetSelectedBuildingAll().Length == 1)
                    A_BarrierHasBeenDeselected(pBaseTower);
            }
        }
    }
}
