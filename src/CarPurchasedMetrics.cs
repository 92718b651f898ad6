/*
 * Captures a car purchase as a metrics event. It holds the car name and price plus a snapshot of
 * the buyer's career points, money and skill, taken when the event is constructed. Serialize
 * writes these five values under fixed keys inside a named object, and Deserialize reads them back
 * by the same keys, so the key strings must match in both methods.
 */
using System;

public class CarPurchasedMetrics : MetricsEvent
{
	internal CarPurchasedMetrics(){}
	
	public CarPurchasedMetrics(string car, int price, UserInfo user)
	{
		this.car = car;
		this.price = price;
		userPoints = user.CareerProgress.TotalPoints;
		userMoney = user.CareerProgress.MainCurrency;
		userSkill = user.CareerProgress.Skill;
	}
	
	public override MetricsEventTypes Type
	{
		get {return MetricsEventTypes.CarPurchased;}
	}
	
	public string Car
	{
		get{return car;}
	}
	
	public int Price
	{
		get{return price;}
	}
	
	public int UserPoints
	{
		get{return userPoints;}
	}
	
	public int UserMoney
	{
		get{return userMoney;}
	}
	
	public float UserSkill
	{
		get{return userSkill;}
	}
	
	public override void Serialize(IBasicSerializer serializer, string attribName)
	{
		serializer.StartObject(attribName);
		serializer.Serialize("car", car);
		serializer.Serialize("price", price);
		serializer.Serialize("userPoints", userPoints);
		serializer.Serialize("userMoney", userMoney);
		serializer.Serialize("userSkill", userSkill);
		serializer.EndObject(attribName);
	}

	public override bool Deserialize(IBasicDeserializer deserializer)
	{
		bool ownAttribsOk = true;
		// The deserializer call sits to the left of &&, so every key is still read after an
		// earlier failure; the result is true only if all five reads succeed.
		ownAttribsOk = deserializer.Deserialize("car", ref car) && ownAttribsOk;
		ownAttribsOk = deserializer.Deserialize("price", ref price) && ownAttribsOk;
		ownAttribsOk = deserializer.Deserialize("userPoints", ref userPoints) && ownAttribsOk;
		ownAttribsOk = deserializer.Deserialize("userMoney", ref userMoney) && ownAttribsOk;
		ownAttribsOk = deserializer.Deserialize("userSkill", ref userSkill) && ownAttribsOk;
		return ownAttribsOk;
	}
	
	public int price;
	public int userPoints;
	public int userMoney;
	public float userSkill;
	
	public string car = String.Empty;
}
