namespace Jalsato.Service.Eden
{
	/// <summary>
	/// Fills the popup model from the popup's data: the window of the requested size shows the
	/// background and the message, the other sizes stay empty.
	/// </summary>
	public class PresentationPopupWindowModule
	{
		public void Init(object pData)
		{
			LwfPopupWindow.Data data = (LwfPopupWindow.Data)pData;
			PresentationPopupWindowModel model = PresentationPopupWindowModel.Get(true);
			model.Window = data.Label;
			model.Mc = data.WindowType;
			model.BgSS = pick(data, LwfPopupWindow.WindowType.SS, data.BackgroundType);
			model.BgS = pick(data, LwfPopupWindow.WindowType.S, data.BackgroundType);
			model.BgM = pick(data, LwfPopupWindow.WindowType.M, data.BackgroundType);
			model.BgL = pick(data, LwfPopupWindow.WindowType.L, data.BackgroundType);
			model.MessageSS = pick(data, LwfPopupWindow.WindowType.SS, data.Message);
			model.MessageS = pick(data, LwfPopupWindow.WindowType.S, data.Message);
			model.MessageM = pick(data, LwfPopupWindow.WindowType.M, data.Message);
			model.MessageL = pick(data, LwfPopupWindow.WindowType.L, data.Message);
			model.MessageM2 = data.Message2;
			model.MessageM3 = data.Message3;
			model.SaleTitle = data.Message4;
			model.Save(true);
		}

		private static string pick(LwfPopupWindow.Data pData, LwfPopupWindow.WindowType pType, string pValue)
		{
			return pData.WindowType == pType.ToString() ? pValue : string.Empty;
		}
	}
}
