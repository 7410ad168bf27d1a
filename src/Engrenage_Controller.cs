/*
 * Drives one gear that spins about its own forward axis at angle degrees per second while not
 * hacked. In manual mode the arrow keys turn it; otherwise it turns continuously in the sign given
 * by isAutomatique. A child light and a capsule mesh material show its mode. Game_Manager sets
 * isHacked, and calling UpdateState refreshes that feedback; nothing here updates it by itself.
 */
using UnityEngine;

public class Engrenage_Controller : MonoBehaviour
{
    public bool isGrand = true;
    public float angle;
    public int isAutomatique; // 0 = classique. 1 / -1 = auto
    public bool isHacked;
    public Material[] states;

    public Light feedBackActif_light;
    public MeshRenderer feedBackActif_material;

    // Start is called before the first frame update
    void Start()
    {
        feedBackActif_light = GetComponentInChildren<Light>();
        // The feedback mesh is the MeshRenderer on the object of the first child CapsuleCollider;
        // both lookups must succeed before UpdateState uses them.
        feedBackActif_material = GetComponentInChildren<CapsuleCollider>().gameObject.GetComponent<MeshRenderer>();
        UpdateState();
    }

    // Update is called once per frame
    void Update()
    {
        if (!isHacked)
        {
            switch (isAutomatique)
            {
                // Holding both arrows applies both turns in the same frame, so they cancel out.
                case 0:
                    if (Input.GetKey(KeyCode.LeftArrow))
                    {
                        transform.RotateAround(transform.position, transform.forward, -angle * Time.deltaTime);
                    }
                    if (Input.GetKey(KeyCode.RightArrow))
                    {
                        transform.RotateAround(transform.position, transform.forward, angle * Time.deltaTime);
                    }
                    break;

                case 1:
                    transform.RotateAround(transform.position, transform.forward, angle * Time.deltaTime);
                    break;

                case -1:
                    transform.RotateAround(transform.position, transform.forward, -angle * Time.deltaTime);
                    break;
                default:
                    Debug.LogErrorFormat("La valeur attribuee a isAutomatique n'est pas valide. GameObject : {0}", this.gameObject.name);
                    break;
            }
        }
    }


    // -- MISE A JOUR ETAT ENGRENAGE --
    // changer couleur lampe et materiau capsule
    public void UpdateState()
    {
        // Slot use: states[2] for unhacked automatic gears, states[0] with a red light for hacked
        // ones, states[1] for unhacked manual ones, so the array needs at least three entries.
        if (!isHacked && isAutomatique != 0)
        {
            feedBackActif_light.color = Color.green;
            feedBackActif_material.materials = new[] { states[2] };
        }
        else if (isHacked)
        {
            feedBackActif_light.color = Color.red;
            feedBackActif_material.materials = new[] { states[0] };
        }
        else
        {
            feedBackActif_light.color = Color.green;
            feedBackActif_material.materials = new[]{states[1]};
        }
        
    }
}
