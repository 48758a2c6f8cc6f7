/// <summary>
/// アイテム情報２.
/// </summary>
/// <remarks>
/// <c>dbItem</c>と<c>dbEquipment</c>、<c>dbEquipmentWeapon</c>、<c>dbEquipmentProtectors</c>
/// から作られるアイテム情報クラス.\n
/// １：アイテムマスタ情報\n
/// ２：装備マスタ情報\n
/// ３：アイテム保有数\n
/// ４：武器マスタ情報\n
/// ５：防具マスタ情報
/// </remarks>
public class infoItem2 : infoItem
{
    /// <summary>
    /// ユニーク.
    /// </summary>
    public bool isUnique;

    /// <summary>
    /// ユニーク情報.
    /// </summary>
    public commUniqueItem uniqueItem;

    /// <summary>
    /// 武器マスタ.
    /// </summary>
    public entityEquipmentWeapon mWeapon;

    /// <summary>
    /// 防具マスタ.
    /// </summary>
    public entityEquipmentProtectors mProtector;

    /// <summary>
    /// ユーザーコード.
    /// </summary>
    public string userCode;

    /// <summary>
    /// アイテム情報２.
    /// </summary>
    /// <param name="id">武器マスタもしくは防具マスタ.</param>
    /// <param name="num">アイテム数.</param>
    /// <param name="param">追加パラメーター.</param>
    public infoItem2(string id, int num, string param = null)
    {
        // Masters are resolved first, then TicketRecog copies num into rewardNum.
        SetEntity(id);
        this.num = num;
        this.param = param;
        this.ticket = 0;
        this.TicketRecog();
    }

    public infoItem2(string id, int num, int ticket)
    {
        SetEntity(id);
        this.num = num;
        this.param = null;
        this.ticket = ticket;
        this.TicketRecog();
    }

    public infoItem2(infoItem2 src)
    {
        // Rebuilds from src.id, so the masters are looked up again; isUnique, uniqueItem and
        // userCode are not taken from src.
        SetEntity(src.id);
        this.num = src.num;
        this.param = src.param;
        this.ticket = src.ticket;
        this.TicketRecog();
    }

    /// <summary>
    /// 設定.
    /// </summary>
    /// <param name="id">IDコードが必要.</param>
    public void SetEntity(string id)
    {
        // A null or empty id clears all four master references, which makes both id and itemId
        // null.
        if (string.IsNullOrEmpty(id))
        {
            mWeapon = null;
            mProtector = null;
            mItem = null;
            mEquipment = null;
        }
        else
        {
            // The weapon master is tried first. The protector master is searched only when no
            // weapon matches, using the part that GetPart returns for the id.
            mWeapon = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(id);
            mProtector = mWeapon == null ? SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(id, SingletonMonoBehaviour<dbEquipmentProtectors>.instance.GetPart(id)) : null;
            // The item master is reached through the weapon or protector item id; the id itself is
            // used only when neither matched.
            mItem = mWeapon != null ? SingletonMonoBehaviour<dbItem>.instance.Get(mWeapon.itemId) :
                    mProtector != null ? SingletonMonoBehaviour<dbItem>.instance.Get(mProtector.itemId) :
                    SingletonMonoBehaviour<dbItem>.instance.Get(id);
            // mEquipment is set only for weapons and protectors. A plain item keeps it null, so
            // HasLimit then uses the item max.
            mEquipment = mWeapon != null ? SingletonMonoBehaviour<dbEquipment>.instance.Get(mWeapon.itemId) :
                         mProtector != null ? SingletonMonoBehaviour<dbEquipment>.instance.Get(mProtector.itemId) :
                         null;
        }
    }

    /// <summary>
    /// ID.
    /// </summary>
    public string id
    {
        get
        {
            // Returns the equipment id of a weapon or protector, otherwise the plain item id.
            return mWeapon != null ? mWeapon.equipmentId :
                   mProtector != null ? mProtector.equipmentId :
                   mItem != null ? mItem.id :
                   null;
        }
    }

    /// <summary>
    /// ID2.
    /// </summary>
    public string itemId
    {
        get
        {
            // Unlike id, returns the item id of a weapon or protector; for a plain item both give
            // the same value.
            return mWeapon != null ? mWeapon.itemId :
                   mProtector != null ? mProtector.itemId :
                   mItem != null ? mItem.id :
                   null;
        }
    }

    /// <summary>
    /// ユニーク情報を設定する.
    /// </summary>
    public void SetUnique(commUniqueItem uniqueItem)
    {
        // Marks the entry as unique; nothing in this class clears the flag again.
        this.isUnique = true;
        this.uniqueItem = uniqueItem;
    }
}
