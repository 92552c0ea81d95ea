/*
 * String names for the results the consumption dialog dispatches: close, yes, no and the LAW
 * purchase button.
 */
namespace Jalsato.Service.Susanoo.Ui {
using LWF;

/**
 * 支払い確認ダイアログイベント
 */
internal class CrystalConsumptionDialogEvent {
    public const string CLOSE = "CLOSE_CrystalConsumptionDialogEvent";
    public const string YES = "YES_CrystalConsumptionDialogEvent";
    public const string NO = "NO_CrystalConsumptionDialogEvent";
    public const string LAW = "LAW_CrystalConsumptionDialogEvent";
}

}
