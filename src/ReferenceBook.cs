/// <summary>
/// 図鑑
/// </summary>
public class ReferenceBook
{
    /// <summary>
    /// コンテンツステート.
    /// </summary>
    public enum eSTATE
    {
        /// <summary>
        /// Default value of zero. Add keeps the larger of the stored and the new state, so a later
        /// UNKNOWN never lowers an entry that is already DISCOVERY.
        /// </summary>
        UNKNOWN = 0,    //!< 未発見などなにもセットしていない場合これ
        DISCOVERY,      //!< 発見
    }

    /// <summary>
    /// アイテム情報.
    /// </summary>
    public class Item
    {
        public int no;
        public string id;
        public eSTATE state;
    }

    /// <summary>
    /// Lookup by book number. It holds the same Item instances as m_list, so a state change made
    /// through one is visible through the other.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, Item> m_dic;
    /// <summary>
    /// Holds the same entries in insertion order until Get reorders them in place.
    /// </summary>
    private System.Collections.Generic.List<Item> m_list;

    /// <summary>
    /// 図鑑クラス.
    /// </summary>
    public ReferenceBook()
    {
        m_dic = new System.Collections.Generic.Dictionary<int, Item>();
        m_list = new System.Collections.Generic.List<Item>();
    }

    /// <summary>
    /// 発見済みかどうかの判定.
    /// </summary>
    public bool Is(int no)
    {
        Item work;
        // Returns true only when the number is present and its state is DISCOVERY; unknown numbers
        // and UNKNOWN entries both give false.
        if (true == m_dic.TryGetValue(no, out work))
        {
            if (work.state == eSTATE.DISCOVERY)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 図鑑に追加.
    /// </summary>
    /// <param name="no">図鑑No.</param>
    /// <param name="id">ID.</param>
    /// <param name="state">ステータス.</param>
    public void Add(int no, string id, eSTATE state)
    {
        // Null or empty ids and numbers of zero or below are dropped silently, so nothing is
        // stored for them.
        if (true == string.IsNullOrEmpty(id)) { return; }
        if (no <= 0) { return; }

        Item data;
        // For a number already present only the state can change, and the stored id is kept even
        // if a different id is passed; e.g. stored UNKNOWN plus new DISCOVERY becomes DISCOVERY,
        // while stored DISCOVERY plus new UNKNOWN stays DISCOVERY.
        if (true == m_dic.TryGetValue(no, out data))
        {
            // ステータスは大きいほうを維持する.
            if (data.state < state)
            {
                data.state = state;
            }
        }
        else
        {
            data = new Item();
            data.no = no;
            data.id = id;
            data.state = state;

            // Both collections receive the same instance, which keeps Remove and Get in step.
            m_dic.Add(no, data);
            m_list.Add(data);
        }
    }

    /// <summary>
    /// 図鑑に追加(アイテム).
    /// </summary>
    /// <param name="id">ID.</param>
    /// <param name="state">ステータス.</param>
    public void AddItem(string id, eSTATE state)
    {
        // Resolves the book number through the item master; an id the master does not return is
        // ignored, and Add then applies its own number and id checks.
        var item = SingletonMonoBehaviour<dbItem>.instance.Get(id);
        if (null != item)
        {
            Add(item.referenceBookNo, item.id, state);
        }
    }

    /// <summary>
    /// 図鑑に追加(モンスター).
    /// </summary>
    /// <param name="id">ID.</param>
    /// <param name="state">ステータス.</param>
    public void AddMonster(string id, eSTATE state)
    {
        var monster = SingletonMonoBehaviour<dbMonster>.instance.Get(id);
        if (null != monster)
        {
            Add(monster.referenceBookNo, monster.id, state);
        }
    }

    /// <summary>
    /// 削除.
    /// </summary>
    public void Remove(int no)
    {
        if (0 >= no) { return; }
        if (false == m_dic.ContainsKey(no)) { return; }
        // The list entry is removed first, while m_dic[no] can still be looked up.
        if (true == m_list.Contains(m_dic[no]))
        {
            m_list.Remove(m_dic[no]);
        }
        m_dic.Remove(no);
    }

    /// <summary>
    /// 取得.
    /// </summary>
    public System.Collections.Generic.List<Item> Get()
    {
        // Sorts the shared list in place by ascending number and returns it rather than a copy, so
        // edits to the returned list affect this book. Numbers stored here are always positive, so
        // the subtraction cannot overflow and its sign orders the pair.
        m_list.Sort(
            delegate (Item a, Item b)
            {
                return a.no - b.no;
            });
        return m_list;
    }
}
