/// <summary>
/// Holds a copy of a scene's day-cycle settings: four start/end pairs, sun rotation speeds, outer
/// light offset and scale, and tree and grass tilt limits. Cache copies all fourteen values from a
/// Scene and SetToScene writes them back, so calling Cache, editing the scene, then SetToScene
/// restores the cached values. Until Cache runs, the fields keep their initializer defaults.
/// </summary>
public class TimeValue
{
	/// <summary>
	/// The ST_/END_ defaults form four ascending pairs: 4–6, 10–12, 17–19 and 20–22.
	/// </summary>
	public float	ST_night2morning		= 4;
	public float	END_night2morning		= 6;
	public float	ST_morning2noon		= 10;
	public float	END_morning2noon		= 12;
	public float	ST_noon2evening		= 17;
	public float	END_noon2evening		= 19;
	public float	ST_evening2night		= 20;
	public float	END_evening2night		= 22;

	// 태양 회전 속도
	public float	m_sunRotSpeed		= 10.0f;
	public float	m_sunXRotSpeed		= 1.0f;

	// 외부 조명 
	public float	m_outerLightOffset	= 0.5f;
	public float	m_outerLightScale	= 1.0f;

	// 나무 & 잔디 기울임 
	public float	m_treeTiltMax		= 60.0f;
	public float	m_grassTiltMax		= 60.0f;


	public TimeValue() { }

	/// <summary>
	/// Copies each float by value, so later edits to the scene do not change these fields until
	/// Cache runs again.
	/// </summary>
	public void	Cache(Scene scene)
	{
		ST_night2morning		= scene.ST_night2morning;
		END_night2morning		= scene.END_night2morning;
		ST_morning2noon		= scene.ST_morning2noon;
		END_morning2noon		= scene.END_morning2noon;
		ST_noon2evening		= scene.ST_noon2evening;
		END_noon2evening		= scene.END_noon2evening;
		ST_evening2night		= scene.ST_evening2night;
		END_evening2night		= scene.END_evening2night;

		m_sunRotSpeed			= scene.m_sunRotSpeed;
		m_sunXRotSpeed			= scene.m_sunXRotSpeed;

		m_outerLightOffset		= scene.m_outerLightOffset;
		m_outerLightScale		= scene.m_outerLightScale;

		m_treeTiltMax			= scene.m_treeTiltMax;
		m_grassTiltMax			= scene.m_grassTiltMax;
	}

	/// <summary>
	/// Overwrites every matching scene field, so any scene edits made since Cache are lost.
	/// </summary>
	public void	SetToScene(Scene scene)
	{
		scene.ST_night2morning	= ST_night2morning;
		scene.END_night2morning = END_night2morning;
		scene.ST_morning2noon	= ST_morning2noon;
		scene.END_morning2noon	= END_morning2noon;
		scene.ST_noon2evening	= ST_noon2evening;
		scene.END_noon2evening	= END_noon2evening;
		scene.ST_evening2night	= ST_evening2night;
		scene.END_evening2night = END_evening2night;

		scene.m_sunRotSpeed		= m_sunRotSpeed;
		scene.m_sunXRotSpeed	= m_sunXRotSpeed;

		scene.m_outerLightOffset	= m_outerLightOffset;
		scene.m_outerLightScale		= m_outerLightScale;

		scene.m_treeTiltMax		= m_treeTiltMax;
		scene.m_grassTiltMax	= m_grassTiltMax;
	}
}
