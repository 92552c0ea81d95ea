/*
 * Immutable per-soldier row for the level-up scroll. It holds the name, the price and its currency
 * type, the level, and flags for max level, affordability and unlock along with the level the
 * unlock needs. Values are set once in the constructor and only read through getters.
 */
namespace Jalsato.Service.Susanoo.Ui
{
public class SoldierLevelupData
{
    private string name;
    private int numPrice;
    /// <summary>
    /// Defaults to "materia" when the caller omits the last constructor argument.
    /// </summary>
    private string typePrice;
    
    private bool isMaxLevel;
    private bool isEnough;

    private int numLv;

    /// <summary>
    /// Paired with conditionLV, the level the unlock depends on.
    /// </summary>
    private bool isUnLock;
    private int conditionLV;

    public SoldierLevelupData (
        string name, 
        int numPrice,
        bool isMaxLevel,
        bool isEnough,
        int numLv,
        bool isUnLock,
        int conditionLV,
        string typePrice = "materia"
    ) {


        this.name = name;
        this.numPrice = numPrice;
        this.typePrice = typePrice;
        this.isMaxLevel = isMaxLevel;
        this.isEnough = isEnough;
        this.numLv = numLv;
        this.isUnLock = isUnLock;
        this.conditionLV = conditionLV;
    }

    public string Name {
        get {
            return name;
        }
    }
    
    public int NumPrice {
        get {
            return numPrice;
        }
    }

    public string TypePrice {
        get {
            return typePrice;
        }
    }

    public bool IsMaxLevel {
        get {
            return isMaxLevel;
        }
    }
    
    public bool IsEnough {
        get {
            return isEnough;
        }
    }

    public int NumLv {
        get{
            return numLv;
        }
    }

    public bool IsUnLock {
        get {
            return isUnLock;
        }
    }

    public int ConditionLV {
        get {
            return conditionLV;
        }
    }
}
}
