using UnityEngine;

/// <summary>
/// Control that displays a list of images and allows the user to select one of the. This is used in the Main Menu
/// to select which vehicle to use and on the track selection screens. It tracks the user's drags on the center panel
/// (which has to be full size to allow the user to drag from far from the images as well) and can also read the arrow
/// keys inputs
/// </summary>
public class UISelectFromListControl : MonoBehaviour {

	public const float TimeBetweenButtonPresses = 0.2f;	// Time between two keyboard or joystick button presses
	public UISprite[] images;	// The images of all elements
	public string[] elemNames;	// The names of each element
	public bool[] locked;	// Whether each element is locked or not
	public UIButton leftArrow;	// The left arrow to go to list tot he left
	public UIButton rightArrow;	// The right arrow to go to list tot he right
	public GameObject selectionPane;	// The selection panel. It should have colliders to receive the drag input
	public AudioClip selectionChangedSound;	// Sound when the user changes the selection
	public AudioClip selectItemSound;	// Sound when the user has selected an item
	public UIEventListener.VoidDelegate onElementSelected;	// Pointer to the function to call when an element has been selected
	public float timeDraggingToConsiderClick = 0.1f;	// How long the user's press can last to be considered a click and not dragging
	public float maxTotalDragMovementToConsdierClick = 0.25f;	// Maximum total movement allowed for the user to consider it a click and not dragging
	public float selectionChangedSoundVolume = 1.0f;	// Volume of the select changed sound. Useful when they have very high volumes on their own and need to be lowered
	public float selectItemSoundVolume = 1.0f;	// Volume of the select item sound. Useful when a sound has a very high volume and needs to be lowered
	public float timeToMoveTracks = 0.25f;	// How long it takes to change the selection from one image to the next one (i.e. animation)
	public float offsetToNearElems = 400.0f;	// The offset in pixels of elements next to the selected one
	public float offsetToFarElems = 200.0f;	// The offset in pixels of elements beyond the first one to the side
	public float scaleNonSelectedElems = 0.4f;	// The scale of non selected elements
	public float alphaNonSelectedElems = 0.5f;	// The alpha of non selected elements
	public float angleNonSelectedElems = 90.0f;	// The angle in degrees of non selected elements
	public string itemBackgroundSprite = "menuElements_bg";	// The name of the sprite to use as background for each of the items. If empty no background is created
	public Vector3 itemBackgroundSize = new Vector3(180.0f, 120.0f, 1.0f);	// The background size in world coordinates
	public Vector3 itemBackgroundOffset = new Vector3(0.0f, -10.0f, 0.0f);	// The offset of the background from the image
	public bool useBackgroundSprites = true;	// Whether to use or not the background sprites



	/// <summary>
	/// Rounds the fractional pointer, so mid-animation the nearest image counts as selected, e.g.
	/// 2.6 reads as 3.
	/// </summary>
	public int SelectedItem
	{
		get 
		{ 
			return Mathf.RoundToInt(this.selectionPointer);
		}
		internal set 
		{ 
			this.selectionPointer = value;
			this.selectionTarget = value;
			this.selectionOrigin = value;
		}
	}

	public string SelectedElemName
	{
		get
		{
			int selectedElem = this.SelectedItem;
			// Returns an empty string when elemNames is shorter than the image list instead of
			// throwing.
			if (this.elemNames.Length > selectedElem)
			{
				return this.elemNames[selectedElem];
			}
			Debug.LogWarning("The elem names array doesn't have the same length as the images array!");
			return string.Empty;	
		}
	}

	/// <summary>
	/// The pointer moves continuously for animation and drags; selectionTarget always holds a whole
	/// index within 0 to images.Length - 1.
	/// </summary>
	protected float selectionPointer;	// The "cursor" pointing float to the selected item. Fractional values mean it's between two values
	protected float selectionTarget;	// The target value for the selection pointer
	protected float selectionOrigin;	// The origin time for the movement between one element and the next one
	protected float timeMovingPointer;	// The time that has passed since the last movement of the pointer
	protected Vector3 defaultImgSize;	// All the images should have the same size. We store it once at least
	protected UIWidget[] widgets;	// All the widgets defined in this class
	protected bool dragging; // Whether the user is currently dragging on the UI
	protected float timeSinceLastDragMovement;	// Time since we saw a movement from the user
	protected float draggingSpeed;	// The drag speed in <?> per second
	protected float timeDragging;	// Time that the user has been dragging
	protected float totalDragMovement;	// Amount of horizontal movement registered in the drags
	protected float timeSinceLastButtonPress;	// Time that has passaed since last keyboard or joystick button press (to avoid going through all the options in a millisecond)
	protected UISprite[] backgroundSprites;	// The sprites to use as the images backgrounds

