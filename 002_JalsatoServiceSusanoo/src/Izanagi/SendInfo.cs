/*
 * Immutable record of one send: the number of bytes sent and its ID in send order.
 */
using Izanagi;
namespace Izanagi
{
	// 送信情報クラス
	public class SendInfo {
		int size;
		int sendId;

		public SendInfo(int size, int sendId) {
			this.size = size;
			this.sendId = sendId;
		}

		// 送信したバイト長の情報
		public int Size {
			get {
				return this.size;
			}
		}

		// 送信順のID
		public int SendId {
			get {
				return this.sendId;
			}
		}
	}
}
