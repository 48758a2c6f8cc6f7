/*
 * A Unity ScriptableObject asset that holds the timing values, in seconds, for the login-bonus
 * presentation.
 */
using UnityEngine;


public class LoginBonusSettings : ScriptableObject
{
    public float CardShowSeconds            = 2.00f;
    public float StampShowSeconds           = 1.00f;
    public float DispRewardWordSeconds      = 1.00f;
    public float ItemMoveSeconds            = 0.20f;
    public float TalkAfterWaitSeconds       = 1.00f;
    public float GeneralShortWaitSeconds    = 0.50f;
    public float DelayDispSeconds           = 0.05f;

    public LoginBonusSettings()
    {
    }

    public static LoginBonusSettings Load()
    {
        // Looks for an asset named "LoginBonusSettings" under a Resources folder. If no such asset
        // exists, this returns null.
        return Resources.Load<LoginBonusSettings>( "LoginBonusSettings" );
    }

    public void ResetDefault()
    {
        // These values must stay the same as the field initializers, or a reset will give
        // different defaults than a new asset.
        this.CardShowSeconds            = 2.00f;
        this.StampShowSeconds           = 1.00f;
        this.DispRewardWordSeconds      = 1.00f;
        this.ItemMoveSeconds            = 0.20f;
        this.TalkAfterWaitSeconds       = 1.00f;
        this.GeneralShortWaitSeconds    = 0.50f;
        this.DelayDispSeconds           = 0.05f;
    }
}
