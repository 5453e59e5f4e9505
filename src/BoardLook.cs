/*
 * Each LateUpdate eases this object's rotation toward facing lookTarget and moves its position
 * toward followTarget, which SatelliteManager sets to the selected satellite. The negative
 * execution order runs it ahead of default-order LateUpdate scripts.
 */
using UnityEngine;

[DefaultExecutionOrder(-501)]
public class BoardLook : MonoBehaviour
{
    [SerializeField]
    private Transform lookTarget;

    [SerializeField]
    private float speed = 5f;

    [SerializeField]
    private float stoppingDistance = 0.01f;

    [SerializeField]
    private float rotationDamp = 0.1f;

    [SerializeField]
    public GameObject followTarget;

    private void LateUpdate()
    {

        if(lookTarget != null)
        {
            var lookRotation = Quaternion.LookRotation(lookTarget.position - transform.position);
            // The Slerp factor is deltaTime times rotationDamp, so at 60 fps with 0.1 each frame
            // closes about 0.17% of the remaining angle.
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                lookRotation,
                Time.deltaTime * rotationDamp
            );
        }

        if(followTarget != null)
        {

            if ((followTarget.transform.position - transform.position).magnitude > stoppingDistance)
            {
                var step = speed * Time.deltaTime;
                transform.position = Vector3.MoveTowards(transform.position, followTarget.transform.position, step);
            }
        }
    }
}