	protected GamepadInputs inputs  = new GamepadInputs();	// Var used to read the inputs from keyboard and joystick
	
	// Use this for initialization
	void Start () 
	{
        this.InitControl();
	}
	
	// Update is called once per frame
	void Update () 
	{
		float deltaTime = Time.deltaTime;
        
		// Read the inputs from the keyboard and the joystick
		this.UpdateInputs( deltaTime );

		// Update the selection pointer
		this.UpdateSelectionPointer();

		// Place the images
		this.PlaceImages();
	}

	// One time initialization
	protected virtual void InitControl()
	{
        // Caches widgets once; the background sprites created below are added later and so are not
        // in this array.
        this.widgets = this.GetComponentsInChildren<UIWidget>();
		// The buttons to move the selection left and right
		UIEventListener.Get( this.leftArrow.gameObject ).onClick += this.OnLeft;
        UIEventListener.Get( this.rightArrow.gameObject ).onClick += this.OnRight;
		// Handle for input access to this
		UIEventListener.Get( this.selectionPane ).onClick += this.OnClick;
		UIEventListener.Get( this.selectionPane ).onDrag += this.OnDrag;
        // All images are assumed to share the first image's scale, so images must hold at least
        // one entry.
        this.defaultImgSize = this.images[0].transform.localScale;

        // Create the optional backgrounds
        if (this.itemBackgroundSprite.Length > 0 && this.useBackgroundSprites)
        {
            this.backgroundSprites = new UISprite[this.images.Length];
            for (int i = 0; i < this.backgroundSprites.Length; ++i)
            {
                GameObject background = new GameObject("Background " + this.images[i].name);
                background.transform.parent = this.images[i].transform.parent;
                background.transform.localPosition = this.images[i].transform.localPosition + this.itemBackgroundOffset;
                background.transform.localRotation = this.images[i].transform.localRotation;
                background.transform.localScale = this.itemBackgroundSize;
                UISprite sprite = background.AddComponent<UISprite>();
                sprite.atlas = this.images[i].atlas;
                sprite.spriteName = this.itemBackgroundSprite;
                sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                // Negative depth keeps the backgrounds drawn beneath the images, whose depth is
                // around 10.
                sprite.depth = -20;
                this.backgroundSprites[i] = sprite;
            }
        }

        // Places the images right away so the first frame does not show the authored layout.
        this.PlaceImages();
	}

	protected virtual void UpdateInputs( float dt )
	{
		// To avoid browsing really fast through the list if we use the joystick or the arrow keys we introduce
		// a period after which to detect further button presses
		this.timeSinceLastButtonPress += dt;
		// Inputs are cleared during the cooldown so a held direction steps once every 0.2 seconds
		// instead of every frame.
		if ( this.timeSinceLastButtonPress < UISelectFromListControl.TimeBetweenButtonPresses )
		{
			this.inputs.Reset();
			return;
		}

		// Get the keyboard/joystick inputs
		InputType input = GameSetupInfo.Instance.User.InputType;
		this.inputs.Update(input);

		// We need signs for the arrows to go to the selected element
		if ( this.inputs.horizontal < -0.5f )
		{
			this.SelectPrev(true);
			this.timeSinceLastButtonPress = 0.0f;
		}
		if ( this.inputs.horizontal > 0.5f )
		{
			this.SelectNext(true);
			this.timeSinceLastButtonPress = 0.0f;
		}
		// Confirm is refused on locked items and when no callback is set; the sound plays only
		// after the callback runs.
		if ( this.inputs.aPressed && !this.IsElemLocked(this.SelectedItem) && this.onElementSelected != null )
		{
			this.onElementSelected( this.gameObject );
			this.timeSinceLastButtonPress = 0.0f;
			if ( this.selectItemSound != null )
			{
				NGUITools.PlaySound( this.selectItemSound, this.selectItemSoundVolume );
			}
		}

		// Update the dragging inputs
		if ( this.dragging )
		{
			// The user's finger has been lifted
			if( !Input.GetMouseButton(0) )
			{
				this.dragging = false;
				this.timeMovingPointer = 0.0f;
				this.selectionOrigin = this.selectionPointer;
				
				// If the user's finger lifted without much speed (i.e. slowly) we will remove all movement and won't go anywhere else
				float speedFalloff = Mathf.Max(1.0f - this.timeSinceLastDragMovement * 5.0f, 0.0f);
                this.draggingSpeed = this.draggingSpeed * speedFalloff;

				// Fling projection: a speed of 10 images per second moves the landing point one
				// image further, then it is clamped and rounded to a whole index.
				float pointerToPlaceImg = this.selectionPointer + 0.1f * this.draggingSpeed;
				// Values less than 0 will move the list just as values above 0 (starting from first element). Since the index has
				// to fit 0 and (images.Length - 1), we need to fix them to that
				pointerToPlaceImg = Mathf.Clamp(pointerToPlaceImg, 0.0f, this.images.Length - 1);
				this.selectionTarget = Mathf.RoundToInt(pointerToPlaceImg);
                this.timeSinceLastDragMovement = 0.0f;
				this.draggingSpeed = 0.0f;
				this.timeDragging = 0.0f;
				this.totalDragMovement = 0.0f;
			}
			else
			{
				this.timeDragging += Time.deltaTime;
			}
			this.timeSinceLastDragMovement += Time.deltaTime;
		}
	}

