/*
 * Shows queued battle reports one at a time in a message label. AddReport appends to m_messageList
 * and starts the UpdateMessage coroutine if it is not already running. The coroutine waits until
 * the label has finished typing and ViewMessageSec of battle-speed-scaled time has passed, then
 * shows the next report with its inserted tags. Once the queue is empty and the label is not
 * staying, it waits until HideMessageSec, blanks the label and ends. EndStaying marks the last
 * queued report, or the current label, to stop staying, and StopUpdateMessage clears everything.
 */
using UnityEngine;

using System.Collections;

public class euiBattleMessage : euiLayout
{
    private const float ViewMessageSec = 0.5f;  //!< 表示されていてから、表示が切り替わるまでの時間
    private const float HideMessageSec = 3f;	//!< 隠されていてから、表示が切り替わるまでの時間

	private nguiObject m_objMessage;
	private EarthUILabel m_messageLabel;
	private IEnumerator	m_messageCor;
	/// <summary>
	/// Battle-speed-scaled seconds since the current message was set; reset for each new report.
	/// </summary>
	private float m_messageTime;
    private System.Collections.Generic.List<entityReport> m_messageList;

	/// <summary>
	/// Reports whose display should call EndStaying on the label; each entry is removed once its
	/// report is shown.
	/// </summary>
	private System.Collections.Generic.List<entityReport> m_messageEndList;

	public euiBattleMessage()
    {
	}

	public void Load()
    {
		if(null == m_objMessage)
        {
			m_objMessage = LoadObject("Battle_Message");
		}
	}

	public override void Unload()
    {
		StopUpdateMessage();
		UnloadObject(ref m_objMessage);
        base.Unload();
	}

	public override bool isLoaded
    {
		get
        {
			if((null != m_objMessage) && (!m_objMessage.isLoaded))
            {
				return false;
			}
			return true;
		}
	}

	public override bool isError
    {
		get
        {
			if((null != m_objMessage) && (m_objMessage.isError))
            {
				return true;
			}
			return false;
		}
	}

	public override void ChangeLoadPriority(int pri)
    {
		if( null != m_objMessage)
        {
			m_objMessage.ChangeLoadPriority(pri);
		}
	}

    /// <summary>
    /// Unlike the other layouts, applies the flag even when it is unchanged, and only touches the
    /// GameObject once it is instantiated.
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        m_visible = visible;

