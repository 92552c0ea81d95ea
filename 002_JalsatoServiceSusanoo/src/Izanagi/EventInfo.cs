/*
 * Wraps a single ClientEvent so it can be passed on as event information.
 */
namespace Izanagi
{
	// イベント用情報クラス
	public class EventInfo {
		ClientEvent ev;

		public EventInfo(ClientEvent ev) {
			this.ev = ev;
		}

		// イベント
		public ClientEvent Event {
			get {
				return this.ev;
			}
		}
	}
}
