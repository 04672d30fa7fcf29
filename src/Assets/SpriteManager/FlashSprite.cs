using UnityEngine;

public class FlashSprite : FlashDisplayObject
{
    public FlashAnimationManager mother;
    public FlashMovieClip parentMC;
    public string spriteInfoName;
    public bool disableOnNotPresent;
    public bool lockPosition = true;
    public bool lockRotation = true;
    public bool lockScale = true;

    void LateUpdate()
    {
        // Once freed from its movieclip it draws its own sprite
        if (parentMC == null && mother != null)
            mother.refreshSpriteMesh(this);
    }
}
