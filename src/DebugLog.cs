/*
 * Buffers timestamped log lines in memory and writes them to a text file when asked. DebugLog
 * formats each Info or Error message with the current time, its class name, a running index that
 * starts at 1 and a frame counter, then appends it to one StringBuilder; FilePrint writes that
 * buffer out once it is longer than a threshold, and FilePrint or Print then empty it.
 * DebugLogFunc wraps a shared DebugLog, prefixes every message with a function name, and logs
 * START and END markers at construction and at End.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// デバッグログ
/// </summary>
public class DebugLog
{
	/// <summary>
	/// Advanced only by Update, so it matches the game frame only if the owner calls Update once
	/// per frame.
	/// </summary>
	private int m_frame;
    private StringBuilder m_builder;

	public DebugLog(string nameClass = null)
	{
        if (!string.IsNullOrEmpty(nameClass))
        {
				m_nameClass = nameClass;
        }
		m_builder = new StringBuilder();


	}

	public void Update()
	{
		m_frame++;
	}

	public void Info(object message, bool print = false)
	{
		// For class "Foo", index 3 and frame 120 a line reads "<time>: Foo[3 : 120] message".
		string str = System.DateTime.Now+": "+m_nameClass+ "["+ m_log_index +" : " + m_frame + "] " + message + "\n";

        m_builder.Append(str);
		m_log_index++;

	}

	public void Error(object message, bool print = true)
	{
		string str = System.DateTime.Now + ": " + m_nameClass + "[" + m_log_index + " : " + m_frame + "] " + message + "\n";

        m_builder.Append(str);
		m_log_index++;
	}

	public void Print(string title)
	{
		m_builder.Length = 0;
	}

	public void FilePrint(int buffSize = 0)
	{
        // With the default threshold of 0, any non-empty buffer is written and an empty one is
        // skipped.
        if (m_builder.Length <= buffSize)
            return;
        string filepath = ExternalUtil.CreateFullpath("err", eLOAD_PATH.COMMON, false);
        SystemUtil.CreateTextFile(filepath, m_builder.ToString(), FileMode.Create | FileMode.Append);
        m_builder.Length = 0;
	}

    public string GetText()
    {
        return m_builder.ToString();
    }

    private int m_log_index = 1;
    private string m_nameClass = string.Empty;
}

/// <summary>
/// 関数ごとのログ出力
/// </summary>
public class DebugLogFunc
{
	public DebugLogFunc(DebugLog log, string nameFunc, string param = "")
	{
		m_log = log;
        if (!string.IsNullOrEmpty(nameFunc))
        {
				m_nameFunc = nameFunc;
        }
		m_log.Info(m_nameFunc + "() " + "<START> " + param);
	}

	public void Info(object message, bool print = false)
	{
		m_log.Info(m_nameFunc + "() " + message, print);
	}

	public void Error(object message, bool print = true)
	{
		m_log.Error(m_nameFunc + "() " + message, print);
	}

	public void End()
	{
		m_log.Info(m_nameFunc + "() " + "<END> ");
	}

	private DebugLog m_log;
    private string m_nameFunc = string.Empty;


}
