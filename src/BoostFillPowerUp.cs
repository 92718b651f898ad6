using UnityEngine;

/// <summary>
/// This power-up fills the boost juice bar instantly.
/// </summary>
public class BoostFillPowerUp : IPowerUp {
    public const float BoostJuiceIncrement = 1.0f;
    private bool used = false;
	
	public BoostFillPowerUp()
	{
		Reset();
	}

    #region IPowerUp implementation

    public virtual PowerUpType Type {
        get { return PowerUpType.BoostFill; }
    }

    public virtual bool Used {
        get { return used; }
    }

    public virtual void Reset() {
        this.used = false;
    }

    public virtual bool TriggerPowerUp(LogicPlayer player) {
        if (used) {
            return true;
        }
        var car = player.GetComponent<Car>();
        // When the bar is already at or above the increment, the fill is skipped and the power-up
        // stays unused but still reports that it is finished.
        if (car.BoostBar >= BoostFillPowerUp.BoostJuiceIncrement) {
            return true;
        }
        car.BoostBar += BoostFillPowerUp.BoostJuiceIncrement;
        used = true;

        return true;
    }

    // Important: Returning true means power-up use is over (there is nothing more to wait for).
    public virtual bool ForceTriggerPowerUp(LogicPlayer player, Vector3 position, LogicPlayer target) {
        var car = player.GetComponent<Car>();
        car.BoostBar += BoostFillPowerUp.BoostJuiceIncrement;
        used = true;

        return true;
    }

    public virtual void Update() {
    }
    #endregion
}
