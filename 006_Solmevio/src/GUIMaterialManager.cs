/*
 * Swaps the main texture of the listed materials to a given quality level and manages one instance
 * of a prefab. SetTextureQuality passes the level to each MaterialInfo, which builds a Resources
 * path from its texture name and the level and loads the texture. DetectQuality maps the screen
 * height to levels 1 to 3, which callers can pass to SetTextureQuality.
 */
using UnityEngine;

public class GUIMaterialManager:MonoBehaviour 
{
    [SerializeField]
    protected GUIMaterialManager.MaterialInfo[] m_MaterialInfo;

    [SerializeField]
    protected GameObject m_Prefab;
    protected GameObject m_pPrefabInstance;

    public void SetTextureQuality (int iQuality)
    {
        // Null entries in the serialized array are skipped.
        for (int iii = 0; iii < m_MaterialInfo.Length; ++iii)
        {            
            if(m_MaterialInfo[iii] != null)
            {
                m_MaterialInfo[iii].SetQuality(iQuality);
            }
        }
    }

    public int DetectQuality ()
    {        
        int iResult = 0;

        // For example, a height of 800 gives 3, 720 gives 2 because it is not above 720 but is
        // above 640, and 640 gives 1.
        if (Screen.height > 720)
        {
            iResult = 3;
        }
        else if (Screen.height > 640)
        {
            iResult = 2;
        }
        else
        {
            iResult = 1;
        }

        return iResult;
    }
    
    
    
    public void CreatePrefabInstance (bool bForce = false)
    {
        if (bForce)
        {
            DeletePrefabInstance();
            // Unity's Destroy takes effect at the end of the frame, so the field is cleared here
            // to let the check below create a new instance at once.
            m_pPrefabInstance = null;
        }
        
        if (m_pPrefabInstance == null)
        {
            m_pPrefabInstance = (GameObject)Instantiate(m_Prefab, Vector3.zero, Quaternion.identity);
            // Removes the "(Clone)" suffix that Instantiate adds to the name.
            m_pPrefabInstance.name = m_pPrefabInstance.name.Replace("(Clone)", string.Empty);
        }
    }
    
    
    public void DeletePrefabInstance ()
    {
        if (m_pPrefabInstance != null)
        {
            // The field is not cleared here; only a forced CreatePrefabInstance sets it to null.
            Destroy(m_pPrefabInstance);
        }
    }
    
    
    
    
    [System.Serializable]
    public class MaterialInfo
    {
        /// <summary>
        /// With name "Atlas" and quality 2, the path becomes "Prefabs/GUI/Textures/Atlas2".
        /// </summary>
        public const string TEXTURE_PATH = "Prefabs/GUI/Textures/<Name><Quality>";
        
        public string m_sTextureName;
        public Material m_pMaterial;
        
        public void SetQuality (int iQuality)
        {
            if (m_pMaterial == null)
            {
                return;
            }
            
            Texture pTexture = GetTexture(iQuality);
            
            // If the load fails, the material keeps its current texture and the failure is only
            // logged.
            if (pTexture != null)
            {
                m_pMaterial.mainTexture = pTexture;
            }
        }
        
        public Texture GetTexture (int iQuality)
        {
            string sPath = TEXTURE_PATH.Replace("<Name>", m_sTextureName)
                                                  .Replace("<Quality>", iQuality.ToString());            
            Texture pTexture = (Texture)Resources.Load(sPath, typeof(Texture));
            
            if (pTexture == null)
            {
                Debug.LogError("Failed to load texture at resources path: " + sPath);
            }
            
            return pTexture;
        }
    }
}
