/*
 * Empty subclasses that fix nguiListPanelBase to euiScrollView and euiItemScrollDrag.
 */
using UnityEngine;

public class euiItemListPanel: nguiListPanelBase<euiScrollView, euiItemScrollDrag>
{
    
}

public class euiItemScrollDrag : euiScrollDrag
{ 
}
