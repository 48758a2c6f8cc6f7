/*
 * Scene-lifetime singleton that, during Awake, builds a list of ResetableUtil objects from many
 * classes and passes each one to Resetable.OnStartScene. Finalizee tears down UI state and then
 * passes the same objects, in the same order, to Resetable.OnEndScene. isRunningScene is raised in
 * Awake and lowered by Finalizee or OnDestroy. OnDestroy also destroys root GameObjects, sparing
 * the ones named System or UI.
 */
using UnityEngine;
using System.Collections.Generic;

/*====================================================================*/
public class FirstScript : SingletonMonoBehaviour<FirstScript>
{
	public bool			isRunningScene;
	/// <summary>
	/// Filled once by Register during Awake; its order is the order in which both the start and the
	/// end callbacks run.
	/// </summary>
	private List<Resetable> resetableClasses = new List<Resetable>();

	/// <summary>
	/// Appends one new instance per type, so calling it twice would register every type twice; it
	/// is called only from Awake. A type that needs scene start and end callbacks has to be added
	/// to this list.
	/// </summary>
	private void Register()
	{
		resetableClasses.Add((Resetable)new MathUtil.ResetableUtil());
		resetableClasses.Add((Resetable)new AnimationUtil.ResetableUtil());
		resetableClasses.Add((Resetable)new AvatarEquipmentPart.ResetableUtil());
		resetableClasses.Add((Resetable)new AvatarModel.ResetableUtil());
		resetableClasses.Add((Resetable)new BaseAddSlot.ResetableUtil());
		resetableClasses.Add((Resetable)new svBattleAI.ResetableUtil());
		resetableClasses.Add((Resetable)new workObject.ResetableUtil());
		resetableClasses.Add((Resetable)new euiBasePlayAnim.ResetableUtil());
		resetableClasses.Add((Resetable)new SubResumeParty.ResetableUtil());
		resetableClasses.Add((Resetable)new GenerateTerrainMesh.ResetableUtil());
		resetableClasses.Add((Resetable)new ObjCloud.ResetableUtil());
		resetableClasses.Add((Resetable)new TerrainSetup.ResetableUtil());
		resetableClasses.Add((Resetable)new AppConstParam.ResetableUtil());
		resetableClasses.Add((Resetable)new TerrainObjectMng.ResetableUtil());
		resetableClasses.Add((Resetable)new TerrainObjectMng.GenPointData.ResetableUtil());
		resetableClasses.Add((Resetable)new Atmosphere.ResetableUtil());
		resetableClasses.Add((Resetable)new Cloud.ResetableUtil());
		resetableClasses.Add((Resetable)new BulletGenerator.ResetableUtil());
		resetableClasses.Add((Resetable)new Environment.ResetableUtil());
		resetableClasses.Add((Resetable)new euiMapObjMng.ResetableUtil());
		resetableClasses.Add((Resetable)new euiButtonMng.ResetableUtil());
		resetableClasses.Add((Resetable)new euiSceneRenderQueue.ResetableUtil());
		resetableClasses.Add((Resetable)new GraphicsUtil.ResetableUtil());
		resetableClasses.Add((Resetable)new navRouteMng.ResetableUtil());
		resetableClasses.Add((Resetable)new SubModel.ResetableUtil());
		resetableClasses.Add((Resetable)new NightLightObjectMng.ResetableUtil());
		resetableClasses.Add((Resetable)new NTerrain.Class.NodeIndices.ResetableUtil());
		resetableClasses.Add((Resetable)new AppTerrainUtil.ResetableUtil());
		resetableClasses.Add((Resetable)new CustomEffectMng.ResetableUtil());
		resetableClasses.Add((Resetable)new SystemUtil.ResetableUtil());
		resetableClasses.Add((Resetable)new TerrainRootNode.ResetableUtil());
		resetableClasses.Add((Resetable)new WwwUtil.ResetableUtil());
		resetableClasses.Add((Resetable)new Earth.Battle.ItemIcon.ResetableUtil());
		resetableClasses.Add((Resetable)new euiIconStatus.ResetableUtil());
		resetableClasses.Add((Resetable)new objMng.ResetableUtil());
		resetableClasses.Add((Resetable)new objUnit.ResetableUtil());
		resetableClasses.Add((Resetable)new uiUtil.ResetableUtil());
		resetableClasses.Add((Resetable)new RenderTextureMng.ResetableUtil());
		resetableClasses.Add((Resetable)new Earth.Effect.Loula.ResetableUtil());
		resetableClasses.Add((Resetable)new dispAvatar.ResetableUtil());
		resetableClasses.Add((Resetable)new euiEffectBunch.ResetableUtil());
		resetableClasses.Add((Resetable)new objUnit_enemy_mission.ResetableUtil());
	}

	/// <summary>
	/// Walks the list by index and hands each non-null entry to Resetable.OnStartScene; it must run
	/// after Register, or the list is empty and nothing is started.
	/// </summary>
	private void Initialize()
	{
		int count = resetableClasses.Count;
		for(int i=0; i<count; i++)
		{
			Resetable resetableClass = resetableClasses[i];
			if(resetableClass != null)
			{
				Resetable.OnStartScene(resetableClass);
			}
		}
	}

	/// <summary>
	/// Ends the scene in a fixed order: the running flag goes down first, then the NGUI scene for
	/// BaseMng, Earth.UI and UILabel static references are cleared, and only then is each entry
	/// passed to Resetable.OnEndScene. The list is not emptied, so the same objects stay
	/// registered.
	/// </summary>
	public void Finalizee()
	{
		isRunningScene = false;

		nguiMng.instance.EndScene<BaseMng>();

		Earth.UI.Clear();

		UILabel.ClearStaticReferences();			// labelprinter使用後のNGUI1.22不具合修正

		int count = resetableClasses.Count;
		for(int i=0; i<count; i++)
		{
			Resetable resetableClass = resetableClasses[i];
			if(resetableClass != null)
			{
				Resetable.OnEndScene(resetableClass);
			}
		}
	}

	/// <summary>
	/// Destroys each root GameObject found by FindObjectsOfType unless it is named "System" or
	/// "UI", then runs the base singleton teardown. Children are skipped because destroying a root
	/// also destroys its children.
	/// </summary>
	public override void OnDestroy()
	{
		isRunningScene = false;

		List<GameObject> destroyTargets = new List<GameObject>();

		Object[] gameObjects = GameObject.FindObjectsOfType(typeof(GameObject));    
		foreach(GameObject gameObject in gameObjects)
		{
			if(gameObject.transform.parent != null)continue;

			// Only these exact names survive the teardown; any other root object, even one with a
			// similar name, is destroyed.
			switch(gameObject.name)
			{
			case "System":
			case "UI":
				continue;
			}

			destroyTargets.Add(gameObject);
		}

		foreach(GameObject destroyTarget in destroyTargets)
		{
			GameObject.Destroy(destroyTarget);
		}

		base.OnDestroy();
	}

	/// <summary>
	/// Order matters: the flag is raised before base.Awake, and Register must run before Initialize
	/// so the list is filled when the start callbacks fire.
	/// </summary>
	protected override void Awake()
	{
		isRunningScene = true;
		
		base.Awake();

		Register();
		Initialize();
	}

}
