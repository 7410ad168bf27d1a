/*
 * Keeps the camera framing the average position of a target list made of every gear, the DropEggs
 * and SpawnEggs objects, and the eggs that Game_Manager adds and removes. Each late frame it turns
 * toward that centroid at no more than speedRotation degrees per second. It also moves toward a
 * point with the centroid's y and z. That point's x is distanceCameraInitiale plus the distance
 * between the first target and the centroid, so the view pulls back as targets spread out.
 */
using System.Collections.Generic;
using UnityEngine;

public class Camera_Controller : MonoBehaviour
{
    public Transform spawnEgg;
    public List<Transform> targets;

    public float speed;
    public float speedRotation;
    private Camera mainCam;

    public float distanceCameraInitiale;

    private void Start()
    {
        mainCam = Camera.main;
        SetInitialTargets();
        Vector3 newPos = WhereToLookAt(targets);
        mainCam.transform.position = new Vector3(mainCam.transform.position.x, newPos.y, newPos.z);
    }

    private void LateUpdate()
    {
        Vector3 newPos = WhereToLookAt(targets);
        float distanceFromEgg = 0f;
        transform.rotation =  Quaternion.RotateTowards(mainCam.transform.rotation, Quaternion.LookRotation((newPos - transform.position).normalized), speedRotation * Time.deltaTime);
        if (targets.Count > 1)
        {
            distanceFromEgg = (targets[0].position - newPos).magnitude;
        }
        transform.position = Vector3.MoveTowards(mainCam.transform.position, new Vector3(distanceCameraInitiale + distanceFromEgg, newPos.y, newPos.z), speed * Time.deltaTime);
    }

    Vector3 WhereToLookAt(List<Transform> targets)
    {
        Vector3 pos = Vector3.zero;

        if (targets.Count > 0)
        {
            foreach (Transform t in targets)
            {
                pos += t.position;
            }
            // Averages all target positions; an empty list returns the origin instead of dividing
            // by zero.
            pos /= targets.Count;
        }
        return pos;
    }

    void SetInitialTargets()
    {
        Engrenage_Controller[] engrenages = FindObjectsOfType<Engrenage_Controller>();
        foreach (Engrenage_Controller engrenage in engrenages)
            targets.Add(engrenage.transform);
        targets.Add(GameObject.Find("DropEggs").transform);
        targets.Add(GameObject.Find("SpawnEggs").transform);
    }
}
