/*
 * Backs the coupon tab of the shop. The redeem handler sends the typed coupon text to the shop
 * manager, and each social button opens its external page through the platform URL opener.
 */
using UnityEngine;

public class CouponShopTab : ShopTab
{
    public ClickButtonNavigationSwitchable okButton;
    public TMPro.TMP_InputField couponInput;

    public override void Initialize(int tabIndex)
    {
        // Later calls return early, so the base setup runs only while created is still false.
        if (created)
        {
            return;
        }

        base.Initialize(tabIndex);
    }

    public void OnRedeemClick()
    {
        // The OK button stays disabled until the manager invokes the completion callback, so a
        // second redemption cannot start while one is pending.
        okButton.enabled = false;
        this.manager.OnRedeemCoupon(couponInput.text, () =>
        {
            okButton.enabled = true;
        });
    }
    

    public void OnClickTwitter()
    {
        CustomDebug.Log("Redirecting to twitter");
        Application.OpenURL(GameStaticData.twitterUrl);
    }
    
    public void OnClickFacebook()
    {
        CustomDebug.Log("Redirecting to facebook");
        Application.OpenURL(GameStaticData.facebookUrl);
    }
    
    public void OnClickDiscord()
    {
        CustomDebug.Log("Redirecting to discord");
        Application.OpenURL(GameStaticData.discordUrl);
    }
}
