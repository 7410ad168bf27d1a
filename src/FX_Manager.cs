/*
 * Plays one clip, chosen by index, on a fresh copy of a prefab that holds an AudioSource, then
 * destroys that copy after three seconds.
 */
using UnityEngine;

public class FX_Manager : MonoBehaviour
{
    public GameObject prefab_FX_Player;

    public AudioClip[] clips;

    public void PlaySound(int clipIndex)
    {
        GameObject objTemporaire = Instantiate(prefab_FX_Player);
        AudioSource source = objTemporaire.GetComponent<AudioSource>();
        source.clip = clips[clipIndex];
        source.Play();
        Destroy(objTemporaire, 3f);
    }
    
}
