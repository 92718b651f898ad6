/*
 * Camera image effect that runs the pause blur or pixelize effect. Awake builds one effect object
 * per EffectType, picks blur for the top-down camera preference and pixelize otherwise, and starts
 * disabled. StartEffect checks support, grabs the camera manager's render target and arms the
 * fade-in timer. Update counts that timer down and lets the current effect advance the state,
 * while OnRenderImage hands rendering to the effect until Prepared is cleared.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PauseImageEffect : MonoBehaviour
{
	
	#region Enums
	
	public enum EffectType
	{
		Blur,
		Pixelize,
		
		/// <summary>
		/// Count is not an effect; it sizes the effects array, which is indexed by the enum values.
		/// </summary>
		Count
	};

	public enum State
	{
		Disabled,
		FadingIn,
		FullEffect,
		FadingOut
	};
#endregion
	
#region Inspector Properties
	
	public EffectType effectType = EffectType.Blur;
	public Shader blurShader = null;
	public Shader pixelizeShader = null;

	public int maxBlurIterations = 4;	// The more iterations, the more expnsive the blur effect is.
	public float maxBlurSpread = 1.0f;	// Which iteration value to stop at for the Blur Pause effect
	public int maxPixelSize = 8;		// Which iteration value to stop at for the Pixelize Pause effect

#endregion
	
#region Member Data
	
	private float totalFadeDuration = 1.0f;		// How long is the effect going to last (both fade in and out)

	private bool prepared = false;
	private State state = State.Disabled;
	
	private BasePauseEffect[] effects;
	private BasePauseEffect currEffect = null;

	private	float timer;						// How much time is left of the current effect (both fade in and out)
	
	private RenderTexture initialRenderTarget = null;
#endregion
	
#region Properties

	/// <summary>
	/// Setting Prepared also toggles this component and its GameObject, so when an effect clears
	/// it, the whole pause effect switches off.
	/// </summary>
	public bool Prepared
	{
		set
		{			
			if (prepared != value)
			{
				prepared = value;
				enabled = value;
				gameObject.SetActive(value);
			}
		}
		get {return prepared;}
	}
	
	public State CurrState
	{
		set {state = value;}
		get {return state;}
	}
	
	public float TotalFadeDuration
	{
		get {return totalFadeDuration;}
	}
	
	public float Timer
	{
		get {return timer;}
	}
	
	public RenderTexture InitialRenderTarget
	{
		get {return initialRenderTarget;}
	}
#endregion
	
#region MonoBehaviour Functions
	void Awake()
	{
		effects = new BasePauseEffect[(int)EffectType.Count];
		effects[(int)EffectType.Blur] = new BlurPauseEffect();
		effects[(int)EffectType.Pixelize] = new PixelizePauseEffect();

		if (GameSetupInfo.Instance.User.Options.PreferredCameraType != CameraType.TopDown)
		{
			effectType = EffectType.Pixelize;
		}
		else
		{
			effectType = EffectType.Blur;
		}

		for (int i = 0; i < effects.Length; i++)
		{
			effects[i].Init(this);
		}

		enabled = false;
	}

	void Update()
	{
		if (!prepared || currEffect == null)
			return;

		// The fixed timestep is used rather than the frame time, so the fade advances the same
		// amount on every frame.
		float dt = Time.fixedDeltaTime;
	
		timer -= dt;

		currEffect.UpdateEffect(dt);
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (!prepared || currEffect == null)
			return;

		currEffect.ApplyEffect(source, destination);
	}
#endregion
	
#region Functions

	public void StartEffect(float duration)
	{
		if (!SystemInfo.supportsImageEffects)
		{
			Prepared = false;
			state = State.Disabled;
			return;
		}

		// A null target texture makes the camera render to the screen.
		this.camera.targetTexture = null;

		currEffect = effects[(int)effectType];
		bool effectStarted = currEffect.StartEffect(duration);

		if (!effectStarted)
		{
			Prepared = false;
			state = State.Disabled;
			return;
		}

		GrabInitialRenderTexture();

		// Both effects draw from InitialRenderTarget, so without one from the camera manager the
		// effect is switched off.
		if (initialRenderTarget == null)
		{
			Prepared = false;
			state = State.Disabled;
			return;
		}
	
		Prepared = true;
		
		state = State.FadingIn;
		// The same value feeds Timer and TotalFadeDuration, so effects see progress run from 0 to
		// 1 as the timer drops to zero.
		timer = duration;
		totalFadeDuration = duration;
	}
	
	public void FinishEffect(float duration)
	{
		if (!SystemInfo.supportsImageEffects)
		{
			return;
		}

		currEffect.FinishEffect(duration);

		state = State.FadingOut;
		timer = duration;
		totalFadeDuration = duration;
	}

	void GrabInitialRenderTexture()
	{
		CameraManager camManager = FindObjectOfType(typeof(CameraManager)) as CameraManager;
		
		// When no CameraManager exists, rt is null and initialRenderTarget keeps its previous
		// value.
		RenderTexture rt = camManager?camManager.RenderTarget:null;
		if (rt != null)
		{
			initialRenderTarget = rt;
		}
	}
#endregion

}
