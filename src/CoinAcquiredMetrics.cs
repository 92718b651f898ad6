/*
 * Records a coin pickup as a metrics event that holds only the common game time, player index and
 * position, written and read through MetricsEvent's shared helpers.
 */
using System;
using UnityEngine;

public class CoinAcquiredMetrics : MetricsEvent
{
	internal CoinAcquiredMetrics(){}
	
	public CoinAcquiredMetrics(int playerIdx, float gameTime, Vector3 pos) : base (gameTime, playerIdx, pos){}
	
	/// <summary>
	/// Takes the player's TotalTime and current transform position at the moment of construction.
	/// </summary>
	public CoinAcquiredMetrics(LogicPlayer player) : base(player.TotalTime, player.playerIndex, player.transform.position){}
	
	public override MetricsEventTypes Type
	{
		get {return MetricsEventTypes.CoinAcquired;}
	}
	
	public override void Serialize(IBasicSerializer serializer, string attribName)
	{
		serializer.StartObject(attribName);
		SerializeCommonInfo(serializer);
		serializer.EndObject(attribName);
	}

	public override bool Deserialize(IBasicDeserializer deserializer)
	{
		bool ownAttribsOk = DeserializeCommonInfo(deserializer);
		return ownAttribsOk;
	}
}
