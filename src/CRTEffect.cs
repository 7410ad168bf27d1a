using UnityEngine;

[ExecuteInEditMode]
public class CRTEffect : MonoBehaviour
{
	public Material material;

	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		// Every frame passes through the material. There is no pass-through branch.
		Graphics.Blit (source, destination, material);
	}
}
