/*
 * Pulses the alpha of the EarthUISprite on the same object between 0.5 and 1, using the absolute
 * cosine of an angle that advances with battle delta time; SetBlinkSpeedRate sets how fast the
 * angle turns or switches the blink off.
 */
using UnityEngine;
using Earth;

public class BattleUISpriteBlink : MonoBehaviour 
{
	EarthUISprite sprite;
    float currentAngle;
    float rotAngle = RotAnglePerSec;
    const float RotAnglePerSec = 480f;

    public void SetBlinkSpeedRate(int rank)
    {
        // Start is called here so the sprite is looked up even if Unity has not run Start yet.
        Start();
        if (sprite == null)
        {
            return;
        }
        sprite.alpha = 1.0f;
        this.currentAngle = 0f;

        rank = Mathf.Clamp(rank, -1, 5);

        if (rank < 0)
        {
            this.enabled = false;
        }
        else
        {
            this.enabled = true;
            // Higher ranks blink slower: rank 0 turns 480 degrees per second and rank 5 turns 80.
            // Since |cos| repeats every 180 degrees, rank 0 gives one pulse every 0.375 s.
            this.rotAngle = RotAnglePerSec / ((float)rank + 1);
            if (rotAngle < 0.1f) rotAngle = 0.1f;
        }
    }

	void Start()
	{
		if (sprite == null) 
		{
			sprite = GetComponent<EarthUISprite>();
			if (sprite == null) {
				this.enabled = false;
			}
		}
	}
	
	// Update is called once per frame
    void Update()
    {
        this.sprite.alpha = 0.5f + 0.5f * Mathf.Abs(Mathf.Cos(this.currentAngle * Mathf.Deg2Rad));
        this.currentAngle += this.rotAngle * EarthUtil.GetBattleDeltaTime();
        if (this.currentAngle > 360f)
        {
            this.currentAngle -= 360f;
        }
    }
}
