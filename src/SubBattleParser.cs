/*
 * Turns a line-based battle script into a list of director commands whose arguments are stored in
 * shared pools. Parse clears the command list and argument pools passed to the constructor, splits
 * the text into lines and skips bracketed and '#' lines. It sends every other non-empty line to
 * ParseCommand. ParseCommand picks the command type from the first token and converts the
 * remaining tokens, appending each value to the float, int or string pool through AddArg, so a
 * command holds only the returned pool indices. Bad or missing arguments set an error flag and
 * parsing continues.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class SubBattleParser
{
	/// <summary>
	/// Output list owned by the caller; Parse empties it and appends one entry per line that yields
	/// a command.
	/// </summary>
	List<SubBattleDirector.Command> _commands;
	/// <summary>
	/// Shared argument pools; each entry in a command's args is an index into whichever pool that
	/// command type reads, so pool order follows the order in which lines are parsed.
	/// </summary>
	SubBattleDirector.Arguments _arguments;
	/// <summary>
	/// Set by any argument or command error during the current Parse and reset when the next Parse
	/// starts; setting it never stops the loop.
	/// </summary>
	bool _isError;

	public SubBattleParser (List<SubBattleDirector.Command> commands, SubBattleDirector.Arguments arguments)
	{
		_commands = commands;
		_arguments = arguments;
	}


	bool IsError {
		get {return _isError;}
	}

	/// <summary>
	/// Appends to the float pool and returns the new element's index; on a pool already holding 2
	/// floats it returns 2.
	/// </summary>
	int AddArg (float value)
	{
		_arguments.argFloat.Add (value);
		return _arguments.argFloat.Count - 1;
	}

	/// <summary>
	/// Same scheme for the int pool; because each pool counts on its own, an int and a float can
	/// share the same index number.
	/// </summary>
	int AddArg (int value)
	{
		_arguments.argInt.Add (value);
		return _arguments.argInt.Count - 1;
	}

	int AddArg (string value)
	{
		_arguments.argString.Add (value);
		return _arguments.argString.Count - 1;
	}

	// エラーはここでキャッチしない
	public static T Parse<T>(string value){
		// Load, Motion and ChangeCamera use this to turn a name token into its enum value, then
		// store that value cast to int.
		return (T)(Enum.Parse (typeof(T), value));
	}

	void TypeError() {
		_isError = true;
	}

	/// <summary>
	/// l is the number of tokens after the command name and r is the required count; "Load x" gives
	/// 1 &lt; 2, so the flag is set and true makes the case break before args is allocated.
	/// </summary>
	bool FewArgError(int l, int r) {
		if (l < r) {
			_isError = true;
			return true;
		}
		return false;
	}

	void CommandError(string command) {
		_isError = true;
	}

	/// <summary>
	/// Reads three floats from token[index+1..index+3] into args[index..index+2]; for "Camera 1 2
	/// 3" with index 0 it stores pool indices for 1, 2 and 3. On the first non-number it returns
	/// false, and any earlier components stay in the pool.
	/// </summary>
	bool ParseVector3 (SubBattleDirector.Command command, string[] token, int index = 0)
	{
		for (int i = 0; i < 3; i++) {
			float value = 0f;
			if (!float.TryParse (token [index + i + 1], out value)) {
				return false;
			}
			command.args [index + i] = AddArg (value);
		} 
		return true;
	}

	/// <summary>
	/// Parses the command.
	/// </summary>
	/// <returns>The command.</returns>
	/// <param name="line">Text line, split by spacing</param>
	SubBattleDirector.Command ParseCommand (string line, int lineNo = 0) {

		string trimmedLine = line.Trim();
		char[] splitChar = new char[]{ ' ', '\t' };
		// Spaces and tabs both separate tokens and runs of them collapse, so "Wait   0.5" gives
		// two tokens; a whitespace-only line gives none and returns null.
		string[] token = trimmedLine.Split (splitChar, StringSplitOptions.RemoveEmptyEntries);
		if (token.Length < 1) return null;

		SubBattleDirector.Command command = new SubBattleDirector.Command ();
		// The zero-based index from Parse also counts skipped lines, so it matches the position in
		// the original text.
		command.line = lineNo;
		string dataKey = token [0];
		// Names are matched case-sensitively; a known name with too few or unparsable arguments
		// still returns a command, with the flag set and args null or only partly filled.
		switch (dataKey)
		{
// Resource

		case "Load":
			command.type = SubBattleDirector.CommandType.Load;
			// Load needs a ResourceType name and a resource name; the type goes to the int pool
			// and the name to the string pool.
			if (FewArgError(token.Length - 1, 2)) break;
			command.args = new int[2];
			int resType = (int)Parse<SubBattleDirector.ResourceType> (token [1]);
			command.args [0] = AddArg (resType);
			string resourceName = token [2];
			command.args [1] = AddArg (resourceName);
			break;

// Wait
			
		case "Wait":
			command.type = SubBattleDirector.CommandType.Wait;
			if (FewArgError(token.Length - 1, 1)) break;
			command.args = new int[1];
			float wait = 0;
			if (!float.TryParse (token [1], out wait)) {
				TypeError ();
			} else {
				command.args [0] = AddArg (wait);
			}
			break;

// BGM, SE

		case "Jingle":
			command.type = SubBattleDirector.CommandType.Jingle;
			if (FewArgError(token.Length - 1, 1)) break;
			command.args = new int[1];
			string jingle = token [1];
			command.args [0] = AddArg (jingle);
			break;

		case "WaitJingle":
			command.type = SubBattleDirector.CommandType.WaitJingle;
			break;

		case "StartBGM":
			command.type = SubBattleDirector.CommandType.StartBGM;
			break;

		case "PlayBGM":
			command.type = SubBattleDirector.CommandType.PlayBGM;
			if (FewArgError(token.Length - 1, 1)) break;
			command.args = new int[1];
			string bgm = token [1];
			command.args [0] = AddArg (bgm);
			break;

		case "StopBGM":
			command.type = SubBattleDirector.CommandType.StopBGM;
			break;

		case "SE":
			command.type = SubBattleDirector.CommandType.SE;
			if (FewArgError(token.Length - 1, 1)) break;
			command.args = new int[1];
			string se = token [1];
			command.args [0] = AddArg (se);
			break;

		case "Shake":
			command.type = SubBattleDirector.CommandType.Shake;
			break;


// Fade

		case "FadeOut":
			command.type = SubBattleDirector.CommandType.FadeOut;
			if (FewArgError(token.Length - 1, 1)) break;
			command.args = new int[1];
			float outTime = 0f;
			if (!float.TryParse (token [1], out outTime)) {
				TypeError ();
			} else {
				command.args [0] = AddArg (outTime);
			}
			break;

		case "FadeIn":
			command.type = SubBattleDirector.CommandType.FadeIn;
			if (FewArgError(token.Length - 1, 1)) break;
			command.args = new int[1];
			float inTime = 0f;
			if (!float.TryParse (token [1], out inTime)) {
				TypeError ();
			} else {
				command.args [0] = AddArg (inTime);
			}
			break;

// UI

		case "Message":
			command.type = SubBattleDirector.CommandType.Message;
			if (FewArgError(token.Length - 1, 1)) break;
			command.args = new int[1];
			// Only the first token after the name is kept, because the line was already split on
			// whitespace.
			command.args [0] = AddArg (token [1]);
			break;

		case "Metamo":
			command.type = SubBattleDirector.CommandType.Metamo;
			if (FewArgError(token.Length - 1, 1)) break;
			command.args = new int [1];
			int voice = 0;
			if (!int.TryParse (token [1], out voice)) {
				TypeError ();
			} else {
				command.args [0] = AddArg (voice);
			}
			break;

		case "PlayUI":
			command.type = SubBattleDirector.CommandType.PlayUI;
			if (FewArgError(token.Length - 1, 1)) break;
			command.args = new int[1];
			string evt = token [1];
			command.args [0] = AddArg (evt);
			break;

		case "StopUI":
			command.type = SubBattleDirector.CommandType.StopUI;
			break;

		case "ShowUI":
			command.type = SubBattleDirector.CommandType.ShowUI;
			break;

		case "HideUI":
			command.type = SubBattleDirector.CommandType.HideUI;
			break;

// Model

		case "Motion":
			command.type = SubBattleDirector.CommandType.Motion;
			if (FewArgError(token.Length - 1, 2)) break;
			command.args = new int[2];
			int subj = 0;
			if (!int.TryParse (token [1], out subj)) {
				TypeError ();
			} else {
				command.args [0] = AddArg (subj);
				// The tag name is parsed only after the subject number succeeds, and it goes
				// through Parse<T>, not the flag.
				int tag = (int)Parse<SubModelAnimator.eTag> (token [2]);
				command.args [1] = AddArg (tag);
			}
			break;

		case "Dead":
			command.type = SubBattleDirector.CommandType.Dead;
			if (FewArgError(token.Length - 1, 1)) break;
			command.args = new int[1];
			int subject = 0;
			if (!int.TryParse (token [1], out subject)) {
				TypeError ();
			} else {
				command.args [0] = AddArg (subject);
			}
			break;

// Camera

		case "Camera":
			command.type = SubBattleDirector.CommandType.Camera;
			// Camera values are optional: with at least three numbers after the name they are read
			// as a vector, otherwise the command carries no args.
			if (token.Length > 3) {
				command.args = new int[3];
				if (!ParseVector3 (command, token)) {
					TypeError ();
					break;
				}
			}
			break;

		case "ChangeCamera":
			command.type = SubBattleDirector.CommandType.ChangeCamera;
			if (FewArgError (token.Length - 1, 4)) break;
			command.args = new int[4];
			// Fills one int slot for the position type, then float slots for time, X and Y; the
			// first failing float stops any later slots from being filled.
			ePosType posType = Parse<ePosType> (token [1]);
			command.args [0] = AddArg ((int)posType);
			float changeTime = 0f;
			if (!float.TryParse (token [2], out changeTime)) {
				TypeError ();
				break;
			} else {
				command.args [1] = AddArg (changeTime);
			}
			float teleportX = 0f;
			if (!float.TryParse (token [3], out teleportX)) {
				TypeError ();
				break;
			} else {
				command.args [2] = AddArg (teleportX);
			}
			float teleportY = 0f;
			if (!float.TryParse (token [4], out teleportY)) {
				TypeError ();
			} else {
				command.args [3] = AddArg (teleportY);
			}
			break;

// Effect

		case "Background":
			command.type = SubBattleDirector.CommandType.Background;
			break;

		case "Effect":
			command.type = SubBattleDirector.CommandType.Effect;
			if (FewArgError(token.Length - 1, 2)) break;
			// Args is sized by the token count, so a third value becomes an attach name in the
			// string pool, and any further values get slots that stay 0.
			command.args = new int[token.Length - 1];
			string effect = token [1];
			command.args [0] = AddArg (effect);
			int number = 0;
			if (!int.TryParse (token [2], out number)) {
				TypeError ();
			} else {
				command.args [1] = AddArg (number);
				if (token.Length > 3) {
					string attachName = token [3];
					command.args [2] = AddArg (attachName);
				}
			}
			break;

		case "EffectPos":
			command.type = SubBattleDirector.CommandType.EffectPos;
			if (FewArgError(token.Length - 1, 4)) break;
			// Expects a position name followed by X, Y and Z floats; a parse failure leaves the
			// remaining slots at 0.
			command.args = new int[token.Length - 1];
			string posName = token [1];
			command.args [0] = AddArg (posName);
			float eX = 0f;
			if (!float.TryParse (token [2], out eX)) {
				TypeError ();
				break;
			} else {
				command.args [1] = AddArg (eX);
			}
			float eY = 0f;
			if (!float.TryParse (token [3], out eY)) {
				TypeError ();
				break;
			} else {
				command.args [2] = AddArg (eY);
			}
			float eZ = 0f;
			if (!float.TryParse (token [4], out eZ)) {
				TypeError ();
			} else {
				command.args [3] = AddArg (eZ);
			}
			break;
		
		case "DeleteEffect":
			command.type = SubBattleDirector.CommandType.DeleteEffect;
			if (FewArgError(token.Length - 1, 1)) break;
			// Sized by token count like Effect, but only the first name is stored.
			command.args = new int[token.Length - 1];
			string effectName = token [1];
			command.args [0] = AddArg (effectName);
			break;

// Default Battle

		case "Default":
			command.type = SubBattleDirector.CommandType.Default;
			break;

		case "DefaultLoad":
			command.type = SubBattleDirector.CommandType.DefaultLoad;
			break;

		case "WaitDefault":
			command.type = SubBattleDirector.CommandType.WaitDefault;
			break;

		case "AppearName":
			command.type = SubBattleDirector.CommandType.AppearName;
			break;

		case "EndBattle":
			command.type = SubBattleDirector.CommandType.EndBattle;
			break;

		case "SpeedClearTurn":
			command.type = SubBattleDirector.CommandType.SpeedClearTurn;
			break;

		case "SetLastEnemyFlag":
			command.type = SubBattleDirector.CommandType.SetLastEnemyFlag;
			if (FewArgError(token.Length - 1, 1)) break;
			command.args = new int[1];
			int lastFlag = 0;
			if (!int.TryParse (token [1], out lastFlag)) {
				TypeError ();
			} else {
				command.args [0] = AddArg (lastFlag);
			}
			break;

		case "BattleReset":
			command.type = SubBattleDirector.CommandType.BattleReset;
			break;

		case "SendUIEvent":
			command.type = SubBattleDirector.CommandType.SendUIEvent;
			if (FewArgError(token.Length - 1, 1)) break;
			command.args = new int[1];
			string uiEvent = token [1];
			command.args [0] = AddArg (uiEvent);
			break;
		default:
			CommandError (dataKey);
			return null;
		}
		return command;
	}

	/// <summary>
	/// Parse the script from a text line with the specified text.
	/// </summary>
	/// <param name="text">Text.</param>
	public void Parse (string text)
	{
		_commands.Clear ();
		_arguments.Clear ();
		_isError = false;
		// Stripping carriage returns first lets "\r\n" and "\n" line endings split the same way.
		string[] lines = text.Replace("\r", string.Empty).Split (new char[]{ '\n' });
		for (int i = 0; i < lines.Length; i++) {
			string line = lines [i];
			// A '[' anywhere on the line skips it; '#' counts only as the very first character, so
			// an indented '#' line reaches ParseCommand.
			if (line.Contains ("[")) {
				continue;
			}
			if (line.StartsWith("#")) {
				continue;
			}
			if (!string.IsNullOrEmpty (line)) {
				SubBattleDirector.Command command = ParseCommand (line, i);
				// Null is returned for whitespace-only lines and unknown command names, so neither
				// adds an entry.
				if (command != null) {
					_commands.Add (command);
				}
			}
		}
	}
}
