/// <summary>
/// パーティ数の管理。Sceneが起動時にInitializeで扱うパーティの数を決める。
/// </summary>
public class PartyNumCtrl
{
	/// <summary>
	/// Written only by Initialize and never read within this class.
	/// </summary>
	private int m_partyNum;

	public void Initialize(int partyNum)
	{
		m_partyNum = partyNum;
	}
}
