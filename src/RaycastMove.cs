/*
 * Each frame casts a ray along this object's forward axis. objectToMove goes to the first hit on
 * layerMask within raycastDistance, or to full range when nothing is hit. The LineRenderer is
 * drawn from this object to that point.
 */
using UnityEngine;

public class RaycastMove : MonoBehaviour
{
    public GameObject objectToMove;
    public float raycastDistance = 100f;
    public LayerMask layerMask;
    public Material lineMaterial;

    private LineRenderer lineRenderer;

    void Start()
    {
        // Both line ends start at this object, so the line has zero length until the first Update.
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.material = lineMaterial;
        lineRenderer.SetPosition(0, transform.position);
        lineRenderer.SetPosition(1, transform.position);
    }

    void Update()
    {
        Ray ray = new Ray(transform.position, transform.forward);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, raycastDistance, layerMask))
        {
            objectToMove.transform.position = hit.point;
            lineRenderer.SetPosition(0, transform.position);
            lineRenderer.SetPosition(1, hit.point);
        }
        else
        {
            objectToMove.transform.position = transform.position + transform.forward * raycastDistance;
            lineRenderer.SetPosition(0, transform.position);
            lineRenderer.SetPosition(1, transform.position + transform.forward * raycastDistance);
        }
    }
}
