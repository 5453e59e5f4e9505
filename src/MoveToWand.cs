/*
 * Plays hitSound once at a random pitch, then glides this object over lerpDuration seconds from
 * where it spawned to where Player1Wand was when the move began, and then destroys the object.
 */
using System.Collections;
using UnityEngine;

public class MoveToWand : MonoBehaviour
{
    public Transform startPosition;
    public GameObject endPosition;
    public float lerpDuration = 1.0f;

    // New variables for audio control
    public AudioClip hitSound;
    public float minPitch = 0.5f;
    public float maxPitch = 1.5f;
    private AudioSource audioSource;
    void Start()
    {
        endPosition = GameObject.Find("Player1Wand");
        audioSource = GetComponent<AudioSource>();
        StartCoroutine(LerpObject());
    }
    IEnumerator LerpObject()
    {
        endPosition = GameObject.Find("Player1Wand");
        float timeElapsed = 0f;
        Vector3 startPos = transform.position;
        Vector3 endPos = endPosition.transform.position;

        // Random pitch for audio
        float pitch = Random.Range(minPitch, maxPitch);
        audioSource.pitch = pitch;
        audioSource.PlayOneShot(hitSound);

        // With lerpDuration 1, t is 0.25 after 0.25 s, a quarter of the way. The last position set
        // is just short of endPos. A duration of 0 skips the loop and goes straight to Destroy.
        while (timeElapsed < lerpDuration)
        {
            float t = timeElapsed / lerpDuration;
            transform.position = Vector3.Lerp(startPos, endPos, t);
            timeElapsed += Time.deltaTime;
            yield return null;
        }

        // Destroy the object after movement
        Destroy(gameObject);
    }
}
