/// <summary>
/// アイテム情報.
/// </summary>
/// <remarks>
/// <c>dbItem</c>と<c>dbEquipment</c>から作られるアイテム情報クラス.\n
/// １：アイテムマスタ情報\n
/// ２：装備マスタ情報\n
/// ３：アイテム保有数
/// </remarks>
public class infoItem
{
    /// <summary>
    /// アイテムマスタ.
    /// </summary>
    public entityItem mItem;

    /// <summary>
    /// 装備マスタ.
    /// </summary>
    public entityEquipment mEquipment;

    /// <summary>
    /// 保有数.
    /// </summary>
    public int num;

    /// <summary>
    /// 所持数
    /// </summary>
    public int rewardNum { get; private set; }

    /// <summary>
    /// 最終入手日時.
    /// </summary>
    public long lastAvailableDt;

    /// <summary>
    /// 追加パラメータ
    /// </summary>
    public string param;

    /// <summary>
    /// 入場チケットアイテム.
    /// </summary>
    public int ticket;

    /// <summary>
    /// アイテム情報.
    /// </summary>
    public infoItem() { }

    /// <summary>
    /// Looks up the item and equipment masters by the same id; either may be null. rewardNum starts
    /// equal to num.
    /// </summary>
    public infoItem(string id, int num, string param = null)
    {
        mItem = SingletonMonoBehaviour<dbItem>.instance.Get(id);
        mEquipment = SingletonMonoBehaviour<dbEquipment>.instance.Get(id);
        this.num = num;
        rewardNum = num;
        lastAvailableDt = 0;
        this.param = param;
        this.ticket = 0;
    }

    public infoItem(string id, int num, int ticket)
    {
        mItem = SingletonMonoBehaviour<dbItem>.instance.Get(id);
        mEquipment = SingletonMonoBehaviour<dbEquipment>.instance.Get(id);
        this.num = num;
        this.param = null;
        this.ticket = ticket;
        // TicketRecog copies num into rewardNum, so num must be assigned before it runs.
        this.TicketRecog();
    }

    public bool IsTargetMember()
    {
        // Relies on mItem being set and on the trigger-skill master returning an entry for its id.
        var triggerSkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(mItem.id);
        return triggerSkill.IsTargetMember();
    }

    public infoItem Clone()
    {
        // Shallow copy: the clone shares mItem and mEquipment with the original.
        return (infoItem)this.MemberwiseClone();
    }

    public bool HasLimit()
    {
        // Equipment never counts as limited; a plain item does only when its master max is
        // positive.
        if (mEquipment != null) return false;
        if (mItem == null) return false;

        return 0 < mItem.max;
    }

    protected void TicketRecog()
    {
        bool _isTargetMember = false;
        if (_isTargetMember == false)
        {
            this.rewardNum = num;
        }
    }

    public void AddRewardNum(int num)
    {
        // Changes only rewardNum; num keeps its constructed value.
        this.rewardNum += num;
    }
}
