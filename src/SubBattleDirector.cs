/*
 * Plays a scripted battle presentation from a list of parsed commands whose arguments are kept in
 * shared typed pools. Load passes a text script to SubBattleParser, which fills _commands and
 * _arguments. Each Command stores indices into the float, int or string lists, not the values
 * themselves. Run is called once per frame: it first lets any pending WaitObject count down or
 * poll, then executes commands in order through ExecCommand until one returns a wait or the list
 * ends. ExecCommand dispatches to sound, camera, UI, character and background helpers, and current
 * keeps the position between frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Earth;
using Earth.BattleUI;
using Earth.Battle;

using Earth.Battle.LuaEvent;

/// <summary>
/// バトル演出を行うクラスです
/// </summary>
public class SubBattleDirector
{
	/// <summary> 関数呼び出し種類 </summary>
	public enum ArgumentsType
	{
		/// <summary>
		/// Names the three pools in Arguments that a command's argument indices can point into.
		/// </summary>
		Float,
		Int,
		String
	}

	/// <summary> 関数 </summary>
	public enum CommandType
	{
		/// <summary>
		/// Only Wait, WaitJingle and WaitDefault make ExecCommand return a WaitObject. Every other
		/// command acts at once, so Run moves on to the next command in the same frame.
		/// </summary>
		Load, //リソース読み込み
		Wait, //指定時間待つ
		Jingle, //ジングルを鳴らす
		WaitJingle, //ジングルが鳴り終わるまで待つ
		StartBGM, //経過時間0から再生
		PlayBGM, //BGM再生
		StopBGM, //BGM停止
		SE, //SEを鳴らす
		Shake, //カメラ振動
		FadeOut, //画面暗転
		FadeIn, //画面明転
		Message, //メッセージを表示する
		Metamo, //メタモルフォーゼ
		PlayUI, //対象UIのゲージ点滅を開始
		StopUI, //対象UIのゲージ点滅を終了
		ShowUI, //対象UIを表示する
		HideUI, //対象UIを表示しない
		Motion, //キャラにモーション再生する
		Dead, //キャラにダメージを与えて倒す
		Camera, //キャラの位置から指定したカメラのアニメション再生する
		ChangeCamera, //カメラの位置やプリセットを任意に切り替える
		Background, //背景を切り替える(イベントを重ねるため)
		Effect, //エフェクトを発生させる
		EffectPos, //任意のポジションでエフェクトを発生させる
		DeleteEffect, //任意のエフェクトを消す
		Default, // デフォルト演出
		DefaultLoad, // デフォルト演出の読み込み
		WaitDefault, // デフォルト演出の終了待ち
		AppearName, // デフォルト演出の戦闘名表示
		SpeedClearTurn, // 速攻撃破ターンを表示
		EndBattle, // 戦闘を終了させる
		SetLastEnemyFlag, // 最後の敵かどうかのフラグセット
		BattleReset, // バトル進行状態をリセットする
		SendUIEvent // コンソール操作
	}
	
	/// <summary> リソースの種類 </summary>
	public enum ResourceType
	{
		/// <summary>
		/// A Load command's first int argument is cast to this enum, so 0 loads a camera, 1 a
		/// background and 2 an effect.
		/// </summary>
		Camera, //カメラ
		Background, //背景
		Effect,
	}

	/// <summary>
	/// One parsed script step. Which Arguments list each entry of args indexes depends on the
	/// getter ExecCommand uses for that command type.
	/// </summary>
	[Serializable]
	public class Command
	{
		/// <summary> 元ファイルでの行番号 </summary>
		public int line;

		/// <summary> コマンドです </summary>
		public CommandType type;

		/// <summary> 引数のインデックスです </summary>
		public int[] args;
	}

	/// <summary>
	/// Argument pools shared by all commands of a script. The same index means a different value
	/// depending on whether GetFloat, GetInt or GetString reads it; for example, a Wait with args
	/// {3} waits argFloat[3] seconds.
	/// </summary>
	[Serializable]
	public class Arguments
	{
		/// <summary> 浮動小数点配列 </summary>
		public List<float> argFloat = new List<float>();

		/// <summary> 整数配列 </summary>
		public List<int> argInt = new List<int>();

		/// <summary> 文字列配列 </summary>
		public List<string> argString = new List<string>();

		/// <summary> 引数を初期化する </summary>
		public void Clear()
		{
			argFloat.Clear();
			argInt.Clear();
			argString.Clear();
		}
	}

	/// <summary>
	/// 指定時間まで待機
	/// </summary>
	public class WaitObject
	{
		/// <summary>
		/// Remaining seconds; each IsBusy call subtracts the frame delta.
		/// </summary>
		float _time;
		public WaitObject(float time)
		{
			_time = time;
		}
		/// <summary>
		/// 経過時間を更新して判定
		/// </summary>
		public virtual bool IsBusy(float delta)
		{
			// For example, WaitObject(0.5) with 0.2 s frames returns true, then true, then false
			// on the third call, when _time reaches -0.1. A start time of 0 or less is finished on
			// the first call.
			_time -= delta;
			return _time > 0f;
		}
	}

	/// <summary>
	/// ジングル再生完了を待つ
	/// </summary>
	class WaitJingle : WaitObject
	{
		/// <summary>
		/// The base time is not read here: IsBusy ignores delta and stays busy for as long as
		/// SoundMng reports a jingle.
		/// </summary>
		public WaitJingle() : base(0f) { }
		public override bool IsBusy(float delta)
		{
			return SingletonMonoBehaviour<SoundMng>.instance.IsJingle(true);
		}
	}

	/// <summary>
	/// デフォルト演出の読み込み完了を待つ
	/// </summary>
	class WaitDefault : WaitObject
	{
		SubBattle _battle;
		/// <summary>
		/// Stays busy until SubBattle reports the default start presentation as loaded; the
		/// DefaultLoad command is what starts that load.
		/// </summary>
		public WaitDefault(SubBattle battle) : base(0f) { _battle = battle; }
		public override bool IsBusy(float delta)
		{
			// デフォルトロード完了しているかどうか
			return !_battle.BattleStartDirectionIsLoaded();
		}
	}

	/// <summary>
	/// Filled by SubBattleParser in Load and consumed in order by Run through current.
	/// </summary>
	[SerializeField]
	List<Command> _commands = new List<Command>();

	[SerializeField]
	Arguments _arguments = new Arguments();

	/// <summary>
	/// Index of the next command Run will execute; it starts at 0, so the script plays from its
	/// first command.
	/// </summary>
	public int current;

	SubBattle _battle;
	SubParty _party;
	/// <summary>
	/// Battle slot of the attacker passed to the constructor; GetIndex substitutes it wherever a
	/// script gives -1 as a character index.
	/// </summary>
	eBATTLE_INDEX _attackerIndex;

	/// <summary>
	/// Wait returned by the most recent command; while it is set, Run does not advance.
	/// </summary>
	WaitObject _waitObject;

	/// <summary>
	/// Background state: _entityBG is the database row found by a Background Load, and _modelBG is
	/// the asset being loaded until ChangeBackground instantiates it into _objectBG. bgName is the
	/// name that ChangeBackground stores in SubResumeParty.
	/// </summary>
	entityBG _entityBG;
	SubModel _modelBG;
	GameObject _objectBG;
	public string bgName;

	/// <summary> コンストラクタ </summary>
	public SubBattleDirector(SubBattle battle, SubParty party, SubChara attacker = null, SubChara defender = null)
	{
		_battle = battle;
		_party = party;
		// Without an attacker the enum's default value is stored, so scripts that use -1 then
		// refer to that slot.
		_attackerIndex = attacker != null ? attacker.index : default(eBATTLE_INDEX);
		current = 0;
	}

	/// <summary> 文字列取得 </summary>
	string GetString(Command command, int i)
	{
		// Returns null when the command has fewer than i+1 arguments, so trailing string
		// arguments, such as an Effect bone name, can be left out of the script.
		if (command.args.Length > i)
		{
			return _arguments.argString[command.args[i]];
		}
		else
		{
			return null;
		}
	}

	/// <summary> 3次ベクトル取得 </summary>
	Vector3 GetVector3(Command command, int i)
	{
		// Reads x, y and z from the three consecutive argument slots i, i+1 and i+2. When args is
		// null or shorter than i+1 it yields Vector3.zero instead.
		if (command.args != null && command.args.Length > i)
		{
			return new Vector3(GetFloat(command, i), GetFloat(command, i + 1), GetFloat(command, i + 2));
		}
		else
		{
			return Vector3.zero;
		}
	}

	/// <summary> 浮動小数点取得 </summary>
	float GetFloat(Command command, int i)
	{
		// args[i] is a position in argFloat, not the value itself; GetInt below works the same way
		// on argInt.
		return _arguments.argFloat[command.args[i]];
	}

	/// <summary> 整数値取得 </summary>
	int GetInt(Command command, int i)
	{
		return _arguments.argInt[command.args[i]];
	}

	/// <summary> eCHARA_POSの位置を返す </summary>
	eBATTLE_INDEX GetIndex(int index)
	{
		// -1 is the script shorthand for the attacker. Any other value is cast directly, so the
		// numeric value of ENEMY0 selects the first enemy.
		return (index == -1) ? _attackerIndex : (eBATTLE_INDEX)index;
	}

	/// <summary> キャラクター返す </summary>
	SubChara GetIndexChara(int argNum)
	{
		return _party.GetSubCharaFromBattleID(GetIndex(argNum));
	}

		/// <summary>
		/// Builds the full path of battle/&lt;path&gt;.txt through ExternalUtil and parses the text
		/// into the command and argument lists only if the file exists; a missing file is skipped
		/// without an error.
		/// </summary>
		public void Load(string path)
	{
		string path1 = ExternalUtil.CreateFullpath("battle/" + path + ".txt");
		TextReader reader = new TextReader(path1, "battle/" + path + ".txt");
		if (reader.Exist())
		{
			SubBattleParser script = new SubBattleParser(_commands, _arguments);
			script.Parse(reader.text);
		}
	}

	public void Unload()
	{
	}

	void Awake()
	{
		string script = Resources.Load<TextAsset>("test").text;
		SubBattleParser parser = new SubBattleParser(_commands, _arguments);
		parser.Parse(script);
	}

	/// <summary> リソース読み込み </summary>
	public void LoadResource(int type, string name)
	{
		// type comes straight from a script int; a value outside the three ResourceType members
		// matches no case and loads nothing.
		ResourceType loadType = (ResourceType)type;
		switch (loadType)
		{
			case ResourceType.Background: // 背景のBAM
				// Only prepares the asset. For a row whose battleBossBgFilename is F, the bundle
				// path is object_system/BattleBG/F/F.unity3d, and the scene switches later, when a
				// Background command calls ChangeBackground.
				_entityBG = SingletonMonoBehaviour<dbBG>.instance.Get(name);
				if (_entityBG != null)
				{
					string bg = _entityBG.battleBossBgFilename;
					string assetPath = "object_system/BattleBG/" + bg + "/" + bg + ".unity3d";
					_modelBG = new SubModel(SubModel.eType.BG, assetPath, bg);
					_modelBG.Load();
					// Set only when the database row exists, so ChangeBackground records the last
					// name that was actually found.
					bgName = name;
				}
				break;
			case ResourceType.Camera:
				_party.subCamDirect.LoadEventCamera(name);
				break;
			case ResourceType.Effect:
				_party.effectManager.Load(name, 20);
				break;
		}
	}

	// BGM再生
	void PlayBGM(string bgm)
	{
		// Swaps in the named track, starts it, and stores the name in SubResumeParty.battleBGM.
		SingletonMonoBehaviour<SoundMng>.instance.SwapBGM(bgm, false, false, 10);
		SingletonMonoBehaviour<SoundMng>.instance.PlayBGM();
		SubResumeParty.instance.battleBGM = bgm;
	}

	void Message(string msgId)
	{
		// Queues a report entry for this party through UI.AddReport instead of drawing text
		// directly.
		entityReport entity = new entityReport();
		entity.partynum = _party.partyNum;
		entity.msgid = msgId;
		UI.AddReport(entity);
	}

	/// <summary> アニメーションでカメラ震動 </summary>
	void ShakeCamera()
	{
		Animator cameraShaker = null;
		// Looks up the shaker object by name on every call, and does nothing if the object or its
		// Animator is missing. Playing state Boss from normalized time 0 restarts the shake even
		// if one is already running.
		GameObject shakerObj = GameObject.Find("CameraShaker");
		if (shakerObj != null)
		{
			cameraShaker = shakerObj.GetComponent<Animator>();
		}
		if (cameraShaker != null)
		{
			cameraShaker.enabled = true;
			cameraShaker.Play("Boss", 0, 0f);
		}
	}

	/// <summary> 指定キャラクターの位置をBAMのデータにある位置補正分ずらす </summary>
	/// <param name="index"></param>
	public void SetPosition(int index)
	{
		if (_entityBG == null)
		{
			return;
		}
		// index is an absolute eBATTLE_INDEX; subtracting ENEMY0 gives the row in battlePosOffset,
		// so ENEMY0+2 uses offset 2. The offset is added to defaultPos, so each call shifts the
		// character again.
		int index2 = index - (int)eBATTLE_INDEX.ENEMY0;
		SubChara chara = _party.GetSubCharaFromBattleID((eBATTLE_INDEX)index);
		chara.defaultPos += _entityBG.battlePosOffset[index2];
		chara.GotoTargetPointTime(chara.defaultPos, 0f);
	}

	/// <summary> メタる </summary>
	void Metamo(int index)
	{
		// Resolves -1 to the attacker first, so index is an absolute slot for both the enemy
		// number and the later lookups.
		index = (int)GetIndex(index);
		SubChara chara = GetIndexChara(index);
		if (chara != null)
		{
			string monsterId = chara.GetMonsterEntity().metamoMonsterId;
			// Only an enemy with a non-empty metamoMonsterId transforms; any other character is
			// left unchanged.
			if (string.IsNullOrEmpty(monsterId) == false && chara.isEnemy)
			{
				int enemyNumber = index - (int)eBATTLE_INDEX.ENEMY0;
				// Rebuilds the server-side work for the enemy before the battle model is replaced.
				// chara is then looked up again, so the offset and the saved state apply to
				// whatever now occupies the slot.
				svBattleMng.instance.RemakeEnemyWork(enemyNumber, monsterId);
				_battle.MetamoEnemy((eBATTLE_INDEX)index, monsterId);
				if (_entityBG != null)
				{
					chara = GetIndexChara(index);
					chara.defaultPos += _entityBG.battlePosOffset[enemyNumber];
					chara.GotoTargetPointTime(chara.defaultPos, 0f);
				}
				// world mapに保存
				SubResumeParty res = SubResumeParty.instance;
				// Copies the new monster id and its work state into the SubResumeParty arrays at
				// the same enemy number.
				res.enemiesId[enemyNumber] = monsterId;
				workObject work = chara.GetWorkObject();
				if (work != null)
				{
					res.callFlag[enemyNumber] = work.callFlag;
					res.enemyHp[enemyNumber] = work.hp;
					res.statusEnemy[enemyNumber] = work.statusMng.status;
					res.doActionEnemyArray[enemyNumber] = work.doAction;
					res.comboNum[enemyNumber] = work.combo.num;
					res.comboStack[enemyNumber] = work.combo.stackNum;
				}
			}
		}
	}

	void PlayCameraMotion(Vector3 pos)
	{
		_party.StartCameraDirection(pos, SubCameraDirection.eCAMERA_KIND.CameraEvent);
	}

	void PlayMotion(int index, int tag)
	{
		SubChara chara = GetIndexChara(index);
		if (chara != null)
		{
			chara.PlayAnim((SubModelAnimator.eTag)tag);
		}
	}

	void Dead(int index)
	{
		// 99 means all enemies except the attacker, and this applies only when the attacker is
		// itself an enemy; each target is killed through the single-target branch below.
		if (index == 99)
		{
			// 一括して倒す
			SubChara player = GetIndexChara(-1);
			// 敵だったら
			if (player != null && player.isEnemy)
			{
				for (eBATTLE_INDEX i = eBATTLE_INDEX.ENEMY0; i <= eBATTLE_INDEX.ENEMY3; i++)
				{
					// Skips the attacker's own slot; with the attacker at ENEMY1, this kills
					// ENEMY0, ENEMY2 and ENEMY3.
					if (GetIndex(-1) != i)
					{
						Dead((int)i);
					}
				}
			}
		}
		else
		{
			SubChara chara = GetIndexChara(index);
			// A character that is already dead is skipped. Otherwise its server hp is set to 0,
			// targeting and UI for its slot are removed, its queued skill effects are cleared, and
			// it is marked dead.
			if (chara != null && !chara.IsDead())
			{
				svBattleMng.instance.GetWorkObject(GetIndex(index)).hp = 0;
				SubPartyUI.IgnoreTargetCursor(_party.partyNum, chara.index);
				SubPartyUI.KillCharacter(_party.partyNum, chara.index);
				chara.skillOrderEffect.Clear();
				chara.SetDeadFlag(true);
				chara.OnDead();
			}
		}
	}

	void SetLastEnemyFlag( int index )
	{
		SubChara chara = GetIndexChara( index );
		if ( chara != null )
		{
			// SubBattleEvent's over-kill finish searches the party's enemies for this isLast flag
			// to choose whose overKillHp to show.
			chara.GetWorkObject().isLast = true;
			
		}
	}

	void BattleReset()
	{
		// The finish sequence in SubBattleEvent sets this flag back to false when the last attack
		// ends.
		svBattleMng.instance.inputSkillRush = true;
	}

	/// <summary>
	/// コンソール操作追加
	/// </summary>
	/// <param name="value">コンソール操作の値</param>
	void SendUIEvent(string value)
	{
		// Unknown values are ignored; InEvent and OutEvent set and reset BattleStates entry 1.
		switch (value)
		{
			case "BattleStart":
				_party.PlayAllGauge();
				break;
			case "BattleEnd":
				_party.StopAllGauge();
				break;
			case "InEvent":
				BattleStates.Set(1);
				break;
			case "OutEvent":
				BattleStates.Reset(1);
				break;
		}
	}

	/// <summary>
	/// 背景をロードしておいた景色に変える
	/// </summary>
	public bool ChangeBackground()
	{
		// 差し替える背景が存在するか
		if (_modelBG != null && _modelBG.IsLoaded())
		{
			// Works once per loaded background: _modelBG is cleared after instantiation, so a
			// second Background command without a new Load returns false.
			var mdl = _modelBG.loader.asset;
			_objectBG = UnityEngine.Object.Instantiate(mdl) as GameObject;
			// The auto-unloader is handed the SubModel before the asset bundle is released.
			SubAutoUnloader autoUnloader = _objectBG.AddComponent<SubAutoUnloader>();
			autoUnloader.Init(_modelBG);
			_modelBG.ReleaseAssetBundle();
			_modelBG = null;

			// シェーダーを最新のものに差し替え
			GraphicsUtil.ReplaceShaders(_objectBG, false);

			// リソースを読み込んで、差し替える
			int myLayer = _party.m_bg.m_bgRoot.gameObject.layer;
			// Gives the new object the existing background root's layer and parents it under that
			// root.
			_objectBG.layer = myLayer;
			EarthUtil.SetGameObjectParent(_objectBG.transform, _party.m_bg.m_bgRoot);

			//　表示状態を適用
			_objectBG.SetActive(false);
			// The old background is turned off with DispOff before the new object is activated.
			_party.m_bg.DispOff();
			_objectBG.SetActive(true);
			SubResumeParty.instance.battleBackground = bgName;
			return true;
		}
		return false;
	}

	/// <summary>
	/// エフェクトの再生
	/// </summary>
	/// <param name="effectName">再生するエフェクト</param>
	/// <param name="index">エフェクト再生する対象のキャラ</param>
	void PlayEffect(string effectName, int index, string boneName = null)
	{
		// Position starts as the database offset. A character's effect position replaces it only
		// when no bone is given; with a bone name, the effect is parented to that bone and keeps
		// entity.offset as its position.
		entityEffect entity = SingletonMonoBehaviour<dbEffect>.instance.Get(effectName);
		var chara = GetIndexChara(index);
		Vector3 position = entity.offset;
		if ( null != chara && null == boneName )
		{
			position = chara.GetEffectPosition(effectName);
		}
		Transform parent = null;
		if ( false == string.IsNullOrEmpty( boneName ) && null != chara )
		{
			parent = chara.anim.transform.Find( boneName );
		}
		_party.effectManager.PlayEffect(effectName, position, 1, parent);
	}

	/// <summary>
	/// エフェクトの再生(位置指定する)
	/// </summary>
	/// <param name="effectName">再生するエフェクト</param>
	/// <param name="pos">エフェクト表示位置</param>
	void PlayEffect(string effectName, Vector3 pos )
	{
		entityEffect entity = SingletonMonoBehaviour<dbEffect>.instance.Get(effectName);
		// Here the database offset is added to the script position, whereas the character overload
		// replaces the offset.
		pos += entity.offset;
		_party.effectManager.PlayEffect(effectName, pos, 1);
	}

	/// <summary>
	/// エフェクトの削除
	/// </summary>
	/// <param name="effectName">消したいエフェクト</param>
	void DeleteEffect( string effectName, GameObject parent = null )
	{
		// Matches by substring of the object name, so one call stops and destroys every
		// ParticleController under the parent whose name contains effectName.
		if ( null == parent )
		{
			parent = _party.effectManager.gameObject;
		}
		var effects = parent.GetComponentsInChildren<ParticleController>();
		for (int i = 0; i < effects.Length; ++i)
		{
			if (effects[i].name.Contains(effectName))
			{
				effects[i].Stop();
				effects[i].MyDestroy();
			}
		}
	}

	/// <summary> 戦闘を終了する </summary>
	void EndBattle()
	{
		svBattleMng.instance.EnemyAllDead();
	}

	/// <summary>
	/// コマンドを実行する
	/// </summary>
	/// <param name="command">コマンド</param>
	/// <returns>何か返す(待つもの)</returns>
	public WaitObject ExecCommand(Command command)
	{
		WaitObject waitObject = null;
		switch (command.type)
		{
			case CommandType.Load:
				// Argument 0 is the resource type as an int and argument 1 is the resource name.
				LoadResource(GetInt(command, 0), GetString(command, 1));
				break;
			case CommandType.Wait:
				waitObject = new WaitObject(GetFloat(command, 0));
				break;
			case CommandType.Jingle:
				SingletonMonoBehaviour<SoundMng>.instance.PlayJingle(GetString(command, 0));
				break;
			case CommandType.WaitJingle: // jingleが終わるのを待つ
				waitObject = new WaitJingle();
				break;
			case CommandType.StartBGM:
				_battle.BattleStartDirectionStartBattleBGM();
				break;
			case CommandType.PlayBGM:
				PlayBGM(GetString(command, 0));
				break;
			case CommandType.StopBGM:
				SingletonMonoBehaviour<SoundMng>.instance.StopBGM();
				break;
			case CommandType.SE:
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE(GetString(command, 0));
				break;
			case CommandType.Shake:
				ShakeCamera();
				break;
			case CommandType.FadeOut:
				_party.m_fade.FadeOut(GetFloat(command, 0), 1f);
				break;
			case CommandType.FadeIn:
				_party.m_fade.FadeIn(GetFloat(command, 0));
				break;
			case CommandType.Message:
				Message(GetString(command, 0));
				break;
			case CommandType.Metamo:
				Metamo(GetInt(command, 0));
				break;
			case CommandType.ShowUI:
				EnemyStatusUI.Disp(_party.partyNum);
				break;
			case CommandType.HideUI:
				EnemyStatusUI.DispOff(_party.partyNum);
				break;
			case CommandType.PlayUI:
				SubPartyUI.GogogoEffect(_party.partyNum);
				break;
			case CommandType.StopUI:
				SubPartyUI.EndGogogoEffect(_party.partyNum);
				break;
			case CommandType.Motion:
				PlayMotion(GetInt(command, 0), GetInt(command, 1));
				break;
			case CommandType.Dead:
				Dead(GetInt(command, 0));
				break;
			case CommandType.Camera:
				PlayCameraMotion(GetVector3(command, 0));
				break;
			case CommandType.ChangeCamera:
				// Argument 0 is an int cast to ePosType, followed by three floats in arguments 1
				// to 3.
				_party.m_camScript.SetPosType((ePosType) GetInt(command, 0), GetFloat(command, 1), GetFloat(command, 2), GetFloat(command, 3));
				break;
			case CommandType.Background:
				ChangeBackground();
				break;
			case CommandType.Effect:
				// The bone name is optional, because GetString returns null when args has only two
				// entries.
				PlayEffect(GetString(command, 0), GetInt(command, 1), GetString(command, 2));
				break;
			case CommandType.EffectPos: // 任意の位置にエフェクト
				// The vector starts at argument 1 because argument 0 is the effect name.
				PlayEffect( GetString( command, 0 ), GetVector3( command, 1 ) );
				break;
			case CommandType.DeleteEffect:
				DeleteEffect(GetString(command, 0), null );
				break;
			case CommandType.EndBattle:
				EndBattle();
				break;
			// --- 以下はデフォルトの戦闘演出 ---
			case CommandType.DefaultLoad : // デフォルト演出読み込み
				_battle.BattleStartDirectionInit(_party);
				break;
			case CommandType.WaitDefault :
				waitObject = new WaitDefault(_battle);
				break;
			case CommandType.Default : // 開始演出再生
				_battle.BattleStartDirectionStart(_party);
				break;
			case CommandType.AppearName : // 名前表示
				_battle.BattleStartDirectionAppearMsg(_party);
				break;
			case CommandType.SpeedClearTurn: // 速攻撃破ターンも表示
				_battle.DrawSpeedClearTargetTurn(_party.partyNum);
				break;
			case CommandType.SetLastEnemyFlag:
				SetLastEnemyFlag( GetInt(command, 0) );
				break;
			case CommandType.BattleReset:
				BattleReset();
				break;
			case CommandType.SendUIEvent:
				SendUIEvent(GetString(command, 0));
				break;
		}
		// null tells Run it may execute the next command immediately.
		return waitObject;
	}

	/// <summary>
	/// 演出を実行 全部実行し終えた場合 falseを返す
	/// </summary>
	/// <param name="deltaTime">前フレームからの経過時間</param>
	/// <returns>まだ実行するコマンドが残っている場合はtrue</returns>
	public bool Run(float deltaTime)
	{
		// A pending wait is ticked first. The frame ends with true while it is busy; once it
		// finishes, the same frame goes on to the next commands.
		if (_waitObject != null)
		{
			if (_waitObject.IsBusy(deltaTime))
			{
				return true;
			}
			else
			{
				_waitObject = null;
			}
		}

		// Returns false only when no wait is pending and all commands have been consumed. For a
		// script ending in Wait, the call on which that wait finishes returns false.
		if (current >= _commands.Count)
		{
			return false;
		}

		// Executes as many commands as possible in one frame. current is advanced even for the
		// command that returned the wait, so that command is not run again.
		while (_waitObject == null && current < _commands.Count)
		{
			Command command = _commands[current];
			_waitObject = ExecCommand(command);
			current++;
		}

		return true;
	}
}
