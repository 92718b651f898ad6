/*
 * Records a boost activation as a metrics event that carries only the common data kept by
 * MetricsEvent: game time, player index and world position.
 */
using System;
using UnityEngine;

public class BoostUsedMetrics : MetricsEvent
{
	internal BoostUsedMetrics(){}
	
	/// <summary>
	/// The parameter order differs from the base constructor, which takes the time before the
	/// player index.
	/// </summary>
	public BoostUsedMetrics(int playerIdx, float gameTime, Vector3 pos) : base (gameTime, playerIdx, pos){}
	
	public BoostUsedMetrics(LogicPlayer player) : base(player.TotalTime, player.playerIndex, player.transform.position){}
	
	public override MetricsEventTypes Type
	{
		get {return MetricsEventTypes.BoostUsed;}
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
