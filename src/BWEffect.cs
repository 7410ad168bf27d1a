/*
 * Camera image effect that blits each frame through the Hidden/BWDiffuse shader with intensity
 * passed as _bwBlend; at exactly zero intensity it copies the frame unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BWEffect : MonoBehaviour
{
	public float intensity;
	private Material material;

	void Awake () {
		material = new Material( Shader.Find("Hidden/BWDiffuse") );
	}

	void OnDestroy () {
		DestroyImmediate(material);
	}

	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		if (intensity == 0 ) {
			Graphics.Blit(source, destination);
		} else {
			material.SetFloat("_bwBlend", intensity);
			Graphics.Blit (source,destination, material);
		}
	}
}
