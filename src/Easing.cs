/// <summary>
/// Static easing curves that map time within total_time to a value moving from init to init+diff.
/// They are linear, quintic ease-in, and a quadratic ease-in-out split at half of total_time.
/// </summary>
public class Easing {
	
	public static float CalcLinear(float time, float init, float diff, float total_time) {
        return diff * time / total_time + init;
    }

    // quintic
    public static float CalcEaseIn(float time, float init, float diff, float total_time) {
        time /= total_time;
        return diff * time * time * time * time * time + init;
    }
	
	public static float CalcEaseInOut(float time, float init, float diff, float total_time) {
		// For example, time 0.75 of 1 becomes 1.5 and takes the second half, giving init +
		// 0.875·diff.
		time /= total_time / 2;
        if (time < 1.0f) return diff / 2.0f * time * time + init;
        time--;
        return -diff / 2.0f * (time * (time - 2.0f) - 1.0f) + init;
	}

}