	protected virtual void UpdateSelectionPointer()
	{
		// A drag sets the pointer directly, so the eased move only runs once the finger is lifted.
		if ( this.selectionPointer != this.selectionTarget && !this.dragging )
        {
            // Get time
            this.timeMovingPointer += Time.deltaTime;
            
			// We can't go beyond the target value if we are not dragging
			if ( this.timeMovingPointer >= this.timeToMoveTracks )
			{
				this.selectionPointer = this.selectionTarget;
			}
			else
			{
				float param = this.timeMovingPointer / this.timeToMoveTracks;
				// Sine easing over a quarter wave starts fast and slows to a stop at the target;
				// halfway through the time about 71% of the distance is covered.
				param = Mathf.Sin( param * 0.5f * Mathf.PI );	// Flexible start and movement
				this.selectionPointer = Mathf.Lerp( this.selectionOrigin, this.selectionTarget, param );
			}
		}
		
	}

	/// <summary>
	/// Layout is recomputed every frame from the pointer alone, so image placement depends on
	/// nothing else.
	/// </summary>
	protected virtual void PlaceImages()
    {
        for (int i = 0; i < this.images.Length; ++i)
        {
            // Distance of the image from the selected one (defining buckets of elements to each side)
            float distanceFromCenter = i - this.selectionPointer;
            // The bucket for each image will be widening its offset to be placed. The closer to the center we are the bigger the offset
            // what means we will have one really big separations, next smaller... while the ones really far will only be separated by some pixels
            float distanceFromCenterValueAbs = Mathf.Abs(distanceFromCenter);
            // Capped interpolator from the images near the center
            float horizPointerInterpolator = Mathf.Min(1.0f, distanceFromCenterValueAbs);   // 0 when it's a selected elem, 1 when it's at the second level separation, from 1 to go it'll always be 1
            float positionOffset = 0.0f;
            // Past one slot, each further slot adds only offsetToFarElems. With the defaults,
            // distance 0.5 gives 200, 1 gives 400 and 2.5 gives 400 + 200 * 1.5 = 700.
            if ( distanceFromCenterValueAbs > 1.0f )
            { 
                // Mins only have the near offset, already taken into account in the minInterpolator, while the others take into
                // account how far they are from the mins
                positionOffset = Mathf.Sign(distanceFromCenter) * (this.offsetToNearElems + this.offsetToFarElems * (distanceFromCenterValueAbs - 1.0f));
            }
            else
            {
                // Mins get just a multiple of their distance so the min ranges from 0 at the center to 1 at each side
                positionOffset = this.offsetToNearElems * distanceFromCenter;
            }

            // Elems further away will be a little more to the back (from 0 at the center to 0.4 at level 2)
            float zOffset = horizPointerInterpolator * 0.5f * this.defaultImgSize.x;

            // Apply the transformations to the images
            this.images[i].transform.localPosition = new Vector3(positionOffset, 0.0f, zOffset);

            // Turn from 6 o'clock to 7 o'clock and  4 o'clock for the hidden images
            float distancedFromPointerClampedToOne = Mathf.Clamp(distanceFromCenter, -1.0f, 1.0f);
            // Rotation is capped at one slot, so every image beyond the neighbours shares the same
            // angle.
            float angleOrientation = distancedFromPointerClampedToOne * this.angleNonSelectedElems;
            this.images[i].transform.localEulerAngles = new Vector3(0.0f, angleOrientation, 0.0f);

            // ... and make them look smaller and less bright, and transparent (i.e. looking like an exit)
            float imgScale = Mathf.Lerp(1.0f, this.scaleNonSelectedElems, horizPointerInterpolator);
            this.images[i].transform.localScale = imgScale * this.defaultImgSize;

            // Render the selected on top so they don't look transparent (they shouldn't as we applied the alpha to the center image)
            this.images[i].depth = 10 - Mathf.RoundToInt(distanceFromCenterValueAbs);

            // Calculate alpha and apply it and also dim it if it's locked
            float currAlpha = Mathf.Lerp(1.0f, this.alphaNonSelectedElems, horizPointerInterpolator);
            // Locked items stay on screen but are drawn at half brightness, keeping the alpha
            // computed for their distance.
            if (this.IsElemLocked(i))
            {
                // Darker for locked ones
                this.images[i].color = new Color(0.5f, 0.5f, 0.5f, currAlpha);
            }
            else
            {
                this.images[i].color = new Color(1.0f, 1.0f, 1.0f, currAlpha);
            }

            // If we have background sprites we must update them as well
            if (this.backgroundSprites != null)
            {
                this.backgroundSprites[i].color = this.images[i].color;
                Vector3 bgrLocalPos = this.images[i].transform.localPosition;
                // The background drops the image's y and adds the scaled offset, so it shrinks
                // together with the image.
                bgrLocalPos.y = 0.0f;
                this.backgroundSprites[i].transform.localPosition = bgrLocalPos + imgScale * this.itemBackgroundOffset;
                this.backgroundSprites[i].transform.localScale = imgScale * this.itemBackgroundSize;
            }
        }
	}

