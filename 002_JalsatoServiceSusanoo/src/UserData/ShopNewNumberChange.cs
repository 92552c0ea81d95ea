/*
 * Callback type that receives a single integer count passed as all.
 */
namespace Jalsato.Service.Susanoo.UserData
{
	public delegate void ShopNewNumberChange(int all);
}
