/*
 * Gives every derived component cached getters for its sibling components, a coroutine wrapper
 * that can return a typed result and hold on to exceptions, and a per-object named lock queue that
 * lets coroutines sharing an ID run one after another. StartCoroutine<T> builds a Coroutine<T>,
 * hands its InternalRoutine to Unity and returns the wrapper. The lock overload first creates the
 * LockQueue on demand and shares it with every locked wrapper started from this object.
 * InternalRoutine checks and updates that queue before, during and after stepping the caller's
 * routine. The empty virtual Unity messages let subclasses override them with base calls, and
 * OnDisable drops the queue when the object goes inactive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Toolbox
{
    public abstract class EnhancedBehaviour : MonoBehaviour
    {
#pragma warning disable 414
        /// <summary>
        /// Backing cache for the animation getter; NonSerialized keeps Unity from saving it, so
        /// each loaded instance starts empty and looks the component up on first use.
        /// </summary>
        [System.NonSerialized, HideInInspector] Animation _animation = null;
        /// <summary>
        /// Hides the inherited member with new. Unity's bool conversion treats a destroyed
        /// component as false, so a removed Animation is looked up again; when none is attached
        /// GetComponent returns null, nothing useful is cached, and every read repeats the search.
        /// </summary>
        public  new Animation animation
        {
            get
            {
                if (_animation)
                { return _animation; }

                return _animation = this.GetComponent<Animation>();
            }
        }
        /// <summary>
        /// Same lazy lookup-and-cache pattern as animation; the getters below differ only in
        /// component type.
        /// </summary>
        [System.NonSerialized, HideInInspector] AudioSource _audio = null;
        public  new AudioSource audio
        {
            get
            {
                if (_audio)
                { return _audio; }

                return _audio = this.GetComponent<AudioSource>();
            }
        }
        [System.NonSerialized, HideInInspector] Camera _camera = null;
        public  new Camera camera
        {
            get
            {
                if (_camera)
                { return _camera; }

                return _camera = this.GetComponent<Camera>();
            }
        }
        [System.NonSerialized, HideInInspector] Collider _collider = null;
        public  new Collider collider
        {
            get
            {
                if (_collider)
                { return _collider; }

                return _collider = this.GetComponent<Collider>();
            }
        }
        [System.NonSerialized, HideInInspector] Collider2D _collider2D = null;
        public  new Collider2D collider2D
        {
            get
            {
                if (_collider2D)
                { return _collider2D; }

                return _collider2D = this.GetComponent<Collider2D>();
            }
        }
        [System.NonSerialized, HideInInspector] ConstantForce _constantForce = null;
        public  new ConstantForce constantForce
        {
            get
            {
                if (_constantForce)
                { return _constantForce; }

                return _constantForce = this.GetComponent<ConstantForce>();
            }
        }
        [System.NonSerialized, HideInInspector] GUIText _guiText = null;
        public  new GUIText guiText
        {
            get
            {
                if (_guiText)
                { return _guiText; }

                return _guiText = this.GetComponent<GUIText>();
            }
        }
        [System.NonSerialized, HideInInspector] GUITexture _guiTexture = null;
        public  new GUITexture guiTexture
        {
            get
            {
                if (_guiTexture)
                { return _guiTexture; }

                return _guiTexture = this.GetComponent<GUITexture>();
            }
        }
        [System.NonSerialized, HideInInspector] HingeJoint _hingeJoint = null;
        public  new HingeJoint hingeJoint
        {
            get
            {
                if (_hingeJoint)
                { return _hingeJoint; }

                return _hingeJoint = this.GetComponent<HingeJoint>();
            }
        }
        [System.NonSerialized, HideInInspector] Light _light = null;
        public  new Light light
        {
            get
            {
                if (_light)
                { return _light; }

                return _light = this.GetComponent<Light>();
            }
        }
        [System.NonSerialized, HideInInspector] NetworkView _networkView = null;
        public  new NetworkView networkView
        {
            get
            {
                if (_networkView)
                { return _networkView; }

                return _networkView = this.GetComponent<NetworkView>();
            }
        }
        [System.NonSerialized, HideInInspector] ParticleEmitter _particleEmitter = null;
        public  new ParticleEmitter particleEmitter
        {
            get
            {
                if (_particleEmitter)
                { return _particleEmitter; }

                return _particleEmitter = this.GetComponent<ParticleEmitter>();
            }
        }
        [System.NonSerialized, HideInInspector] ParticleSystem _particleSystem = null;
        public  new ParticleSystem particleSystem
        {
            get
            {
                if (_particleSystem)
                { return _particleSystem; }

                return _particleSystem = this.GetComponent<ParticleSystem>();
            }
        }
        [System.NonSerialized, HideInInspector] Renderer _renderer = null;
        public  new Renderer renderer
        {
            get
            {
                if (_renderer)
                { return _renderer; }

                return _renderer = this.GetComponent<Renderer>();
            }
        }
        [System.NonSerialized, HideInInspector] Rigidbody _rigidbody = null;
        public  new Rigidbody rigidbody
        {
            get
            {
                if (_rigidbody)
                { return _rigidbody; }

                return _rigidbody = this.GetComponent<Rigidbody>();
            }
        }
        [System.NonSerialized, HideInInspector] Rigidbody2D _rigidbody2D = null;
        public  new Rigidbody2D rigidbody2D
        {
            get
            {
                if (_rigidbody2D)
                { return _rigidbody2D; }

                return _rigidbody2D = this.GetComponent<Rigidbody2D>();
            }
        }

        /// <summary>
        /// Created lazily by the lock overload of StartCoroutine and shared by every locked wrapper
        /// started on this object, so lock IDs order routines only within one object. OnDisable
        /// sets it back to null.
        /// </summary>
        private LockQueue LockedCoroutineQueue { get; set; }

        /// <summary>
        /// Wraps the routine so that the first yielded value whose runtime type is exactly T
        /// becomes the wrapper's Value. Unity runs InternalRoutine up to its first yield inside
        /// StartCoroutine, so a routine that yields a T at once has Value set before the wrapper's
        /// coroutine field is assigned.
        /// </summary>
        public Coroutine<T> StartCoroutine<T>(IEnumerator coroutine)
        {
            Coroutine<T> wrapper = new Coroutine<T>();
            wrapper.coroutine = this.StartCoroutine(wrapper.InternalRoutine(coroutine));
            return wrapper;
        }

        /// <summary>
        /// If another routine on this object already holds or waits on lockID, this one waits its
        /// turn for up to waitTime seconds (default 10); a waitTime of 0 makes it give up at once
        /// without running. Example: A and B both start with lockID "save"; A runs immediately,
        /// while B polls each frame and starts only after A finishes, throws, or yields a T.
        /// </summary>
        public Coroutine<T> StartCoroutine<T>(IEnumerator coroutine, string lockID, float waitTime=10f)
        {
            if(LockedCoroutineQueue == null)
            { LockedCoroutineQueue = new LockQueue(); }
            Coroutine<T> wrapper = new Coroutine<T>(lockID, waitTime, LockedCoroutineQueue);        
            wrapper.coroutine = this.StartCoroutine(wrapper.InternalRoutine(coroutine));
            return wrapper;
        }

        /// <summary>
        /// Handle for one wrapped routine: holds the value or exception it produced and, when built
        /// with the locking constructor, the ID, timeout and shared queue that InternalRoutine
        /// consults.
        /// </summary>
        public class Coroutine<T>
        {
            private T returnVal;
            private System.Exception e;   
            private string lockID;
            private float waitTime;
            private LockQueue lockedCoroutines;
            private bool lockable;
            /// <summary>
            /// Non-locking form; InternalRoutine skips all queue work.
            /// </summary>
            public Coroutine()
            {
                lockable = false;
            }
            public Coroutine(string lockID, float waitTime, LockQueue lockedCoroutines)
            {
                lockable = true;
                this.lockID = lockID;
                this.lockedCoroutines = lockedCoroutines;
                this.waitTime = waitTime;
            }

            /// <summary>
            /// Unity's handle for the running InternalRoutine, set by StartCoroutine&lt;T&gt;;
            /// yield on it from another coroutine to wait until Value is ready.
            /// </summary>
            public UnityEngine.Coroutine coroutine;

            /// <summary>
            /// Rethrows an exception caught while stepping the routine, or the timeout recorded
            /// while waiting for the lock; otherwise returns default(T) until a T has been yielded.
            /// </summary>
            public T Value
            {
                get {
                    if (e != null) { throw e; }
                    return returnVal; 
                }
            }

            /// <summary>
            /// Steps the caller's enumerator by hand instead of letting Unity run it, so that
            /// exceptions can be caught and a yielded T can end the routine. The lock checks run
            /// once, before the first step.
            /// </summary>
            public IEnumerator InternalRoutine(IEnumerator coroutine)
            {
                if (lockable && lockedCoroutines != null)
                {
                    // The ID is already held or awaited, so this routine appends itself to the
                    // queue and polls each frame until it reaches the head.
                    if (lockedCoroutines.Contains(lockID))
                    {
                        // A zero timeout means no wait: the routine exits before joining the
                        // queue, leaving Value at default(T) with no exception.
                        if (waitTime == 0f) { yield break; }
                        float starttime = Time.time;
                        float counter = 0f;

                        // Adding before polling reserves a place in line; list order keeps waiters
                        // in first-come order.
                        lockedCoroutines.Add(lockID, coroutine);
                         while (!lockedCoroutines.First(lockID, coroutine) 
                         && Time.time - starttime < waitTime) { yield return null; counter += Time.deltaTime; }

                         // counter sums the frame delta times spent waiting, so reaching waitTime
                         // means the loop ended on the time limit rather than on reaching the
                         // head. The routine leaves the queue so later waiters can move up, and
                         // reading Value will throw the timeout.
                         if (counter >= waitTime)
                         { 
                             string error = this.GetType().Name+": coroutine "+lockID+" bailing! due to timeout: "+counter;
                             Debug.LogError(error); 
                             this.e = new System.Exception(error); 
                             lockedCoroutines.Remove(lockID, coroutine);
                             yield break; 
                         }
                         
                    }
                    else { lockedCoroutines.Add(lockID, coroutine); }
                   
                }
                
                // Each pass advances the wrapped routine one step. Every path that ends it removes
                // its lock entry, so the next routine queued under the same ID can start.
                while (true)
                {
                    try
                    {   
                        // Normal completion with nothing of type T yielded, so Value stays
                        // default(T).
                        if (!coroutine.MoveNext()) { if (lockable) { lockedCoroutines.Remove(lockID, coroutine); } break; }
                    }
                    catch (System.Exception e)
                    {   this.e = e;
                        // The exception is stored rather than rethrown, so Unity keeps running and
                        // the error surfaces when Value is read.
                        Debug.LogError(this.GetType().Name+": caught Coroutine exception! "+ e.Message+"\n"+e.StackTrace);  
                        if(lockable){ lockedCoroutines.Remove(lockID, coroutine); }                      
                        break;
                    }
                    object yielded = coroutine.Current;
                    // Exact type match: a value of a subclass of T is passed to Unity as a yield
                    // instruction instead of being captured. Yielding a T stops the wrapped
                    // routine there, and its remaining code never runs.
                    if (yielded != null && yielded.GetType() == typeof(T))
                    { returnVal = (T)yielded; if(lockable) { lockedCoroutines.Remove(lockID, coroutine); } yield break; }
                    

                    // Anything else, such as null or a WaitForSeconds, goes back to Unity so the
                    // wrapped routine's waits still work.
                    yield return coroutine.Current;
                }
                
            }
        }

        /// <summary>
        /// Per-object table from lock ID to the routines holding or waiting on it, in arrival
        /// order; the head of each list is the one allowed to run.
        /// </summary>
        public class LockQueue
        {
            public LockQueue()
            {
                LockedCoroutines = new Dictionary<string, List<IEnumerator>>();
            }
            
            private Dictionary<string, List<IEnumerator>> LockedCoroutines { get; set; }

            public bool Contains(string lockID)
            {
                return LockedCoroutines.ContainsKey(lockID);
            }

            /// <summary>
            /// True only when coroutine sits at index 0 of the ID's list; false for an unknown ID
            /// or an empty list.
            /// </summary>
            public bool First(string lockID, IEnumerator coroutine)
            {
                bool bFirst = false;
                if(Contains(lockID) && LockedCoroutines[lockID].Count > 0)
                { bFirst = LockedCoroutines[lockID][0] == coroutine; }
                return bFirst;
            }

            /// <summary>
            /// Creates the list on first use of an ID. Adding the same enumerator twice keeps a
            /// single entry, so a routine keeps its original place.
            /// </summary>
            public void Add(string lockID, IEnumerator coroutine)
            {
                 if (!LockedCoroutines.ContainsKey(lockID)) {
                        LockedCoroutines.Add(lockID, new List<IEnumerator>()); }
                    if (!LockedCoroutines[lockID].Contains(coroutine)) 
                    { LockedCoroutines[lockID].Add(coroutine); }
            }

            /// <summary>
            /// Drops the ID entirely once its list is empty, so Contains turns false and the next
            /// routine under that ID runs without waiting. When that happens, the result reflects
            /// the key removal.
            /// </summary>
            public bool Remove(string lockID, IEnumerator coroutine)
            {
                bool removed = false;
                if (LockedCoroutines.ContainsKey(lockID)) {
                    if (LockedCoroutines[lockID].Contains(coroutine))
                    { removed = LockedCoroutines[lockID].Remove(coroutine); }

                    if (LockedCoroutines[lockID].Count == 0)
                    { removed = LockedCoroutines.Remove(lockID); }
                }
                return removed;
            }
        }
                 

        // Called when the script is first attached to a gameObject via AddComponent. 
        protected virtual void Reset() { }

        // Called after any of the public fields of this script on this gameObject are edited in the inspector.
        // NOTE - This is only called in editor.
        protected virtual void OnValidate() { }

        // Called when the script object is set up (after all GameObjects are initialized). 
        protected virtual void Awake() { }
        protected virtual void Start() { }
        protected virtual void OnEnable() { }
        /// <summary>
        /// Disabling only this component leaves activeInHierarchy true and keeps the queue.
        /// Overrides should call base.OnDisable to keep this reset.
        /// </summary>
        protected virtual void OnDisable()
        {
            // Deactivating the GameObject stops every coroutine on it, so no queued routine can
            // still release its lock.
            if (!gameObject.activeInHierarchy) { LockedCoroutineQueue = null; }
        }
        protected virtual void OnDestroy() { }        

        protected virtual void Update() { }

        protected virtual void LateUpdate() { }

        protected virtual void FixedUpdate() { }

        /// <summary>
        /// These messages return IEnumerator, which Unity runs as coroutines, so overrides can
        /// yield across frames; an override must keep the IEnumerator return type to replace them.
        /// </summary>
        protected virtual IEnumerator OnCollisionEnter(Collision hit)
        { yield return null; }

        protected virtual IEnumerator OnCollisionStay(Collision hit)
        { yield return null; }
    
        protected virtual IEnumerator OnCollisionExit(Collision hit)
        { yield return null; }
    
        protected virtual IEnumerator OnTriggerEnter(Collider hit)
        { yield return null; }
  
        protected virtual IEnumerator OnTriggerStay(Collider hit)
        { yield return null; }
    
        protected virtual IEnumerator OnTriggerExit(Collider hit)
        { yield return null; }

        protected virtual IEnumerator OnApplicationPause(bool pauseStatus)
        { yield return null; }

        protected virtual IEnumerator OnApplicationFocus(bool focusStatus)
        { yield return null; }

        protected virtual IEnumerator OnApplicationQuit()
        { yield return null; }
#pragma warning restore 414
    }

}
