/*
 * Pairs a pickup time with a list of destruction values. The constructor copies the given list,
 * but DestructionMapping returns that copy itself, so callers can still change it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PowerUpDrop{
    public struct RulesData {
        // Constructors
        public RulesData(float pickupTime, List<float> destructionMapping) {
            m_PickupTime = pickupTime;
            // Passing null throws here, because List's copy constructor rejects null.
            m_DestructionMapping = new List<float>(destructionMapping);
        }

        // Properties
        public float PickupTime { get { return m_PickupTime; } }
        public List<float> DestructionMapping { get { return m_DestructionMapping; } }

        // ----- Private fields -----
        float m_PickupTime;
        List<float> m_DestructionMapping;
    }
}
