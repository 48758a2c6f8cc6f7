using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// フィールドミッションのナビ画面
/// Shows the route of a field mission on the map: the route is searched and drawn for party 1,
/// the camera looks at both ends, and the back button takes it all away again.
/// </summary>
public class euiNavFieldMission : euiScene
{
	public float cameraElevation = 0.0f;
	public float cameraDistance = 50.0f;

	private entityDungeon m_dungeon;
	private bool m_isOpenAnim = false;

	public entityDungeon dungeon { get { return m_dungeon; } }

	/// <summary>
	/// ミッションのルートを表示する
	/// </summary>
	public void Disp(entityDungeon dungeon)
	{
		m_dungeon = dungeon;
		if (dungeon == null)
		{
			return;
		}
		m_isOpenAnim = true;
		navUtil.LoadFieldMission(dungeon);
		List<string> objects = new List<string>();
		objects.Add(dungeon.routeObjectIdS);
		objects.Add(dungeon.routeObjectIdE);
		navUtil.SetCameraTargetObjects(objects, cameraElevation, cameraDistance);
		base.Disp();
	}

	public override bool IsPlayOpenAnim()
	{
		return m_isOpenAnim;
	}

	/// <summary>
	/// 戻る：ルートを消して画面を閉じる
	/// </summary>
	public void OnButton_Back(GameObject obj)
	{
		int partyNo = 1;
		SingletonMonoBehaviour<navMng>.instance.GetMeshParty().DestroyRoute(partyNo);
		SingletonMonoBehaviour<navMng>.instance.GetSearchMap(partyNo).Clear();
		m_dungeon = null;
		m_isOpenAnim = false;
		DispOff();
		EndScene();
	}

	protected override void FinalizeScene()
	{
		m_dungeon = null;
		m_isOpenAnim = false;
	}

	protected override IEnumerator SceneMain()
	{
		// メインループ
		for( ; ; ){
			yield return new WaitForEndOfFrame();
		}
	}
}
