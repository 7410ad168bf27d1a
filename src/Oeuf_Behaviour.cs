using System;
using UnityEngine;

// The egg: counts itself on the scene, is validated when it reaches the babies, and reports its
// destruction so that Game_Manager counts it out and the camera stops following it.
public class Oeuf_Behaviour : MonoBehaviour
{
    public static int nbEggOnScene;

    public static event Action<GameObject> OnEggValidation;
    public static event Action<GameObject> OnEggDestruction;

    void Start()
    {
        nbEggOnScene++;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.name == "DropEggs")
        {
            OnEggValidation?.Invoke(gameObject);
            Destroy(gameObject);
        }
    }

    // Fallen off the gears and out of the camera's view.
    void OnBecameInvisible()
    {
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        OnEggDestruction?.Invoke(gameObject);
    }
}
