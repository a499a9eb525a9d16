/*
 * Animates a card flip. FlipPlane restarts a 180-degree turn, which Update advances by 5 degrees a
 * frame, rotating the background, both texts and the flip button around the background's position
 * and swapping which text is visible halfway through.
 */
using UnityEngine;

public class UIElementFlipPlane : UIElementBase
{
    public GameObject closeButton;
    public GameObject BG;
    public GameObject flipButton;
    public GameObject BackText;
    public GameObject FrontText;

    bool isFlipping = false;
    bool isTextFlipped = false;

    float totalRotation = 0f;
    
    Vector3 rotation = new Vector3(0, 5, 0);

    public void FlipPlane()
    {
        isFlipping = true;
        isTextFlipped = false;
        totalRotation = 0f;
        rotation.y = 5;
    }

    void Update()
    {
        if (isFlipping)
        {
            totalRotation += rotation.y;
            // Trace: turns happen at totals 5 to 90; the step that reaches 95 swaps the texts and
            // rolls back to 90 without turning; turns then happen at 95 to 180; at 185 it stops
            // after 36 turns of 5 = 180 degrees, and rotation.y becomes 180-185+5 = 0.
            if (totalRotation > 180f)
            {
                isFlipping = false;
                rotation.y = 180f - totalRotation + 5;
            }
            else if (!isTextFlipped && totalRotation > 90f)
            {
                isTextFlipped = true;
                BackText.SetActive(!(BackText.activeSelf));
                FrontText.SetActive(!(FrontText.activeSelf));

                totalRotation -= rotation.y;
            }
            else
            {
                BackText.transform.RotateAround(BG.transform.position, Vector3.up, rotation.y);

                BG.transform.RotateAround(BG.transform.position, Vector3.up, rotation.y);

                FrontText.transform.RotateAround(BG.transform.position, Vector3.up, rotation.y);

                flipButton.transform.RotateAround(BG.transform.position, Vector3.up, rotation.y);
            }
        }
    }
}