	// Go to the next element
	public virtual void SelectNext( bool playSound )
	{
		// selectionTarget is capped at the last index, so extra presses at either end do nothing
		// and play no sound.
		if ( this.selectionTarget < this.images.Length - 1 )
		{
			this.selectionTarget++;
			this.timeMovingPointer = 0.0f;
			this.selectionOrigin = this.selectionPointer;
			if ( playSound )
			{
				NGUITools.PlaySound( this.selectionChangedSound, this.selectionChangedSoundVolume );
			}
		}
	}

	// Go to the previous element
	public virtual void SelectPrev( bool playSound )
	{
		if ( this.selectionTarget > 0.0f )
		{
			this.selectionTarget--;
			this.timeMovingPointer = 0.0f;
			this.selectionOrigin = this.selectionPointer;
			if ( playSound )
			{
				NGUITools.PlaySound( this.selectionChangedSound, this.selectionChangedSoundVolume );
			}
		}
	}

	// Is the element in the given pos locked?
	public bool IsElemLocked( int index )
	{
		// A missing or short locked array means unlocked, so locked may hold fewer entries than
		// images.
		if ( this.locked == null || this.locked.Length <= index )
		{
			return false;
		}

		return this.locked[index];
	}

	// Arrows left and right of UI

	public void OnLeft(GameObject go)
	{
		this.SelectPrev( false );
	}

    public void OnRight(GameObject go)
	{
		this.SelectNext( false );
	}
	
	public void OnClick( GameObject go )
	{
		// A click only counts as a selection when the press was short and nearly still, so
		// releasing a drag does not select.
		if ( this.timeDragging <= this.timeDraggingToConsiderClick 
            && Mathf.Abs(this.totalDragMovement) < this.maxTotalDragMovementToConsdierClick
            && !this.IsElemLocked( this.SelectedItem ) 
            && this.onElementSelected != null )
		{
			this.onElementSelected( this.gameObject );
		}
	}

	public void OnDrag(GameObject go, Vector2 delta)
	{
		this.dragging = true;
		
		// A drag of one image width in pixels moves the pointer by one slot; dragging left moves
		// towards higher indices.
		float horWorldValue = -(delta.x / this.defaultImgSize.x);
		this.selectionPointer += horWorldValue;
		this.selectionPointer = Mathf.Clamp( this.selectionPointer, 0.0f, this.images.Length - 1 );
		this.selectionTarget = Mathf.RoundToInt( this.selectionPointer );
		// Speed is measured over one frame only, so the fling depends on the last drag event.
		this.draggingSpeed = horWorldValue / Time.deltaTime;
		this.timeSinceLastDragMovement = 0.0f;
		this.totalDragMovement += horWorldValue;
		Debug.Log("onDrag. selectionPointer = " + this.selectionPointer + ", target = " + this.selectionTarget);
	}
		
}
