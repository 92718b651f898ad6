// Stands in for NGUI 2.x (the UI plugin): widgets hold their values (public fields, so Instantiate copies them), nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
	public enum Pivot { Center }

	public Color color = Color.white;
	public int depth;
	public Pivot pivot = Pivot.Center;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}
}

public class UILabel : UIWidget
{
	public string text = "";
	public UIFont font;
	public int lineWidth;
	public int maxLineCount;

	public void MarkAsChanged() { }
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;

	public UIAtlas.Sprite sprite
	{
		get { return atlas != null ? atlas.GetSprite(spriteName) : null; }
	}
}

public class UISlicedSprite : UISprite { }

public class UIFilledSprite : UISprite { }

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIFont : MonoBehaviour { }

public class UIAtlas : MonoBehaviour
{
	[System.Serializable]
	public class Sprite
	{
		public string name = "Unity Bug";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
	}

	public Material spriteMaterial;
	public List<Sprite> spriteList = new List<Sprite>();

	public Texture texture
	{
		get { return spriteMaterial != null ? spriteMaterial.mainTexture : null; }
	}

	public Sprite GetSprite(string name)
	{
		return spriteList.Find(s => s.name == name);
	}

	// Not in stock NGUI: the project's addition, matching the name ignoring case.
	public Sprite GetSpriteCaseInsensitive(string name)
	{
		return spriteList.Find(s => string.Equals(s.name, name, System.StringComparison.OrdinalIgnoreCase));
	}
}

public class UIPanel : MonoBehaviour { }

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;
}

public class UICamera : MonoBehaviour
{
	public bool useMouse = true;

	// No pointer is ever over a widget here.
	static public bool IsHighlighted(GameObject go)
	{
		return false;
	}
}

public class UIButtonColor : MonoBehaviour
{
	public GameObject tweenTarget;
	public Color hover = new Color(0.6f, 1f, 0.2f, 1f);

	Color mColor = Color.white;
	bool mStarted;

	public Color defaultColor
	{
		get { Start(); return mColor; }
		set { Start(); mColor = value; }
	}

	void Start()
	{
		if (!mStarted)
		{
			mStarted = true;
			if (tweenTarget == null) tweenTarget = gameObject;
			UIWidget widget = tweenTarget.GetComponent<UIWidget>();
			if (widget != null) mColor = widget.color;
		}
	}
}

public class UIButton : UIButtonColor
{
	public bool isEnabled = true;

	protected virtual void OnEnable() { }

	// Not in stock NGUI: the project's addition, showing the hover colour (or the default one) at once.
	public void ForceHover(bool isOver)
	{
		Color normal = defaultColor;
		UIWidget widget = tweenTarget.GetComponent<UIWidget>();
		if (widget != null) widget.color = isOver ? hover : normal;
	}
}

public class UIButtonScale : MonoBehaviour
{
	public Transform tweenTarget;

	Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
	Vector3 mScale;
	bool mStarted;

	// Not in stock NGUI: the project's addition, applying the hover scale (or the original one) at once.
	public void FocusWidget(bool focus)
	{
		if (!mStarted)
		{
			mStarted = true;
			if (tweenTarget == null) tweenTarget = transform;
			mScale = tweenTarget.localScale;
		}
		tweenTarget.localScale = focus ? Vector3.Scale(mScale, hover) : mScale;
	}
}

public class UIButtonSound : MonoBehaviour
{
	public AudioClip audioClip;
	public float volume = 1f;
}

public class UICheckbox : MonoBehaviour
{
	public bool isChecked = true;
}

public class UISlider : MonoBehaviour
{
	public delegate void OnValueChange(float val);

	public Transform foreground;
	public int numberOfSteps = 0;
	public OnValueChange onValueChange;

	float rawValue = 1f;

	public float sliderValue
	{
		get { return numberOfSteps > 1 ? Mathf.Round(rawValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : rawValue; }
		set
		{
			float prev = sliderValue;
			// The foreground is never moved in this stub, unlike NGUI, which resizes it to show
			// the value.
			rawValue = Mathf.Clamp01(value);
			if (sliderValue != prev && onValueChange != null) onValueChange(sliderValue);
		}
	}
}

public class UIScrollBar : MonoBehaviour
{
	float mScroll = 0f;
	float mSize = 1f;

	public float scrollValue
	{
		get { return mScroll; }
		set { mScroll = Mathf.Clamp01(value); }
	}

	public float barSize
	{
		get { return mSize; }
		set { mSize = Mathf.Clamp01(value); }
	}
}

public class UIDraggablePanel : MonoBehaviour
{
	public UIScrollBar verticalScrollBar;
}

public class UIGrid : MonoBehaviour
{
	public bool repositionNow = false;
}

public class UIInput : MonoBehaviour
{
	public string text = "";
}

public class UIPopupList : MonoBehaviour { }

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	public VoidDelegate onClick;
	public BoolDelegate onPress;
	public VectorDelegate onDrag;

	static public UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

static public class NGUITools
{
	static public float soundVolume { get; set; } = 1f;

	/// <summary>
	/// Both overloads play nothing in this stub, unlike NGUI, which plays the clip through an audio
	/// source at the listener.
	/// </summary>
	static public void PlaySound(AudioClip clip) { }

	static public void PlaySound(AudioClip clip, float volume) { }
}

public class Localization : MonoBehaviour
{
	static Localization mInst;

	public TextAsset[] languages;

	Dictionary<string, string> mDictionary = new Dictionary<string, string>();
	string mLanguage;

	// Creates itself on first use, as NGUI does.
	static public Localization instance
	{
		get
		{
			if (mInst == null)
			{
				mInst = FindObjectOfType(typeof(Localization)) as Localization;
				if (mInst == null)
				{
					GameObject go = new GameObject("_Localization");
					DontDestroyOnLoad(go);
					mInst = go.AddComponent<Localization>();
				}
			}
			return mInst;
		}
	}

	// A scene's Localization outlives the level loads, as NGUI's keeps itself.
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	// Loads the asset of that name from languages: "key = value" lines, "//" comments, "\n" escapes.
	public string currentLanguage
	{
		get { return mLanguage; }
		set
		{
			mDictionary.Clear();
			TextAsset asset = languages != null ? System.Array.Find(languages, a => a != null && a.name == value) : null;
			if (asset == null) return;
			// No OnLocalize message goes out in this stub, unlike NGUI, which sends it so labels
			// update to the new language.
			mLanguage = value;
			foreach (string line in asset.text.Split('\n'))
			{
				string[] split = line.Split(new char[] { '=' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
				if (split.Length == 2 && !line.StartsWith("//")) mDictionary[split[0].Trim()] = split[1].Trim().Replace("\\n", "\n");
			}
		}
	}

	public string Get(string key)
	{
		string val;
		return mDictionary.TryGetValue(key, out val) ? val : key;
	}
}
