/*
 * Holds the values for one soldier's detail page. Every field is set once in the constructor and
 * exposed through read-only properties. SoldierDetail passes them unchanged, in constructor order,
 * to SoldierDetailUnit.init.
 */
namespace Jalsato.Service.Susanoo.Ui
{
  public class SoldierDetailData
  {
    /// <summary>
    /// SoldierDetail treats this name as the soldier's identity. It finds the current index and
    /// decides which arrows appear by comparing names, so two entries sharing a name cannot be told
    /// apart.
    /// </summary>
    private string soldierName;
    private string soldierJName;
    private int lvNum;
    /// <summary>
    /// Damage, HP and price each come as a current and maximum pair.
    /// </summary>
    private int numNowDamage;
    private int numMaxDamage;
    private int numNowHP;
    private int numMaxHP;
    private int numNowPrice;
    private int numMaxPrice;
    /// <summary>
    /// These descriptive values are stored as strings, so any formatting happens before
    /// construction.
    /// </summary>
    private string priority;
    private string damageType;
    private string attackType;
    private string moveType;
    private int numSpace;
    private string makingTime;
    private string exp;
    /// <summary>
    /// Arguments are only assigned, with no checks, so null strings are stored and later passed on
    /// as given.
    /// </summary>
    public SoldierDetailData(string soldierName, string soldierJName, int lvNum, int numNowDamage, int numMaxDamage, int numNowHP, int numMaxHP, int numNowPrice, int numMaxPrice, string priority, string damageType, string attackType, string moveType, int numSpace, string makingTime, string exp)
    {
      this.soldierName = soldierName;
      this.soldierJName = soldierJName;
      this.lvNum = lvNum;
      this.numNowDamage = numNowDamage;
      this.numMaxDamage = numMaxDamage;
      this.numNowHP = numNowHP;
      this.numMaxHP = numMaxHP;
      this.numNowPrice = numNowPrice;
      this.numMaxPrice = numMaxPrice;
      this.priority = priority;
      this.damageType = damageType;
      this.attackType = attackType;
      this.moveType = moveType;
      this.numSpace = numSpace;
      this.makingTime = makingTime;
      this.exp = exp;
    }
    public string SoldierName
    {
      get
      {
        return this.soldierName;
      }
    }
    public string SoldierJName
    {
      get
      {
        return this.soldierJName;
      }
    }
    public int LvNum
    {
      get
      {
        return this.lvNum;
      }
    }
    public int NumNowDamage
    {
      get
      {
        return this.numNowDamage;
      }
    }
    public int NumMaxDamage
    {
      get
      {
        return this.numMaxDamage;
      }
    }
    public int NumNowHP
    {
      get
      {
        return this.numNowHP;
      }
    }
    public int NumMaxHP
    {
      get
      {
        return this.numMaxHP;
      }
    }
    public int NumNowPrice
    {
      get
      {
        return this.numNowPrice;
      }
    }
    public int NumMaxPrice
    {
      get
      {
        return this.numMaxPrice;
      }
    }
    public string Priority
    {
      get
      {
        return this.priority;
      }
    }
    public string DamageType
    {
      get
      {
        return this.damageType;
      }
    }
    public string AttackType
    {
      get
      {
        return this.attackType;
      }
    }
    public string MoveType
    {
      get
      {
        return this.moveType;
      }
    }
    public int NumSpace
    {
      get
      {
        return this.numSpace;
      }
    }
    public string MakingTime
    {
      get
      {
        return this.makingTime;
      }
    }
    public string Exp
    {
      get
      {
        return this.exp;
      }
    }
  }
}
