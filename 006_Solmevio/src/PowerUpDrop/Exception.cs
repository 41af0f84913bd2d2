/*
 * Message-only exception for the power-up drop code, thrown when a Drop is enabled without a
 * collider.
 */
using System;

namespace PowerUpDrop{
    public class Exception : System.Exception {
        // Constructors
        public Exception(string msg)
            : base(msg) {
        }
    }
}
