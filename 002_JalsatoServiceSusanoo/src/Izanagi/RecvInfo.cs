/*
 * Holds one received IzanagiPacket and exposes it read-only through Pkt.
 */
using Izanagi.Common;

namespace Izanagi
{
	// 受信情報クラス
	public class RecvInfo {
		IzanagiPacket pkt;

		public RecvInfo(IzanagiPacket pkt) {
			this.pkt = pkt;
		}

		// Packet情報
		public IzanagiPacket Pkt {
			get {
				return this.pkt;
			}
		}
	}
}
