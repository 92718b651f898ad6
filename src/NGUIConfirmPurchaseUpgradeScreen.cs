/*
 * Specialized upgrade confirmation that reuses the base confirmation flow and adds an icon for the
 * upgrade being bought. After the base activation it asserts that the pending purchase is an
 * upgrade, picks the atlas sprite for the upgrade type and scales it to fit a maximum size.
 */
using System;

using UnityEngine;

public class NGUIConfirmPurchaseUpgradeScreen : NGUIConfirmPurchaseSaleScreen
{
	public const float	MaxUpgradeIconSize = 80.0f;

	public UISprite		upgradeSprite;

	public override ScreenType Type { get { return ScreenType.ConfirmPurchaseUpgrade; } }

	public override void PostActivation()
	{
		base.PostActivation();
		
		PurchaseInfo purchase = GameSetupInfo.Instance.Purchase;
		
		DebugUtils.Assert(purchase.Type == PurchaseType.Upgrade,
			"This is the upgrades purchase screen, you shouldn't call it when buying anything else");
		
		if (upgradeSprite != null)
		{
			UpgradesTable.UpgradeEntry upgrade =
				GameDatabase.Instance.Upgrades.Get(purchase.Name, purchase.Upgrade, purchase.UpgradeLevel);
		
			string upgradeIconName = GetUpgradeIconName(upgrade.type);
			
			UIAtlas.Sprite sprite = upgradeSprite.atlas.GetSprite(upgradeIconName);
			
			if (sprite != null)
			{
				upgradeSprite.spriteName = upgradeIconName;
				
				float resize = 1.0f;
				
				// Scales by the longer side so the icon fits within MaxUpgradeIconSize while
				// keeping its aspect ratio; a 160x100 sprite gets resize 0.5 and becomes 80x50,
				// and sprites already within 80 keep their size.
				if (sprite.outer.width <= sprite.outer.height)
				{
					resize = sprite.outer.height <= MaxUpgradeIconSize ? 1.0f : MaxUpgradeIconSize / sprite.outer.height;
				}
				else
				{
					resize = sprite.outer.width <= MaxUpgradeIconSize ? 1.0f : MaxUpgradeIconSize / sprite.outer.width;
				}
				
				// The widget's local scale sets its pixel size, so width and height go into x and
				// y.
				upgradeSprite.transform.localScale =
					new Vector3(resize * sprite.outer.width, resize * sprite.outer.height, 1.0f);
			}
		}
	}
	
	/// <summary>
	/// Maps each upgrade type to its atlas sprite name; an unknown type asserts and returns an
	/// empty name.
	/// </summary>
	string GetUpgradeIconName(UpgradeType upgradeType)
	{
		string iconName = string.Empty;
		
		switch (upgradeType)
		{
		case UpgradeType.Engine:
			iconName = "motorUpdate_icon";
			break;
		case UpgradeType.Turbo:
			iconName = "turboUpdate_icon";
			break;
		case UpgradeType.Tyres:
			iconName = "wheelstUpdate_icon";
			break;
		case UpgradeType.Gearbox:
			iconName = "gearboxUpdate_icon";
			break;
		case UpgradeType.WeightReduction:
			iconName = "weightUpdate_icon";
			break;
		case UpgradeType.Brakes:
			iconName = "brakesUpdate_icon";
			break;
		case UpgradeType.Boost:
			iconName = "boostUpdate_icon";
			break;
		default:
			DebugUtils.Assert(false, "Invalid upgrade type: " + upgradeType);
			break;
		}
		
		return iconName;
	}
}
