/*
 * Opens the item limit-over notice and builds its text. Callers chain MsgData.Add calls on a fresh
 * Builder, pass Build's result to Open, and IsOpen stays true until the dialog's callback runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Earth;
using Earth.BattleUI;

namespace Earth.BattleUI
{
    public static class ResultItemLimitOverDialog
    {
        private static bool _isOpen = false;
        public static bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            private set
            {
                _isOpen = value;
            }
        }

        public static void Open(msgInfo info, euiDialog.CallBack onEndAction)
        {
            IsOpen = true;
            // IsOpen is cleared before onEndAction runs, so the callback already sees the dialog
            // as closed.
            Dialog.Disp(info, new msgInfo("SYS_OK"), (yes) => {
                IsOpen = false;
                if (onEndAction != null)
                {
                    onEndAction(yes);
                }
            });
        }

        public static bool IsActive()
        {
            // Reports Dialog.IsDisp directly, independent of the IsOpen flag.
            return Dialog.IsDisp();
        }

        public static MsgData Builder
        {
            get
            {
                // Each access returns a new, empty MsgData, so separate chains never share text.
                return new MsgData();
            }
        }

        public class MsgData
        {
            StringBuilder builder;
            List<String> containsList;

            public MsgData()
            {
                builder = new StringBuilder();
                containsList = new List<string>();
            }

            /// <summary>
            /// Skips null, empty and already-added ids; otherwise appends the item's label text,
            /// preceded by a newline from the second item on. Example: Add("a").Add("b").Add("a")
            /// yields the label of a, a newline, then the label of b.
            /// </summary>
            public MsgData Add(string itemId)
            {
                if (string.IsNullOrEmpty(itemId))
                {
                    return this;
                }
                if (containsList.Contains(itemId))
                {
                    return this;
                }
                string msg;
                int color;
                uiUtil.GetLabelMsg(itemId, Color.white, false, out msg, out color);
                if (containsList.Count > 0)
                {
                    builder.Append("\n");
                }
                builder.Append(msg);
                containsList.Add(itemId);
                return this;
            }

            public MsgData Add(List<String> itemIdList)
            {
                if (itemIdList == null) return this;

                for (int i = 0; i < itemIdList.Count; i++)
                {
                    this.Add(itemIdList[i]);
                }
                return this;
            }

            public MsgData Add(infoItem2 infoItem)
            {
                if (infoItem == null)
                {
                    return this;
                }

                return Add(infoItem.itemId);
            }

            public msgInfo Build()
            {
                // The joined labels are registered under the "item" key in msgMng before the
                // limit-over message info is returned.
                SingletonMonoBehaviour<msgMng>.instance.InsertMsg("item", builder.ToString(), eMsgKind.NONE);
                return new msgInfo("SYS_BTL_GET_ITEM_LIMITOVER");
            }
        }
    }
}
