/*
 * Bobs its object up and down around the position captured in Start, at a height of yOffset times
 * sin(passedTime), with passedTime growing by speed per second.
 */
using UnityEngine;

public class YAnimator : MonoBehaviour
{
	
	public float passedTime;
	public float yOffset;
	public float speed;
	
	private Vector3 normalPosition;
	
	void Start()
	{
		normalPosition = transform.position;
	}
	
	void Update()
	{
		this.passedTime +=Time.deltaTime*speed;
		this.transform.position = this.normalPosition+Vector3.up*this.yOffset*Mathf.Sin(this.passedTime);
	}
}
