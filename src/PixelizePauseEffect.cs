/*
 * Pixelizes the captured frame while the game is paused. Init builds a material from the owner's
 * pixelize shader. UpdateEffect maps the owner's timer to a pixel size that grows while fading in
 * and shrinks while fading out. ApplyEffect draws the owner's InitialRenderTarget through the
 * shader at that size. Unlike the blur effect it allocates no textures, so releasing only clears
 * the owner's Prepared flag.
 */
using UnityEngine;

public class PixelizePauseEffect : BasePauseEffect
{
	private Material material = null;
	private int currPixelSize;

	public override PauseImageEffect.EffectType Type {get{return PauseImageEffect.EffectType.Pixelize;}}
	public override void Init (PauseImageEffect imageEffect)
	{
		base.Init(imageEffect);

		if (imageEffect.pixelizeShader == null)
		{
			imageEffect.pixelizeShader = Shader.Find("ToyCars/Pixelize");
		}

		material = new Material(imageEffect.pixelizeShader);
		material.hideFlags = HideFlags.DontSave;	

	}
	
	public override bool StartEffect(float duration)
	{
		if (imageEffect.pixelizeShader == null || material == null || !(imageEffect.pixelizeShader.isSupported))
		{
			return false;
		}

		currPixelSize = 0;
		
		return true;
	}
	
	public override void FinishEffect(float duration)
	{
		if (duration <= 0.0f)
		{
			ReleaseEffect();
			imageEffect.CurrState = PauseImageEffect.State.Disabled;
		}
	}
	
	public override void ReleaseEffect()
	{		
		imageEffect.Prepared = false;
	}
	
	public override void ApplyEffect(RenderTexture source, RenderTexture destination)
	{
		// The size is clamped to at least 1, so early fade-in frames, where the size truncates to
		// 0, draw at size 1.
		currPixelSize = Mathf.Max(1, currPixelSize);

		Pixelize(imageEffect.InitialRenderTarget, destination, currPixelSize);
	}
	
	public override void UpdateEffect(float dt)
	{	
		switch(imageEffect.CurrState)
		{
		case PauseImageEffect.State.FadingIn:			
			// Figure out pixel size
			float percentDone = (imageEffect.TotalFadeDuration - imageEffect.Timer)/imageEffect.TotalFadeDuration;
			float newPixelSizeFloat = percentDone * imageEffect.maxPixelSize;
			currPixelSize = (int) newPixelSizeFloat;

			if (imageEffect.Timer <= 0)
			{
				imageEffect.CurrState = PauseImageEffect.State.FullEffect;

				currPixelSize = imageEffect.maxPixelSize;
			}
			break;
			
		case PauseImageEffect.State.FadingOut:
			// Figure out pixel size
			percentDone = imageEffect.Timer/imageEffect.TotalFadeDuration;
			newPixelSizeFloat = percentDone * imageEffect.maxPixelSize;
			currPixelSize = (int) newPixelSizeFloat;
			
			if (imageEffect.Timer <= 0)
			{
				imageEffect.CurrState = PauseImageEffect.State.Disabled;
				ReleaseEffect();
			}
			break;

		case PauseImageEffect.State.FullEffect:
			break;
		}
	}
	
	void Pixelize(RenderTexture source, RenderTexture dest, int pixelSize)
	{
		// The shader receives the pixel size and the source texture's dimensions as floats.
		material.SetFloat("_PixelSize", pixelSize); 
		material.SetFloat("_ScreenWidth", source.width); 
		material.SetFloat("_ScreenHeight", source.height); 
		
		Graphics.Blit(source, dest, material);
	}
}
