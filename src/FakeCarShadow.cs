using UnityEngine;

/// <summary>
/// Blob shadow that lies flat on the ground under its car, turned with the car. Over no ground it
/// stays where the car carries it.
/// </summary>
public class FakeCarShadow : MonoBehaviour
{
	public Car Car {get;set;}

	void LateUpdate()
	{
		if (Car == null)
			return;

		Vector3 pos = Car.transform.position;
		Vector3 normal = Vector3.up;
		if (BasePowerUpObject.FindGroundPos(ref pos, ref normal))
		{
			transform.position = pos;
			transform.rotation = Quaternion.LookRotation(Vector3.Cross(Car.transform.right, normal), normal);
		}
	}
}
