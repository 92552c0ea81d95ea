/*
 * Holds device-dependent display settings as static fields and helpers for Android clients. Init
 * lowers the resolution to 80% on high-density Adreno 2xx GPUs, and for one specific device model
 * it lowers both frame rates to 30 and raises the map's maximum zoom-out. The Align helpers shift
 * LWF movies only when the iPad or 4-inch checks pass, and those checks all return false.
 * ArchiveType picks the asset-archive variant from the GPU name and the memory size.
 */
using Jalsato.Ville;
using LWF;
using Jalsato.Service.Susanoo;

namespace Jalsato.Ville
{
	public class ClientCapability
	{
		public	static int VIRTUAL_WIDTH				= 0;
		public	static int VIRTUAL_HEIGHT				= 0;
		public  static int DEFAULT_CONTENTS_WIDTH       = 960;
		/// <summary>
		/// Read once when the type initializes. FRAMERATE_FOR_IDLE copies the value at that time.
		/// </summary>
		public  static int FRAMERATE_FOR_INTERACTIVE    = SusanooPlugin.GetFrameRate();
		public  static int FRAMERATE_FOR_IDLE           = FRAMERATE_FOR_INTERACTIVE;
		public  static readonly float WAIT_FOR_IDLE		= 60;
		public  static float MAP_MAX_ORTHOGRAPHIC_SIZE  = 5;
		public  static float MAP_MIN_ORTHOGRAPHIC_SIZE  = 1.7f;

		public static void Init () {

			// The VIRTUAL_WIDTH == 0 check lowers the resolution only once per process. Example:
			// 1280x720 becomes 1024x576.
			if (UnityEngine.Screen.dpi > 300f && VIRTUAL_WIDTH == 0 && isAdreno2xx()) {
				VIRTUAL_WIDTH  = (int)(UnityEngine.Screen.width  * 0.8);
				VIRTUAL_HEIGHT = (int)(UnityEngine.Screen.height * 0.8);
				UnityEngine.Screen.SetResolution(VIRTUAL_WIDTH, VIRTUAL_HEIGHT, true);
			}

	        // Exact string comparison against the reported device model.
	        if( UnityEngine.SystemInfo.deviceModel == "SHARP IS03" ) {
	        	// フレームレートが上がらないので破綻する
	            FRAMERATE_FOR_IDLE = 30;
	            FRAMERATE_FOR_INTERACTIVE = 30;

	            //大き目の島を出せるなら出したい
	            MAP_MAX_ORTHOGRAPHIC_SIZE = 12;
	        }
	        
            // Applies the frame rate, which may just have been lowered.
            UnityEngine.Application.targetFrameRate = FRAMERATE_FOR_INTERACTIVE;
		}

		public static void AlignTopLeft(LWF.LWF lwf) {
			AlignTop(lwf);
			AlignLeft(lwf);
		}
		public static void AlignTopRight(LWF.LWF lwf) {
			AlignTop(lwf);
			AlignRight(lwf);
		}
		public static void AlignBottomRight(LWF.LWF lwf) {
			AlignBottom(lwf);
			AlignRight(lwf);
		}
		public static void AlignBottomLeft(LWF.LWF lwf) {
			AlignBottom(lwf);
			AlignLeft(lwf);
		}
		public static void AlignTop(LWF.LWF lwf) {
			if (IsiPad()) {
				lwf.property.Move(0.0f, -40.0f);
			}
		}
		public static void AlignBottom(LWF.LWF lwf) {
			if (IsiPad()) {
				lwf.property.Move(0.0f, 40.0f);
			}
		}
		public static void AlignRight(LWF.LWF lwf) {
			if (Is4inchRetina()) {
				// Shifts by half the gap between the screen width and the 960-wide contents.
				// Example: a 1136-wide screen moves the movie 88 right.
				lwf.property.Move((UnityEngine.Screen.width - DEFAULT_CONTENTS_WIDTH) / 2.0f, 0.0f);
			}
		}
		public static void AlignLeft(LWF.LWF lwf) {
			if (Is4inchRetina()) {
				// Same amount as AlignRight, but to the left.
				lwf.property.Move((UnityEngine.Screen.width - DEFAULT_CONTENTS_WIDTH) / -2.0f, 0.0f);
			}
		}
		

		public static bool IsTablet()
		{
			return IsiPad();
		}

		public static bool IsiPad() {
			return false;
		}

		public static bool IsiPadLowDPI() {
			return false;
		}

		public static bool IsiPadRetina() {
			return false;
		}

		public static bool Is3_5inchRetina() {
			return false;
		}

		public static bool Is4inchRetina() {
			return false;
		}

		public static bool IsiOS() {
			return false;
		}


		private static bool isAdreno() {
			// Ordinal prefix checks on the GPU name. "Adreno 2" matches names such as "Adreno
			// 205".
			return UnityEngine.SystemInfo.graphicsDeviceName.StartsWith("Adreno ", System.StringComparison.Ordinal);
		}
		private static bool isAdreno2xx() {
			return UnityEngine.SystemInfo.graphicsDeviceName.StartsWith("Adreno 2", System.StringComparison.Ordinal);
		}
		private static bool isMali4xx() {
			return UnityEngine.SystemInfo.graphicsDeviceName.StartsWith("Mali-4", System.StringComparison.Ordinal);
		}

		public static string ArchiveType() {
			// systemMemorySize is in megabytes, so an Adreno device needs more than 1536 MB. At
			// exactly 1536 it gets "android-other".
			if (isAdreno() && UnityEngine.SystemInfo.systemMemorySize > 1024 + 512) {
				return "android-adreno";
			} else {
				return "android-other";
			}
		}
		
	}
}