        if (m_objMessage != null && m_objMessage.gameObject != null)
        {
            uiUtil.SetActive(m_objMessage.gameObject, m_visible);
        }
    }

	public override bool IsActive()
    {
		return uiUtil.IsActive(m_objMessage);
	}

	/// <summary>
	/// Instantiates the prefab once at y 15 and finds the label; every call blanks the label with
	/// SYS_NULL. It must run after loading finishes, because AddReport drops reports while the
	/// label is null.
	/// </summary>
	public void Init()
    {
		if(null != m_objMessage)
        {
			if(null == m_objMessage.gameObject)
            {
				m_objMessage.Instantiate(m_transform);

				m_objMessage.transform.localPosition = new Vector3( 0f, 15f );

				m_messageLabel = uiUtil.FindComponent<EarthUILabel>(m_objMessage.transform, "Offset/Message Label");
			}

			// 初期表示はなしにしとく。今は空欄で
			if(null != m_messageLabel)
            {
				uiUtil.SetLabelMsg(m_messageLabel, "SYS_NULL");
			}
		}
	}

	public void AddReport( entityReport report )
    {
		if(null != report)
        {
			if(null != m_messageLabel)
            {
                if(null == m_messageList)
                {
                    m_messageList = new System.Collections.Generic.List<entityReport>();
                }
                m_messageList.Add(report);

                StartUpdateMessage();
            }
		}
	}

	/// <summary>
	/// With reports queued, the last one is recorded so the label ends staying when that report is
	/// shown; with none queued it ends staying at once. Example: queue [A, B] adds B to
	/// m_messageEndList.
	/// </summary>
	public void EndStaying()
    {
		int messageCount = (null != m_messageList) ? m_messageList.Count : 0;

		if( 0 < messageCount )
        {
			if( m_messageEndList == null )
            {
				m_messageEndList = new System.Collections.Generic.List<entityReport>();
			}

			m_messageEndList.Add( m_messageList[ messageCount - 1 ] );
		}
		else
        {
			if(null != m_messageLabel)
            {
				m_messageLabel.EndStaying();
			}
		}	
	}
	

    IEnumerator UpdateMessage()
    {
        entityReport    report = null;

        while (true)
        {
            // Re-applied every frame so the typing follows the current battle speed.
            msgMng.instance.typingSpeed = system.instance.speedBattleTrue;
            SoundMng.instance.playTypingSE = false;

            // When typingPerSec is not positive, the loop only yields each frame and the queue is
            // not consumed.
            if (0f < EarthUIText.typingPerSec)
            {
                // ここからエフェクトで表示する
                while ( null != m_messageLabel )
                {
                    // Time accumulates only while the label is not typing. Example: at speed 2
                    // with 1/60 s frames each frame adds 1/30, so 0.5 is reached after 15 idle
                    // frames.
                    if (m_messageLabel.isTyping == false)
                    {
                        CountMessageTime();

                        if ( ViewMessageSec <= m_messageTime )
                        {
                            break;
                        }
                    }

                    yield return null;
                }

                if( m_messageList != null )
                {
                    // An emptied queue becomes null, which is the condition for the hide countdown
                    // below.
                    if( m_messageList.Count == 0 )
                    {
                        m_messageList = null;
                    }
                    else
                    {
                        report = m_messageList[0];
                        m_messageList.RemoveAt(0);
                        if(null != report)
                        {
                            if(null != m_messageLabel)
                            {
								// Up to three tag substitutions are registered before the message
								// id is applied to the label.
								if( !string.IsNullOrEmpty(report.ins1_tag))
								{
									msgMng.instance.InsertMsg(report.ins1_tag, report.ins1_msg, (eMsgKind)report.ins1_kind);
								}
                                if( !string.IsNullOrEmpty(report.ins2_tag))
								{
									msgMng.instance.InsertMsg(report.ins2_tag, report.ins2_msg, (eMsgKind)report.ins2_kind);
								}
                                if( !string.IsNullOrEmpty(report.ins3_tag))
								{
									msgMng.instance.InsertMsg(report.ins3_tag, report.ins3_msg, (eMsgKind)report.ins3_kind);
								}
                                uiUtil.SetLabelMsg( m_messageLabel, report.msgid );

								if(m_messageEndList != null)
                                {
									if(m_messageEndList.Contains(report))
                                    {
										m_messageEndList.Remove(report);
										m_messageLabel.EndStaying();
									}
								}

								// Restarts the view timer, so the next report waits a full
								// ViewMessageSec after this one finishes typing.
								m_messageTime = 0f;
							}
						}
					}

				}

                // m_messageTime is not reset when the queue empties, so the time already counted
                // since the last message counts toward HideMessageSec.
                if( ( null == m_messageList ) && ( !IsStaying() ) )
                {
					CountMessageTime();
					if( HideMessageSec <= m_messageTime )
                    {
						break;
					}
				}

            }

 			yield return null;
        }

		if(null != m_messageLabel)
        {
			uiUtil.SetLabelMsg(m_messageLabel, "SYS_NULL");
		}

		// Cleared so the next AddReport starts a new coroutine.
		m_messageCor = null;
	}

	void CountMessageTime()
    {
		// Scaled by battle speed, so higher speeds shorten both waits.
		m_messageTime += Time.deltaTime * system.instance.speedBattleTrue;
	}

	bool IsStaying()
    {
		return (null != m_messageLabel) ? m_messageLabel.IsStaying() : false;
	}

	void StartUpdateMessage()
    {
		if ( null == m_messageCor )
        {
			m_messageCor = UpdateMessage();
			CoroutineMng.Start( m_messageCor );
		}
	}

	/// <summary>
	/// Also sets the msgMng typing speed back to 1, since the coroutine keeps setting it to the
	/// battle speed.
	/// </summary>
	public void StopUpdateMessage()
    {
		// 実行中のメッセージ表示の停止
		if ( null != m_messageCor )
        {
			CoroutineMng.Stop( m_messageCor );
			m_messageCor = null;
		}

		// メッセージリストのクリア
		if( m_messageList != null )
        {
			m_messageList.Clear();
			m_messageList = null;
		}

		// メッセージ停止リストのクリア
		if( m_messageEndList != null )
        {
			m_messageEndList.Clear();
			m_messageEndList = null;
		}

        msgMng.instance.typingSpeed = 1f;
	}

	public bool IsUpdateMessage()
    {
		return( m_messageCor != null );
	}
}
