/*
 * Records the purchase of an upgrade for a named car: the price, the upgrade type, and a snapshot
 * of the buyer's career points, main currency and skill taken when the event is built. Serialize
 * and Deserialize handle only these fields, under matching keys in the same order.
 */
using UnityEngine;
using System;

/// <summary>
/// This class represents an upgrade purchase event of any type of race.
/// 
/// The caller is responsible of sending the event object to the Metrics Manager.
/// </summary>
public class UpgradePurchasedMetrics : MetricsEvent
{
    public string car = string.Empty;
    public UpgradeType upgradeType;
    public int price;
    public int userPoints;
    public int userMoney;
    public float userSkill;

    internal UpgradePurchasedMetrics()
    { 
    }

    /// <summary>
    /// Uses the base parameterless constructor, so time and player index stay -1 and position stays
    /// at the origin. The career figures are copied at this moment and do not follow later changes.
    /// </summary>
    public UpgradePurchasedMetrics(string car, int price, UpgradeType upgradeType, UserInfo user)
    {
        this.car = car;
        this.price = price;
        this.upgradeType = upgradeType;
        this.userPoints = user.CareerProgress.TotalPoints;
        this.userMoney = user.CareerProgress.MainCurrency;
        this.userSkill = user.CareerProgress.Skill;
    }

    public override MetricsEventTypes Type
    {
        get
        {
            return MetricsEventTypes.UpgradePurchased;
        }
    }

    public string Car
    {
        get { return car; }
    }

    public UpgradeType Upgrade
    {
        get { return upgradeType; }
    }

    public int Price
    {
        get { return price; }
    }

    public int UserPoints
    {
        get { return userPoints; }
    }

    public int UserMoney
    {
        get { return userMoney; }
    }

    public float UserSkill
    {
        get { return userSkill; }
    }

    public override void Serialize(IBasicSerializer serializer, string attribName)
    {
        // No shared header is written, so the object holds no Type, time, player index or position
        // entries. Deserialize likewise skips DeserializeCommonInfo, so both sides match.
        serializer.StartObject(attribName);
        serializer.Serialize("car", car);
        serializer.Serialize("price", price);
        // The enum is stored as its integer value and cast back on reading.
        serializer.Serialize("upgradeType", (int)upgradeType);
        serializer.Serialize("userPoints", userPoints);
        serializer.Serialize("userMoney", userMoney);
        serializer.Serialize("userSkill", userSkill);
        serializer.EndObject(attribName);
    }

    public override bool Deserialize(IBasicDeserializer deserializer)
    {
        bool success = true;

        int parsedUpgradeType = 0;

        success = deserializer.Deserialize("car", ref car) && success;
        success = deserializer.Deserialize("price", ref price) && success;
        success = deserializer.Deserialize("upgradeType", ref parsedUpgradeType) && success;
        this.upgradeType = (UpgradeType)parsedUpgradeType;
        success = deserializer.Deserialize("userPoints", ref userPoints) && success;
        success = deserializer.Deserialize("userMoney", ref userMoney) && success;
        success = deserializer.Deserialize("userSkill", ref userSkill) && success;
        return success;
    }
}
