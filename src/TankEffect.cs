/*
 * Turns tank movement and shooting on or off from the "move" and "fire" game variables. A missing
 * variable counts as 0, and only the value 1 starts an effect.
 */
using UnityEngine;

public class TankEffect : GameEffect {
    
    TankMovementEffect moveEffect;
    TankShootEffect shootEffect;

	/// <summary>
	/// Must run before ApplyChanges, which calls both effects found here.
	/// </summary>
	public override void Init () {
        moveEffect = FindObjectOfType<TankMovementEffect>();
        shootEffect = FindObjectOfType<TankShootEffect>();
    }

    public override void ApplyChanges () {
        int fire = 0;
        if (GlobalStat.variables.ContainsKey("fire")) {
            fire = (int)GlobalStat.variables["fire"];
        }
        int move = 0;
        if (GlobalStat.variables.ContainsKey("move")) {
            move = (int) GlobalStat.variables["move"];
        }

        if (move == 1) {
            moveEffect.StartEffect();
        } else {
            moveEffect.StopEffect();
        }
        
        
        if (fire == 1) {            
            shootEffect.StartShooting();
        } else {
            shootEffect.StopShooting();
        }
	}
}
