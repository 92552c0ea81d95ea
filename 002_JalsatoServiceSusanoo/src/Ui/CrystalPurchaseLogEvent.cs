namespace Jalsato.Service.Susanoo.Ui {
/**
 * 石購入ログイベント
 */
internal class CrystalPurchaseLogEvent {
    public const string START_INFO = "START_INFO_CRYSTAL_PURCHASE_LOG";
    public const string START_RELOAD = "START_RELOAD_CRYSTAL_PURCHASE_LOG";
    public const string SHOW_INFO = "SHOW_INFO__CRYSTAL_PURCHASE_LOG";
}

}
