/*
 * Reads and writes sound settings in a tagged text format. The constructor takes the {SoundParam}
 * section and reads four volume keys line by line from its [param] block. It then hands each
 * [sound] block to ParseArray, with DelListParams filling one ListParam per block. ToText does the
 * reverse from a SoundMng: it writes the four volumes into [param] and one [sound] block per
 * audioDict entry, all wrapped in {SoundParam}.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace NTerrain
{
	namespace Param
	{
		public class SoundParam : ExternalParam
		{
			public class ListParam
			{
				public string	filename;
				public string	soundTag;
				public float	volume;
			}

			/// <summary>
			/// Filled only from [sound] blocks, so it stays empty when the text has no {SoundParam}
			/// section.
			/// </summary>
			public List<ListParam>	list;
			public float			masterVolume;

			public float			bgmVolume;
			public float			jingleVolume;
			public float			seVolume;

			public static readonly DataTag	TAG_OC = new DataTag("{SoundParam}", "{/SoundParam}");
			public static readonly DataTag	TAG_PARAM = new DataTag("[param]", "[/param]");
			public static readonly DataTag	TAG_SOUND = new DataTag("[sound]", "[/sound]");

			public SoundParam(string text)
			{
				list = new List<ListParam>();

				// These defaults remain when the section or a key is missing. A key that is
				// present but has an unparsable value ends as 0 instead, because TryParse writes 0
				// on failure.
				this.masterVolume = 1.0f;
				this.bgmVolume = 0.5f;
				this.jingleVolume = 0.5f;
				this.seVolume = 0.5f;

				string	sound_param = GetTagText(text, TAG_OC);
				if (sound_param != null) {
					string	param = GetTagText(sound_param, TAG_PARAM);
					string[]	param_result = (param != null) ? param.Split('\n') : new string[0];
					// A key repeated on several lines is overwritten each time, so the last one
					// wins. Unknown keys fall to default and are ignored.
					foreach (string one in param_result)
					{
						Match	matches = GetParameters(one);
						string	tag = matches.Groups["name"].Value;
						string	value = matches.Groups["param"].Value;

						switch (tag)
						{
						case "masterVolume":
							float.TryParse(value, out this.masterVolume);
							// The parsed number goes through Convert01To0100 and back through
							// Convert0100To01, so the stored value is whatever that round trip
							// yields, not the raw text value. The other three volumes take the
							// same steps.
							this.masterVolume = MathUtil.Convert0100To01( MathUtil.Convert01To0100( this.masterVolume, false ) );
							break;

						case "bgmVolume":
							float.TryParse(value, out this.bgmVolume);
							this.bgmVolume = MathUtil.Convert0100To01( MathUtil.Convert01To0100( this.bgmVolume, false ) );
							break;

						case "jingleVolume":
							float.TryParse(value, out this.jingleVolume);
							this.jingleVolume = MathUtil.Convert0100To01( MathUtil.Convert01To0100( this.jingleVolume, false ) );
							break;

						case "seVolume":
							float.TryParse(value, out this.seVolume);
							this.seVolume = MathUtil.Convert0100To01( MathUtil.Convert01To0100( this.seVolume, false ) );
							break;


						default:
							break;
						}//switch (key)
					}//foreach (string one in param_result)
					ListParam[]	res = ParseArray<ListParam>(sound_param, TAG_SOUND,	null,
												 DelListParams);
					// Clearing first keeps list holding only this text's [sound] entries, in the
					// order ParseArray returns them.
					this.list.Clear();
					foreach (ListParam one in res) {
						this.list.Add(one);
					}
				}//if (sound_param != null)
			}

			/// <summary>
			/// Callback for ParseArray, invoked with one parameter per key of a [sound] block. It
			/// writes matching keys into the ListParam passed by ref and ignores null parameters
			/// and unknown names.
			/// </summary>
			[System.Reflection.ObfuscationAttribute(Exclude=true)]
			void	DelListParams<T>(ref T output, DelParam param, DelTag tag) where T : ListParam
			{
				if (param != null) {
					switch (param.name) {
						//非表示
					case "filename":
						output.filename = param.param;
						break;

					case "soundTag":
						output.soundTag = param.param;
						break;

					case "volume":
						// Unlike the top-level volumes, this value is stored as parsed, without
						// the MathUtil round trip. A bad number gives 0.
						float.TryParse(param.param, out output.volume);
						break;

					default:
						break;
					}//switch (delParam.name)
				}//if (delParam != null)
			}


			public static string	ToText(SoundMng data)
			{
				string	soundParamText = string.Empty;
				string	paramText = string.Empty;
				// The keys match the constructor's switch cases, so this text can be read back by
				// it. Floats are formatted with the current culture, the same culture TryParse
				// parses with.
				Dictionary<string, string>	param_list = new Dictionary<string, string>{
					{"masterVolume", data.masterVolume.ToString()},
					{"bgmVolume", data.BGMVolume.ToString()},
					{"jingleVolume", data.JingleVolume.ToString()},
					{"seVolume", data.SEVolume.ToString()}
				};
				foreach(var param in param_list)
				{
					paramText += param.Key + "=" + param.Value + "\n";
				}
				soundParamText += AddTag(paramText, TAG_PARAM);
				// Each audioDict key becomes soundTag, and its value supplies filename from
				// resourcePath and volume, so the constructor rebuilds one ListParam per entry.
				foreach(var audio_info in data.audioDict)
				{
					string	audioText = string.Empty;
					Dictionary<string, string>	audio_list = new Dictionary<string, string>{
						{"filename", audio_info.Value.resourcePath},
						{"soundTag", audio_info.Key},
						{"volume", audio_info.Value.volume.ToString()}
					};
					foreach(var audio in audio_list)
					{
						audioText += audio.Key + "=" + audio.Value + "\n";
					}
					soundParamText += AddTag(audioText, TAG_SOUND);
				}
				
				soundParamText = AddTag(soundParamText, TAG_OC);
				return soundParamText;
			}
		}//public class SoundParam : ExternalParam
	}
}
