using UnityEngine;
using System.Collections;

namespace Toolbox
{

    /// <summary>
    /// Fades alpha values of both Mesh and Sprite
    /// </summary>
    public class Fade : EnhancedBehaviour
    {
        /// <summary>
        /// Read only in Awake, so changing it afterwards does not change which renderers are faded.
        /// </summary>
        [SerializeField, Tooltip("Check this if you want to fade inactive elements.")]
        private bool m_bFadeInactive;
        [SerializeField, Tooltip("Check this if you want to use Time.unscaledDeltaTime to perform the fade.")]
        private bool m_bUseUnscaledTime;
        
        private MeshRenderer[] m_lMeshRenderers;                                              //All our mesh renderers
        private SpriteRenderer[] m_lSpriteRenderers;                                          //All our sprite renderers
        
        private float m_fAlpha = 0;                                                        //Our current fade's alpha

        // Called when the script object is set up (after all GameObjects are initialized). 
        protected override void Awake()
        {
            // Renderers are collected once, so children added after Awake are not faded.
            m_lMeshRenderers = this.GetComponentsInChildren<MeshRenderer>(m_bFadeInactive);
            m_lSpriteRenderers = this.GetComponentsInChildren<SpriteRenderer>(m_bFadeInactive);
        }
        
        /// <summary>
        /// Public function to perform the fade
        /// </summary>
        public IEnumerator FadeTo(float fStartAlpha, float fEndAlpha, float fDuration)
        {
            // Run this with StartCoroutine. A duration of zero or less skips the loop and applies
            // the end alpha at once.
            float fElapsedTime = 0.0f;
            //...while we should be lerping (the elapsed time is less than the duration)...
            while (fElapsedTime < fDuration)
            {
                // Coroutines keep running while the component is disabled. This check freezes both
                // alpha and elapsed time until the component is enabled again.
                if(this.enabled)
                {
                    //Update our alpha value
                    m_fAlpha = Mathf.Lerp(fStartAlpha, fEndAlpha, fElapsedTime / fDuration);
                    FadeToAlpha();      //Apply fade

                    //Increase the elapsed time by the frame's delta time
                    float fDeltaTime = m_bUseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                    // Clamping to the duration makes the last step land exactly on it. With
                    // duration 1, elapsed 0.98 and delta 0.05, elapsed becomes 1 and the loop
                    // ends.
                    fElapsedTime = Mathf.MoveTowards(fElapsedTime, fDuration, fDeltaTime);
                }
                
                yield return null;
            }
            
            //Save the current alpha value
            m_fAlpha = fEndAlpha;

            FadeToAlpha();              //Apply fade

            yield return null;
        }
        
        /// <summary>
        /// Fade to appropriate alpha values using m_fAlpha.
        /// </summary>
        private void FadeToAlpha()
        {
            //Apply our alpha to all the attached mesh renderers

            if (m_lMeshRenderers != null)
            {
                for (int i = 0; i < m_lMeshRenderers.Length; i++)
                {
                    MeshRenderer rMesh = m_lMeshRenderers[i];
                    
                    if (rMesh != null)
                    {
                        //If we've got a material with a color property, update the alpha...
                        if (rMesh.material != null && rMesh.material.HasProperty("_Color"))
                        {
                            // Reading material gives this renderer its own material copy, so
                            // objects sharing the original are not faded. Only materials with a
                            // _Color property change.
                            Color currentColour = rMesh.material.color;
                            currentColour.a = m_fAlpha;
                            rMesh.material.color = currentColour;
                        }
                    }
                }
            }

            //Apply our alpha to all the attached sprite renderers
            if (m_lSpriteRenderers != null)
            {
                for (int i = 0; i < m_lSpriteRenderers.Length; i++)
                {
                    SpriteRenderer rSprite = m_lSpriteRenderers[i];
                    
                    if (rSprite != null)
                    {
                        // Only alpha changes, and the sprite's RGB tint is kept.
                        Color currentColour = rSprite.color;
                        currentColour.a = m_fAlpha;
                        rSprite.color = currentColour;
                    }
                }
            }
        }
    }

}
