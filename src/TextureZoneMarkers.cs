/*
 * Treats child transforms named after textures as markers for the texture on the mesh's shared
 * material. Setting a texture returns the child with the same name, or this transform when no such
 * child exists. UpdateActiveMarker shows only the child that matches the current texture name.
 * Awake calls Init, also in edit mode, to cache the material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TextureZoneMarkers:ActiveComponent
{    
    Material _mat;

    void Awake()
    {
        Init();
    }

    protected override void OnInit()
    {
        base.OnInit();
        // sharedMaterial is the material asset itself, so texture changes reach every renderer
        // using it.
        _mat = GetComponent<MeshRenderer>().sharedMaterial;
        
    }

    public Transform SetTextureAndGetMarker(Texture tex)
    {
        _mat.mainTexture = tex;
		return GetMarker(tex != null ? tex.name : string.Empty);
    }

    public string GetTextureName()
    {
		return _mat.mainTexture != null ? _mat.mainTexture.name : string.Empty;
    }

    public Transform GetMarker(string textureName)
    {
        Transform child = transform.FindChild(textureName);

        if (child != null)
        {
            return child;
        }
        return this.transform;
    }

    public bool IsMarkerExists(string textureName)
    {
        return transform.FindChild(textureName) != null;
    }

    public Transform AddMarker(string textureName)
    {
        if (!IsMarkerExists(textureName))
        {
            GameObject marker = new GameObject(textureName);
            marker.transform.parent = transform;
            marker.transform.localPosition = Vector3.zero;
            return marker.transform;
        }
        return null;
    }

    public void UpdateActiveMarker()
	{
		SetActiveMarker(GetTextureName());
	}

    void SetActiveMarker(string textureName)
    {
        foreach (Transform t in transform)
        {
            // Hides every child whose name differs from textureName.
            t.gameObject.SetActive(t.name == textureName);
        }
    }
}
