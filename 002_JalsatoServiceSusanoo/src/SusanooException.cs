/*
 * Application exception carrying an AutoClose flag and an optional log text, which is empty when
 * the short constructor is used.
 */
using System;
using UnityEngine;

namespace Jalsato.Service.Susanoo
{
	public class SusanooException : System.ApplicationException {
		/// <summary>
		/// Log defaults to an empty string here rather than null.
		/// </summary>
		public SusanooException(string message, bool autoClose = false) : base(message) {
			this.AutoClose = autoClose;
			this.Log = string.Empty;
		}

		public SusanooException(string message, string log, bool autoClose = false) : base(message) {
			this.AutoClose = autoClose;
			this.Log = log;
		}

		public bool AutoClose {
			get;
			protected set;
		}

		public string Log {
			get;
			protected set;
		}

	}
}
