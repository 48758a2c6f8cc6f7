/*
 * Opens the storage-shortage error popup after registering the formatted required size under the
 * "size" message key.
 */
using System;

namespace Earth.TitleUI
{
    public static class StorageCapacityError
    {
        public static void Open(long requireSizeByte, Action action)
        {
            var str = StorageCapacity.ToSizeString(requireSizeByte);
            msgMng.instance.InsertMsg("size", str, eMsgKind.ONE_BUTTON_POPUP_NS);
            DataError.Open("SYS_TITLE_STORAGE_CAP_SHORTAGE", action);
        }
    }
}
