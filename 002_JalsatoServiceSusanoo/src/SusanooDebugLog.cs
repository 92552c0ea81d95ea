/*
 * Collects debug log lines for a logging session into a buffer capped at 100 entries, dropping any
 * line that contains a registered NG word. Lines arrive through LogTrace or through the static
 * Unity log callback, which flattens each message and can append stack frames. StopLogging records
 * the end time, unregisters the callback, assembles the header and buffered lines through
 * UploadToServer, and returns the state to Idle. Destroy stops an active session before releasing
 * the singleton.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Jalsato.Ville;
using Jalsato.Service.Susanoo.Ui;

namespace Jalsato.Service.Susanoo
{
	public class SusanooDebugLog
	{
		public enum State{
			Idle,
			Logging
		}
	
		const int MAX_LOG_LINE_NUM = 100;

		State state;
		string logStartTime;		
		string logEndTime;

		static SusanooDebugLog instance;
		List<string> logData = new List<string>();
		List<string> ngWords = new List<string>();

		bool shouldLogDebugLog;
		bool shouldLogStackTrace;

		SusanooDebugLog(){
		}
		
		public static SusanooDebugLog Instance{
			get{ 
				// A new instance starts Idle, with debug-log and stack-trace capture both off.
				if (instance == null) {
					instance = new SusanooDebugLog();
					instance.state = State.Idle;
					instance.shouldLogStackTrace = false;
					instance.shouldLogDebugLog = false;
				}
				return instance;
			}
		}
		
		public static void Destroy() {
			if (instance == null) {
				return;
			}
			// Stopping first ensures an active session's callback is unregistered before the
			// instance is discarded.
			if (instance.state == State.Logging) {
				instance.StopLogging ();
			}
			instance = null;	
		}
		
		public void AddNgWord(string ngWord) {
			ngWords.Add (ngWord);
		}

		public void StartLogging() {
		}
		
		public void StopLogging() {
			// Calling stop while idle does nothing, so repeated calls are harmless.
			if (state == State.Idle) {
				return;
			}
			logEndTime = GetCurrentTime();
			
			ErrorEngine.UnRegisterLogCallBack();
			
			UploadToServer ();
			state = State.Idle;
		}

		void UploadToServer() {
			// Each buffered line is placed after a newline following the header.
			StringBuilder data = new StringBuilder();
			data.Append (GetHeader());
			foreach (string str in logData) {
				data.Append ("\n" + str);
			}
		}

		void Init(){
			logStartTime = null;
			logEndTime = null;

			logData.Clear();
			ngWords.Clear();
		}
		
		void AddLogString(string logString){
			logData.Add( logString );
			// The oldest line is dropped, so the buffer keeps the 100 most recent entries. The
			// 101st add removes entry 0.
			if ( logData.Count  > MAX_LOG_LINE_NUM ) {
				logData.RemoveAt(0);
			}
		}
		
		string GetHeader(){
			StringBuilder header = new StringBuilder ();
			header.Append ("Build version1.1.2080");
			header.Append ("Plugin version" + SusanooPlugin.GetHash ());
			header.Append ("Master version category 2 " + MasterLoader.GetVersion (2));
			header.Append ("Master version category 3 " + MasterLoader.GetVersion (3));
			header.Append ("Server https://api.studio.example/rest/");
			header.Append ("OS: " + SystemInfo.operatingSystem);
			header.Append ("Device model: " + SystemInfo.deviceModel);
			header.Append ("Start Time: " + logStartTime);
			header.Append ("End Time: " + logEndTime);
			header.Append ("Player Name " + AnimalMain.Instance.UserData.GetPlayerName ());
			header.Append ("Player Id " + AnimalMain.Instance.UserData.GetPlayerId ());
			return header.ToString();
		}
		string GetCurrentTime(){
			return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
		}
		
		bool IsIncludingNgWord(string wordToTest){
			foreach (string ngWord in ngWords) {
				// The match is a plain substring test. With "abc" registered, "xabcx" is rejected.
				if (wordToTest.Contains (ngWord)) {
					return true;
				}
			}

			return false;
		}
		
		public void LogTrace(string traceString){
			if ( IsIncludingNgWord (traceString) ){
				return;
			}
			// NG-word filtering runs before the state check, but lines are stored only while the
			// state is Logging.
			if ( state == State.Logging ){
				AddLogString (traceString);
			}
		}

		/// <summary>
		/// This static handler reads the singleton field directly, so the instance must exist
		/// whenever the callback is registered.
		/// </summary>
		static void LogCallBackHandler(string logString, string stackTrace, LogType type){
			if (!instance.shouldLogDebugLog) {
				return;
			}
			// Only plain Log messages are kept. Warnings, errors and exceptions are ignored.
			if (type != LogType.Log) {
				return;
			}
			if (instance.IsIncludingNgWord (logString)) {
				return;
			}
			string date = DateTime.Now.ToString ("yyyy-MM-dd-HH_mm_ss_fff");
			// Newlines inside the message are replaced with spaces so the message occupies one
			// line before any stack frames are added.
			string log = logString.Replace ("\n", " ");
			if (instance.shouldLogStackTrace) {
				string[] traces = stackTrace.Split ('\n');
				log = '\n' + log + '\n';
				foreach (string trace in traces) {
					// Empty segments from splitting on '\n', such as the one after a trailing
					// newline, are skipped. Each remaining frame becomes an "  at " line.
					if (trace.Length > 0) {
						log = log + "  at " + trace + '\n';
					}
				}
			}
			instance.AddLogString (log);
		}
	}
}
