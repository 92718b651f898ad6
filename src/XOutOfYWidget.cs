/*
 * Shows an "x / y" counter made of sprites by giving each number sprite the entry of
 * numberSpriteNames for its digit.
 */
using UnityEngine;

public class XOutOfYWidget : MonoBehaviour
{
	public UISprite slashSprite;
	public UISprite firstNumberSprite;
	public UISprite lastNumberSprite;

	public string[] numberSpriteNames = new string[]{	"TC_Texto_0",
														"TC_Texto_1",
														"TC_Texto_2",
														"TC_Texto_3",
														"TC_Texto_4",
														"TC_Texto_5",
														"TC_Texto_6",
														"TC_Texto_7",
														"TC_Texto_8",
														"TC_Texto_9" };
	public string slashSpriteName = "TC_Texto_Barra";

	void Start ()
	{
	
	}

	public void UpdateText(int x, int y)
	{
		// Only the last digit is kept, so 12 and 15 show as 2 and 5.
		x = x % 10;
		y = y % 10;

		firstNumberSprite.spriteName = numberSpriteNames[x];
		lastNumberSprite.spriteName = numberSpriteNames[y];
	}
}
