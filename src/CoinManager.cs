using UnityEngine;

public class CoinManager : MonoBehaviour
{
    Coin[] coins;
    bool coinsEnabled;
    public float timeToRespawnCoins = 30.0f;

    public Coin[] Coins
    {
        get { return coins; }
    }

    public bool CoinsEnabled
    {
        get { return coinsEnabled; }
    }

    /// <summary>
    /// FindObjectsOfType returns only active objects, so this search must run before any coin is
    /// deactivated. Outside Career, coins are hidden here.
    /// </summary>
    private void Awake()
    {
        // Set active if GameMode is Career
        GameSetupInfo config = GameSetupInfo.Instance;
        coinsEnabled = (config.GameType == GameType.Career);

        // Find all coins
        coins = FindObjectsOfType(typeof(Coin)) as Coin[];

        // Set this as the coins manager to all coins, and set coins visibility
        for (int i = 0; i < coins.Length; ++i)
        {
            coins[i].Manager = this;
            coins[i].gameObject.SetActive(coinsEnabled);
        }
    }

    void Update()
    {
    }
}
