/*
 * Shows a row of apple sprites for a gate. SetApplesAmountInTotal shows that many empty slots and
 * hides the rest, and SetAppleNum starts Update filling one apple per AppleShowUpDuration, then
 * tells the controller that the display has finished.
 */
using UnityEngine;

public class UIElementGatingDisplay : UIElementBase
{
    public UISprite[] apples;

    int numOfApplesUserHas = 0;
    int numOfApplesInTotal = 0;

    int currentAppleIndex = 0;

    string appleTexture = string.Empty;
    string emptyTexture = string.Empty;


    public float AppleShowUpDuration = 0.5f;
    float appleShowUpTimer = 0;

    bool isPlayingAppleShowingAnimation = false;

    public void SetApplesAmountInTotal(int applesInTotal)
    {
        // A total larger than the sprite array is ignored and the previous total is kept.
        if (applesInTotal <= apples.Length)
        {
            numOfApplesInTotal = applesInTotal;
        }

        for (int i = 0; i < numOfApplesInTotal; ++i)
        {
            apples[i].spriteName = emptyTexture;
            apples[i].gameObject.SetActive(true);
        }

        for (int i = numOfApplesInTotal; i < apples.Length; ++i)
        {
            apples[i].gameObject.SetActive(false);
        }
    }

    public void SetAppleNum(int num)
    {
        // appleShowUpTimer is not cleared, so time left over from an interrupted run counts toward
        // the next apple.
        numOfApplesUserHas = num;
        currentAppleIndex = 0;
        isPlayingAppleShowingAnimation = true;
    }

	void Update()
	{
        if (isPlayingAppleShowingAnimation)
        {
            if (currentAppleIndex < numOfApplesUserHas)
            {
                appleShowUpTimer += Time.deltaTime;
                // E.g. 3 apples at 0.5 s appear at about 0.5, 1.0 and 1.5 s, and the finish call
                // comes on the frame after that.
                if (appleShowUpTimer >= AppleShowUpDuration)
                {
                    apples[currentAppleIndex].spriteName = appleTexture;
                    currentAppleIndex++;
                    appleShowUpTimer = 0;
                }
            }
            else
            {
                //finish
                ((IGatingDisplayInterface)controller).gateDisplayFinished();
                isPlayingAppleShowingAnimation = false;                
            }
        }
	}	

    protected override void Awake()
    {
        base.Awake();
        // The filled and empty sprite names come from the first and third sprites as set in the
        // scene.
        appleTexture = apples[0].spriteName;
        emptyTexture = apples[2].spriteName;
    }
}
