/// <summary>
/// A scene whose IsActive mirrors the linked euiBattleWindow, and is false while none is set.
/// </summary>
public class euiBattleWindowBack : euiScene
{
	public euiBattleWindow windowUI;

	/// <summary>
	/// 動作中か
	/// </summary>
	public override bool IsActive()
	{
		return windowUI != null ? windowUI.IsActive() : false;
	}

	protected override void FinalizeScene ()
	{

	}
}
