using UnityEngine;

public class WaterEffect : MonoBehaviour
{
    Material waterMaterial;
    public float waterSpeed;
    float offSet;

    // Use this for initialization
    void Start()
    {
        waterMaterial = gameObject.renderer.material;
        

    }

    // Update is called once per frame
    void Update()
    {
        // UV の移動処理
        if (waterMaterial)
        {
            // The offset changes by -waterSpeed per second without bound, scrolling the texture
            // along U.
            offSet += Time.deltaTime * -waterSpeed;
            renderer.material.SetTextureOffset("_MainTex", new Vector2(offSet, 0));
        }
    }
    
}
