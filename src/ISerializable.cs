/*
 * Lets an object write itself through IBasicSerializer and read itself back through
 * IBasicDeserializer.
 */
using UnityEngine;
using System.Xml.Serialization;

public interface ISerializable
{
    void Serialize(IBasicSerializer serializer, string attribName);
    bool Deserialize(IBasicDeserializer deserializer);
}
