/*
 * On the first trigger contact from a Player-tagged collider, hides this object, turns off its
 * collider and its canvas, and spawns SatToWand at its position; isHit stops a second contact from
 * spawning again.
 */
using UnityEngine;

public class HitSoundAndDisabe : MonoBehaviour
{
    private MeshRenderer meshRenderer;
    private SphereCollider sphereCollider;
    private bool isHit;
    public GameObject SatToWand;
    public Canvas canvas;
    void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        sphereCollider = GetComponent<SphereCollider>();
    }
    void OnTriggerEnter(Collider other)
    {
        if (!isHit && other.CompareTag("Player"))
        {
            isHit = true;
            meshRenderer.enabled = false;
            sphereCollider.enabled = false;
            canvas.enabled = false;
            Instantiate(SatToWand, transform.position, Quaternion.identity);
        }
    }
}
