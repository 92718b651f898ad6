/*
 * Shows every achievement as an icon in a grid and lets directional input move a focus highlight
 * across it, showing the focused achievement's localized title and description. The grid is built
 * once from a single sample sprite on the first activation. Each activation then refreshes the
 * locked or unlocked icons and resets the focus to the first entry. Input handling moves the focus
 * index, wraps it around rows and columns, and clamps it into the partial last row before updating
 * the highlights.
 */
using UnityEngine;

public class NGUIAchievementsScreen : NGUIBaseScreen 
{
    public UIButton backButton;
    public UISprite sampleSprite;
    public UILabel achievementTitleLabel;
    public UILabel achievementDescLabel;

    public float xDistBetweenSprites = 90f;
    public float yDistBetweenSprites = 90f;
    public int numAchievementsPerRow = 8;

    public Color unlockedColor = Color.white;
    public Color lockedColor = new Color(0.75f, 0.75f, 0.75f);
    public float distBetweenItems = 100f;

    /// <summary>
    /// Index i holds the widget for AchievementType i; the array stays null until the first
    /// activation builds it.
    /// </summary>
    private UISprite[] sprites = null;
    /// <summary>
    /// Derived while building; navigation treats the grid as numRows * numAchievementsPerRow cells
    /// even though the last row may be partly empty.
    /// </summary>
    private int numRows = 1;
    private int achievementFocused = 0;

    public override ScreenType Type
    {
        get { return ScreenType.Achievements; }
    }

    private void Start()
    {
        Init();
        UIEventListener.Get(backButton.gameObject).onClick += OnGoBack;
    }

    public override void PostActivation()
    {
        base.PostActivation();

        SetCareerBackground(false);

        if (sprites == null)
        {
            GenerateAchievementWidgets();
        }
        UpdateAchievementStates();

        achievementFocused = 0;
        FocusAchievement(achievementFocused, true);
    }

    protected override void UpdateScreenInputs()
    {
        // Input is ignored until 0.2 seconds have passed since the last handled press, and every
        // handled move resets that timer, which throttles a held stick.
        if (timeSinceLastPress < 0.2f)
        {
            return;
        }

        if (bPressed || backPressed)
        {
            OnGoBack(null);
            timeSinceLastPress = 0f;
        }

        // Stays -1 when no direction moved the focus, so highlights change only on a move.
        int focusToRemove = -1;

        // Move achievement focus
        if (verticalAxis < -0.5f)
        {
            focusToRemove = achievementFocused;
            achievementFocused -= numAchievementsPerRow;
            if (achievementFocused < 0)
            {
                achievementFocused += numRows * numAchievementsPerRow;
                if (achievementFocused >= sprites.Length)
                {
                    achievementFocused = sprites.Length - 1;
                }
            }
            timeSinceLastPress = 0f;
        }
        else if (verticalAxis > 0.5f)
        {
            focusToRemove = achievementFocused;
            // Moving to the next row wraps by modulo over the whole grid: 26 becomes 34 % 32 = 2,
            // while 20 becomes 28 and is clamped to 26.
            achievementFocused = (achievementFocused + numAchievementsPerRow) % (numRows * numAchievementsPerRow);
            if (achievementFocused >= sprites.Length)
            {
                achievementFocused = sprites.Length - 1;
            }
            
            timeSinceLastPress = 0f;
        }

        // Column moves stay within the row and wrap: going left from index 24 (column 0) gives
        // column 7, index 31, which is clamped to 26.
        if (horizontalAxis < -0.5f)
        {
            focusToRemove = achievementFocused;
            int row = achievementFocused / numAchievementsPerRow;
            int col = achievementFocused % numAchievementsPerRow;
            col--;
            if (col < 0)
            {
                col = numAchievementsPerRow - 1;
            }
            achievementFocused = row * numAchievementsPerRow + col;
            if (achievementFocused >= sprites.Length)
            {
                achievementFocused = sprites.Length - 1;
            }

            timeSinceLastPress = 0f;
        }
        else if (horizontalAxis > 0.5f)
        {
            focusToRemove = achievementFocused;
            int row = achievementFocused / numAchievementsPerRow;
            int col = achievementFocused % numAchievementsPerRow;
            col = (col + 1) % numAchievementsPerRow;
            achievementFocused = row * numAchievementsPerRow + col;
            // Stepping right past the end of the short last row wraps to its first cell; for
            // example, 26 goes to 27 and then back to 24.
            if (achievementFocused >= sprites.Length)
            {
                achievementFocused = row * numAchievementsPerRow;
            }

            timeSinceLastPress = 0f;
        }

        if (focusToRemove != -1)
        {
            FocusAchievement(focusToRemove, false);
            FocusAchievement(achievementFocused, true);
        }
    }

