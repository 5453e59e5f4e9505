/*
 * Each frame moves lerpSpeed*deltaTime of the remaining gap toward targetPosition, so it slows as
 * it nears.
 */
using UnityEngine;

public class LerpPosition : MonoBehaviour
{
    public float lerpSpeed = 0.5f;
    public Vector3 targetPosition;

    void Update()
    {
        transform.position = Vector3.Lerp(transform.position, targetPosition, lerpSpeed * Time.deltaTime);
    }
}
