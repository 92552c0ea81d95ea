/*
 * Checks player-entered words against the keyword filter service and reports the outcome through a
 * callback as a pass flag plus an error message. A filter result of MATCH or UNKNOWN counts as
 * acceptable, and any other result fails with localized text naming the rejected word. The
 * singleton is created lazily and dropped by Destroy.
 */
using UnityEngine;
using System;
using Result = QuaviNex.KeywordFilter.Result;

namespace Jalsato.Service.Susanoo
{
	public class Moderation {
		private static Moderation instance;

		public static Moderation Instance {
			get {
				if (instance == null) {
					instance = new Moderation ();
				}
				return instance;
			}
		}

		public static void Destroy() {
			if (instance == null) {
				return;
			}
			instance = null;
		}

		public string GetErrorString (string word) {
			// The master text is expected to hold the "#{ngword}" placeholder, which is filled
			// with the rejected word.
			string msg = MasterText.GetText(40000002);
			return msg.Replace ("#{ngword}", word);
		}

		public void ValidateWord(string word1, Action<bool, string> onCompletion) {
			// The callback fires once, with (true, null) on acceptance or (false, message) on
			// rejection.
			QuaviNex.KeywordFilter.Service.Filter (word1, (result) => {
				if (result == Result.MATCH || result == Result.UNKNOWN) {
					onCompletion(true, null);
				} else {
					onCompletion(false, GetErrorString(word1));
				}}
			);
		}

		public void ValidateWords(string word1, string word2, Action<bool, string> onCompletion) {
			// The second filter call is made only after the first word passes, so a rejected first
			// word is reported without word2 ever being checked.
			QuaviNex.KeywordFilter.Service.Filter (word1, (result) => {
				if (result == Result.MATCH || result == Result.UNKNOWN) {
					QuaviNex.KeywordFilter.Service.Filter (word2, (result2) => {
						if (result2 == Result.MATCH || result2 == Result.UNKNOWN) {
							onCompletion(true, null);
						} else {
							// Only the second word's name goes into the message, because reaching
							// this branch means word1 already passed.
							onCompletion(false, GetErrorString(word2));;
						}
					});
				} else {
					onCompletion(false, GetErrorString(word1));
				}}
			);
		}
	}
}
