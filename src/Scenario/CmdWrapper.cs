/*
 * Wraps a CmdBuilder in raw; Get returns its Cmd array, and ResetState/RevertState call its
 * earth-control and UI-touch toggles in pairs.
 */
using UnityEngine;
using Scenario;
using Scenario.Command;

namespace Scenario {
public class CmdWrapper
{
	public CmdBuilder raw;
	public CmdWrapper()
	{
		raw = new CmdBuilder();
	}

	public Cmd[] Get()
	{
		return raw.Get();
	}

	// 各モードからの移動を考慮して一旦遷移する.

	public void ResetState()
	{
		raw.EarthCtrlOff();
		raw.UITouchDisable();
	}

	public void RevertState()
	{
		raw.EarthCtrlOn();
		raw.UITouchEnable();
	}
}

} // namespace Scenario
