/// <summary>
/// ソート.
/// </summary>
public class infoSort
{
    /// <summary>
    /// Loaded from the base flag number in Setup and written back there by Save.
    /// </summary>
    private bool dispSkill; //!< スキルの表示

    /// <summary>
    /// Five entries indexed by eITEMSORTFILTER values, all true until Setup loads the saved ones;
    /// the filter values used must lie from 0 to 4.
    /// </summary>
    private System.Collections.Generic.List<bool> filter;

    private bool sortPriority;
    private eLISTSORT sortRule;

    /// <summary>
    /// Base flag and work numbers. Both stay 0 until Setup, and Save writes nothing unless both are
    /// positive.
    /// </summary>
    private int fNoStart;
    private int wNoStart;

    public infoSort()
    {
        dispSkill = false;

        filter = new System.Collections.Generic.List<bool>();
        for (int i = 0; i < 5; ++i)
        {
            filter.Add(true);
        }

        sortPriority = false;
        sortRule = eLISTSORT.OBTAIN;
    }

    public void Setup(eFLAGID fNoStart, eWORKID wNoStart)
    {
        // Reads seven consecutive flags: the base for dispSkill, base+1 to base+5 for the five
        // filters, and base+6 for sortPriority. The sort rule is a single work value.
        this.fNoStart = (int)fNoStart;
        this.wNoStart = (int)wNoStart;

        dispSkill = SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(fNoStart);

        filter[(int)eITEMSORTFILTER.CARTRIDGE] = SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(fNoStart + 1);
        filter[(int)eITEMSORTFILTER.SKILLORB] = SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(fNoStart + 2);
        filter[(int)eITEMSORTFILTER.EQUIPMENT] = SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(fNoStart + 3);
        filter[(int)eITEMSORTFILTER.OTHER] = SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(fNoStart + 4);
        filter[(int)eITEMSORTFILTER.PRESENT] = SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(fNoStart + 5);

        sortPriority = SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(fNoStart + 6);
        sortRule = (eLISTSORT)SingletonMonoBehaviour<dbUser>.instance.userWorks.Get((int)wNoStart);
    }

    private void Save()
    {
        // Before Setup both bases are 0, so setters then change only the in-memory values.
        if (fNoStart > 0 && wNoStart > 0)
        {
            // Every save writes all seven flags and the work value, not just the one that changed,
            // using the layout Setup reads.
            SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(fNoStart, dispSkill);

            SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(fNoStart + 1, filter[(int)eITEMSORTFILTER.CARTRIDGE]);
            SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(fNoStart + 2, filter[(int)eITEMSORTFILTER.SKILLORB]);
            SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(fNoStart + 3, filter[(int)eITEMSORTFILTER.EQUIPMENT]);
            SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(fNoStart + 4, filter[(int)eITEMSORTFILTER.OTHER]);
            SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(fNoStart + 5, filter[(int)eITEMSORTFILTER.PRESENT]);

            SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(fNoStart + 6, sortPriority);
            SingletonMonoBehaviour<dbUser>.instance.userWorks.Set(wNoStart, (int)sortRule);
        }
    }

    public bool GetDispSkill()
    {
        return dispSkill;
    }

    public bool GetFilter(eITEMSORTFILTER eFilter)
    {
        // The index must be a valid filter value, or the list throws ArgumentOutOfRangeException.
        return filter[(int)eFilter];
    }

    public bool GetSortPriority()
    {
        return sortPriority;
    }
    public eLISTSORT GetSortRule()
    {
        return sortRule;
    }

    public void SetDispSkill(bool valid)
    {
        dispSkill = valid;
        // Each setter persists at once through Save.
        Save();
    }

    public void SetFilter(eITEMSORTFILTER eFilter, bool valid)
    {
        filter[(int)eFilter] = valid;
        Save();
    }

    public void SetSortPriority(bool valid)
    {
        sortPriority = valid;
        Save();
    }
    public void SetSortRule(eLISTSORT sort)
    {
        sortRule = sort;
        Save();
    }
}
