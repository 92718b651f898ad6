/*
 * Blurs the captured frame in growing steps while the game is paused. Init builds a material from
 * the owner's blur shader, and StartEffect allocates one half-resolution texture per blur
 * iteration. UpdateEffect maps the owner's timer to a whole iteration count plus a fractional
 * spread. ApplyEffect chains four-tap cone passes from the owner's InitialRenderTarget through
 * those textures. Release destroys them and clears the owner's Prepared flag.
 */
using UnityEngine;

public class BlurPauseEffect : BasePauseEffect
{
	/// <summary>
	/// There is one texture per iteration, and texture i holds the frame after i+1 blur passes.
	/// </summary>
	RenderTexture[] renderTargets; 
	private Material blurMaterial = null;
	
	/// <summary>
	/// prevIteration counts the iterations already rendered at full spread, so each frame only
	/// renders the passes it newly reached.
	/// </summary>
	private int prevIteration;
	private int currIteration;
	private float currBlurIntensity;

	public override PauseImageEffect.EffectType Type {get{return PauseImageEffect.EffectType.Blur;}}
	public override void Init (PauseImageEffect imageEffect)
	{
		base.Init(imageEffect);

		// A shader assigned on the owner wins; otherwise it is looked up by name and written back,
		// so StartEffect can check it.
		if (imageEffect.blurShader == null)
		{
			imageEffect.blurShader = Shader.Find("ToyCars/BlurEffectConeTap");
		}
		
		blurMaterial = new Material(imageEffect.blurShader);
		blurMaterial.hideFlags = HideFlags.DontSave;	
	}
	
	public override bool StartEffect(float duration)
	{
		if (imageEffect.blurShader == null || blurMaterial == null || !(imageEffect.blurShader.isSupported))
		{
			return false;
		}

		PrepareRenderTargets();

		prevIteration = 0;
		currIteration = 0;
		currBlurIntensity = 0.0f;

		return true;
	}
	
	public override void FinishEffect(float duration)
	{
		// A zero or negative duration tears the effect down at once instead of fading out through
		// UpdateEffect.
		if (duration <= 0.0f)
		{
			ReleaseEffect();
			imageEffect.CurrState = PauseImageEffect.State.Disabled;
		}
	}

	public override void ReleaseEffect()
	{
		ReleaseRenderTargets();
		
		imageEffect.Prepared = false;
	}

	public override void ApplyEffect(RenderTexture source, RenderTexture destination)
	{
		// This renders the full-spread passes for iterations reached since the last frame; for
		// example, prev 1 and curr 3 renders targets 1 and 2.
		if (prevIteration < currIteration)
		{
			for (int i = prevIteration; i < currIteration; i++)
			{
				if (i == 0)
				{
					FourTapCone(imageEffect.InitialRenderTarget, renderTargets[i], i, imageEffect.maxBlurSpread);
				}
				else
				{
					FourTapCone(renderTargets[i-1], renderTargets[i], i, imageEffect.maxBlurSpread);
				}
			}
		}

		
		// The current iteration is drawn with only the fractional spread, so the blur grows
		// smoothly between whole iterations; once every iteration is reached, the last texture is
		// shown as is.
		if (currIteration < imageEffect.maxBlurIterations)
		{
			if (currIteration > 0)
			{
				FourTapCone(renderTargets[currIteration-1], renderTargets[currIteration], currIteration, currBlurIntensity);
			}
			else
			{
				FourTapCone(imageEffect.InitialRenderTarget, renderTargets[currIteration], currIteration, currBlurIntensity);
			}
			Graphics.Blit(renderTargets[currIteration], destination);
		}
		else
		{
			Graphics.Blit (renderTargets[imageEffect.maxBlurIterations-1], destination);
		}

		prevIteration = currIteration;
	}
	
	public override void UpdateEffect(float dt)
	{	
		switch(imageEffect.CurrState)
		{
		case PauseImageEffect.State.FadingIn:			
			// Figure out blur iterations
			float percentBlurred = (imageEffect.TotalFadeDuration - imageEffect.Timer)/imageEffect.TotalFadeDuration;
			float currBlurIterationsFloat = percentBlurred * imageEffect.maxBlurIterations;
			currIteration = (int) currBlurIterationsFloat;
			currBlurIntensity = (currBlurIterationsFloat - currIteration); // This will be a fraction from 0 to 1

			if (imageEffect.Timer <= 0)
			{
				imageEffect.CurrState = PauseImageEffect.State.FullEffect;

				currIteration = imageEffect.maxBlurIterations;
				currBlurIntensity = imageEffect.maxBlurSpread;
			}
			break;
			
		case PauseImageEffect.State.FadingOut:
			// Figure out blur iterations
			percentBlurred = imageEffect.Timer/imageEffect.TotalFadeDuration;
			currBlurIterationsFloat = percentBlurred * imageEffect.maxBlurIterations;
			currIteration = (int) currBlurIterationsFloat;
			currBlurIntensity = (currBlurIterationsFloat - currIteration); // This will be a fraction from 0 to 1
			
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

	void PrepareRenderTargets()
	{
		int w = RenderTargetUtils.ScreenWidth/2;
		int h = RenderTargetUtils.ScreenHeight/2;
		
		renderTargets = new RenderTexture[imageEffect.maxBlurIterations];
		for (int i = 0; i < imageEffect.maxBlurIterations; i++)
		{
			renderTargets[i] = new RenderTexture(w, h, 24);
		}
	}
	
	void ReleaseRenderTargets()
	{
		for (int i = 0; i < imageEffect.maxBlurIterations; i++)
		{
			Object.Destroy(renderTargets[i]);
		}
		renderTargets = null;
	}

	// This function does four taps in a cone shape of the given spread
	private void FourTapCone (RenderTexture source, RenderTexture dest, int iteration, float spread)
	{
		// The tap offset grows with the iteration: spread 1 gives offsets 0.5, 1.5 and 2.5 for
		// iterations 0, 1 and 2.
		float off = 0.5f + iteration*spread;
		Graphics.BlitMultiTap (source, dest, blurMaterial,
		                       new Vector2 (-off, -off),
		                       new Vector2 (-off,  off),
		                       new Vector2 ( off,  off),
		                       new Vector2 ( off, -off)
		                       );
	}
}
