/*
 * Extension methods that apply one query or action to every euiClassChangeItemPanel in a list, so
 * the list scene can treat its panels as a group.
 */
using Earth.Util.Extentions;
using System.Collections.Generic;

namespace Earth.PartyUI.ClassChangeExtentions
{
    /// <summary>
    /// クラスチェンジリストサマリクラスの拡張
    /// </summary>
    public static class ItemPanelListExtentions
    {
        /// <summary>
        /// Returns false at the first panel not yet loaded; an empty list yields true.
        /// </summary>
        public static bool IsLoaded(this List<euiClassChangeItemPanel> self)
        {
            for (int i = 0; i < self.Count; i++)
            {
                if (!self[i].isLoaded) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Returns true at the first panel reporting an error; an empty list yields false.
        /// </summary>
        public static bool IsError(this List<euiClassChangeItemPanel> self)
        {
            for (int i = 0; i < self.Count; i++)
            {
                if (self[i].isError) { return true; }
            }
            return false;
        }

        public static void Disp(this List<euiClassChangeItemPanel> self)
        {
            for (int i = 0; i < self.Count; i++)
            {
                self[i].Disp();
            }
        }

        public static void DispOff(this List<euiClassChangeItemPanel> self)
        {
            for (int i = 0; i < self.Count; i++)
            {
                self[i].DispOff();
            }
        }

        /// <summary>
        /// Each panel receives the same member and updates its own class row from it.
        /// </summary>
        public static void UpdateMemberInfo(this List<euiClassChangeItemPanel> self, entityMember member)
        {
            for (int i = 0; i < self.Count; i++)
            {
                self[i].UpdateMemberInfo(member);
            }
        }


        /// <summary>
        /// Every panel is unloaded first, then the list is emptied.
        /// </summary>
        public static void Unload(this List<euiClassChangeItemPanel> self)
        {
            for (int i = 0; i < self.Count; i++)
            {
                self[i].Unload();
            }
            self.Clear();
        }
    }
}
