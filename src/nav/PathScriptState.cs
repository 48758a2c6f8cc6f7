/*
 * Enumerates five path script states, listed from Standby to Finish.
 */
using UnityEngine;

namespace nav
{
    public enum PathScriptState
    {
        Standby,
        Setup,
        ExecutePath,
        ExecuteEvent,
        Finish,
    }
}
