/*
 * Shows a text label tied to a world position. Each frame the holder moves to that point's screen
 * position while the text child eases toward an offset, and the holder destroys itself once the
 * timer, started at the move duration, falls to minus the stay duration. Moving 0.5 and staying 2
 * gives a 2.5 second life.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatyNote : MonoBehaviour
{
    public float timer;
    public float moveDuration;
    public float sDuration;
    public GameObject textObject;
    public Vector3 wPos;

    private Vector3 vel;
    private Vector3 target;

    private Text messageArea;

    void Start()
    {

    }

    void Update()
    {
        transform.position = Camera.main.WorldToScreenPoint(wPos);

        if (timer > -sDuration)
        {
            textObject.transform.localPosition = Vector3.SmoothDamp(textObject.transform.localPosition, target, ref vel, moveDuration);
            timer -= Time.deltaTime;
        }
        else if (timer <= -sDuration)
        {
            Destroy(this.gameObject);
        }
    }

    public void TextFloaty(string message, float movementDuration, float stayDuration, float xMove, float yMove)
    {
        // The text child is built on the first call only; later calls keep its text and just
        // restart position, target and timing.
        if (textObject == null)
        {
            textObject = new GameObject("F-note");
            textObject.transform.parent = this.transform;

            messageArea = textObject.AddComponent<Text>();

            messageArea.fontSize = 14;
            messageArea.alignment = TextAnchor.MiddleCenter;
            messageArea.raycastTarget = false;
            messageArea.font = FloatyNoteManager._instance.defaultFont;
            messageArea.text = message;
            messageArea.color = Color.black;
        }
        moveDuration = movementDuration;
        sDuration = stayDuration;
        textObject.transform.localPosition = Vector3.zero;
        target = new Vector3(xMove, yMove, 0);
        timer = moveDuration;
    }
}
