/// <summary>
/// Integer codes for what can appear at a base: an event, an enemy or a treasure box.
/// </summary>
public struct eAPPEAR_TYPE
{
  public const int EVENT		= 1;	//	拠点イベント
  public const int ENEMY		= 2;	//	出現する敵
  public const int TREASUREBOX	= 3;	//	出現する
  
  public static string ToString( int type )
  {
    return string.Empty;
  }
}
