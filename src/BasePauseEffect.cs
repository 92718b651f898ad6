/*
 * Base for the pause image effects: Init stores the owning PauseImageEffect and sets Initialized,
 * and subclasses implement the start, finish, release, per-frame update and render steps that the
 * owner drives.
 */
using UnityEngine;

public abstract class BasePauseEffect
{
	private bool initialized = false;
	public bool Initialized
	{
		get {return initialized;}
	}

	protected PauseImageEffect imageEffect;

	public abstract PauseImageEffect.EffectType Type {get;}
	public virtual void Init(PauseImageEffect imageEffect) 
	{
		this.imageEffect = imageEffect;
		initialized = true;
	}

	public abstract bool StartEffect(float duration);
	public abstract void FinishEffect(float duration);
	public abstract void ReleaseEffect();

	public abstract void ApplyEffect(RenderTexture source, RenderTexture destination);
	public abstract void UpdateEffect(float dt);
}