    /// <summary>
    /// The sample sprite itself becomes entry 0 and sets the grid origin; each copy is parented
    /// beside it, shifted right by column and down by row. With 27 entries and 8 per row, indices
    /// 24 to 26 form a fourth, partial row, and numRows ends at 4.
    /// </summary>
    private void GenerateAchievementWidgets()
    {
        GameObject sampleObject     = sampleSprite.gameObject;
        Transform sampleTrans       = sampleSprite.transform;
        Transform spriteRoot        = sampleSprite.transform.parent;
        AchievementsManager ac = AchievementsManager.Instance;

        int numAchievements = 27;

        sprites = new UISprite[numAchievements];
        sprites[0] = sampleSprite;

        float xFirst = sampleSprite.transform.localPosition.x;
        float yFirst = sampleSprite.transform.localPosition.y;
        for (int i = 1; i < numAchievements; ++i)
        {
            GameObject newSprite = Instantiate(sampleObject) as GameObject;
            newSprite.transform.parent = spriteRoot;

            int row = i / numAchievementsPerRow;
            int col = i % numAchievementsPerRow;
            float xPos = xFirst + col * xDistBetweenSprites;
            float yPos = yFirst - row * yDistBetweenSprites;
            newSprite.transform.localPosition = new Vector3(xPos, yPos, 0.0f);
            newSprite.transform.localScale = sampleTrans.localScale;
            newSprite.transform.localRotation = sampleTrans.localRotation;

            sprites[i] = newSprite.GetComponent<UISprite>();
            numRows = Mathf.Max(row + 1, numRows);
        }

        // These initial sprite names are overwritten by UpdateAchievementStates with the locked or
        // unlocked variants.
        for (int i = 0; i < numAchievements; ++i)
        {
            AchievementType achievement = (AchievementType)i;
            sprites[i].spriteName = ac.GetAchievementSpriteName(achievement);
        }
    }

    private void UpdateAchievementStates()
    {
        AchievementsManager ac = AchievementsManager.Instance;
        for (int i = 0; i < sprites.Length; ++i)
        {
            BaseAchievement achievement = ac.GetAchievement((AchievementType)i);
            bool unlocked = achievement.Unlocked;
            sprites[i].spriteName = unlocked ? achievement.IconUnlockedSpriteName : achievement.IconLockedSpriteName;
        }
    }

    /// <summary>
    /// Toggles the scale effect on the widget when the index is in range and the widget has one,
    /// then shows that achievement's localized title and description.
    /// </summary>
    private void FocusAchievement(int index, bool focused)
    {
        UISprite sprite = null;
        if (index >= 0 && index < sprites.Length)
        {
            sprite = sprites[index];
        }
        UIScaleInOut scale = (sprite != null) ? sprite.GetComponent<UIScaleInOut>() : null;
        if (scale != null)
        {
            scale.FocusWidget(focused);
        }

        AchievementsManager ac = AchievementsManager.Instance;
        achievementTitleLabel.text = ac.GetAchievementLocalizedTitle((AchievementType)index);
        achievementDescLabel.text = ac.GetAchievementLocalizedDesc((AchievementType)index);
    }

    public void OnGoBack (GameObject obj)
    {
        menuManager.ChangeScreen(ScreenType.Extras);
    }
}
