/// <summary>
/// マルチのエラーコード (Earth.Multi.Scene.OnMultiLeaveDialog に渡す)
/// </summary>
public enum eMultiErrorCode
{
	ENTERD = eMULTI_LEAVE_ERROR.ENTER,	// 入室後に突然退出した
}
