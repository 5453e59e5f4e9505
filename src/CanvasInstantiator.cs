/*
 * Hides the assigned canvas at start and, if a Text is found beneath it, sets that Text to this
 * object's name. The canvas is then shown while a collider tagged ExternalRaycast is inside this
 * trigger and hidden again when that collider leaves.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasInstantiator : MonoBehaviour
{
    public Canvas canvas;
    private bool isTriggered;

    void Start()
    {
        if(canvas != null)
        {
            canvas.gameObject.SetActive(false);
            Text canvasText = canvas.GetComponentInChildren<Text>();
            if (canvasText != null)
            {
                canvasText.text = gameObject.name;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("ExternalRaycast"))
        {
            isTriggered = true;
            canvas.gameObject.SetActive(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("ExternalRaycast"))
        {
            isTriggered = false;
            canvas.gameObject.SetActive(false);
        }
    }
}
