/*
 * Scrolls a material's texture by adding rate times frame time to an offset every late update.
 */
using UnityEngine;

public class ScrollBehaviour : MonoBehaviour
{
    public int materialIndex = 0;
    public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
    public string textureName = "_MainTex";
        
    Vector2 uvOffset = Vector2.zero;

    void LateUpdate() 
    {
        // The offset grows even while the renderer is disabled, so hidden time still moves the
        // scroll.
        uvOffset += ( uvAnimationRate * Time.deltaTime );
        if( GetComponent<Renderer>().enabled )
        {
            GetComponent<Renderer>().materials[ materialIndex ].SetTextureOffset( textureName, uvOffset );
        }
    }
}
