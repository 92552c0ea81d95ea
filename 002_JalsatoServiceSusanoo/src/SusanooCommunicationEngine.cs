/*
 * Sends server commands one at a time. AddCommand stamps each command with an increasing message
 * id and queues it. Update, on Unity's main thread, starts the next command only when none is in
 * flight. Plain commands go out as a form-encoded HTTP POST through WebClient, while IRtsCommand
 * instances send themselves and report back through OnReceiveRts. Network callbacks may arrive on
 * another thread, so they are wrapped as actions in actionList under a lock and run by the next
 * Update. Failed sends are retried one second apart, and any exception in Update, including the
 * 60-second timeout, goes to ErrorEngine.Fatal.
 */
using Jalsato.Ville;
using Jalsato.Service.Susanoo.ServerAPI;
using System.Collections.Generic;
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using UnityEngine;

namespace Jalsato.Service.Susanoo
{
	using RtsResponse = RtsClient.RtsResponse;

	/// <summary>
	/// 通信エンジンコンポーネント
	/// </summary>
	public sealed class SusanooCommunicationEngine : MonoBehaviour
	{
		#region Certificate
		public class TrustAllCertificatePolicy : System.Net.ICertificatePolicy
		{
			public TrustAllCertificatePolicy()
			{}
			/// <summary>
			/// Accepts a certificate only when the reported problem code is 0, so any validation
			/// problem rejects the connection.
			/// </summary>
			public bool CheckValidationResult(ServicePoint sp, X509Certificate cert, WebRequest req, int problem)
			{
				return problem == 0;//問題のない証明書のみ承認とする
			}
		}
		#endregion

		private const string method = "POST";
		private const float  timeout = 60.0f;
		private const int    maxRetry = 3;
		private const float  retryInterval = 1.0f;

		private List<Action> actionList = new List<Action>();
		private Queue<ICommand> commandQueue = new Queue<ICommand>();
		private HashSet<ICommand> commandsOnTheFly = new HashSet<ICommand>();

		private int messageId = 1;
		/// <summary>
		/// Deadline for the current HTTP request in realtimeSinceStartup seconds; float.MaxValue
		/// means no request is being timed.
		/// </summary>
		private float timeoutTime = float.MaxValue;
		private volatile static SusanooCommunicationEngine instance;

		private SusanooCommunicationEngine() {}

		/// <summary>
		/// Lazily builds a GameObject carrying the engine component; later calls return the same
		/// component until DestroyInstance clears it.
		/// </summary>
		public static SusanooCommunicationEngine GetInstance()
		{
			if(instance == null)
			{
				var go = new GameObject("CommunicationEngine");
				instance = go.AddComponent<SusanooCommunicationEngine>();
			}
			
			return instance;
		}

		public static void DestroyInstance ()
		{
			if (instance != null) {
				UnityEngine.Object.Destroy(instance.gameObject);
				instance = null;
			}
		}

		public void Start() {
			// Sets the policy process-wide before the first Update can send anything.
			System.Net.ServicePointManager.CertificatePolicy = new TrustAllCertificatePolicy();
		}

		public void Update()
		{
			try
			{
				if (Time.realtimeSinceStartup > timeoutTime)
				{
					// Resets the deadline first so the timeout error is raised once, then throws
					// into the catch below.
					timeoutTime = float.MaxValue;
					throw new SusanooException(string.Format("{0} [1]", MasterText.GetText(111000002)), false);
				}

				// Runs callbacks queued by AddAction under the same lock, so the list is not
				// appended to while it is being enumerated.
				lock (this)
				{//foreachはスレッドセーフでない
					foreach (var act in actionList)
					{
						act();
					}
					actionList.Clear();
				}

				// The command stays in commandsOnTheFly through its retries until OnReceive or
				// OnReceiveRts removes it, which blocks the queue until then.
				if (commandQueue.Count > 0 && commandsOnTheFly.Count == 0)
				{
					var command = commandQueue.Dequeue();
					commandsOnTheFly.Add(command);

					var rtsCommand = command as IRtsCommand;
					if (rtsCommand == null)
					{
						Send(command);
					} else
					{
						// The handler is subscribed before Send so it is attached when the
						// response arrives.
						rtsCommand.onReceive += OnReceiveRts;
						rtsCommand.Send();
					}
				}
			}catch(Exception e)
			{
				// Drops the remaining actions so one that threw is not run again next frame.
				actionList.Clear();
				ErrorEngine.Fatal(e);
			}
		}

		public void OnDestroy()
		{
			DestroyInstance ();
		}

		public void AddCommand(ICommand command)
		{
			// The id is used up even when the command is dropped below, so queued ids can skip: if
			// id 5 is dropped, the next queued command has id 6.
			command.SetMessageId(messageId);
			command.RetryCount = 0;
			messageId++;

			if(TutorialEngine.Instance.IsBusy && !AllowedInTutorial(command))
			{
				return;
			}

			commandQueue.Enqueue(command);
		}

		/// <summary>
		/// Only these command types may be queued while TutorialEngine reports it is busy.
		/// </summary>
		public bool AllowedInTutorial(ICommand command)
		{
			return command is TutorialProgressSet
				|| command is PlayerFieldAll
				|| command is PlayerProfileNameSet
				|| command is PlayerMissionStatus;
		}

		private ulong? playerId = null;
		public void SetPlayerId(ulong playerId)
		{
			this.playerId = playerId;
		}
		
		private ICommand retryCommand;
		private void Retry(ICommand command, Exception e = null)
		{
			// RetryCount starts at 0 in AddCommand, so with maxRetry 3 a command is sent at most
			// four times before SusanooException is thrown. Clearing ShouldRetry stops a stale
			// flag from forcing another retry.
			if (command.RetryCount < maxRetry)
			{
				command.ShouldRetry = false;
				command.RetryCount++;

				// One slot is enough because Update keeps only one command in flight.
				retryCommand = command;
				StartCoroutine("ReSend");
			}
			else {
				throw new SusanooException(MasterText.GetText(111000000), e == null ? string.Empty : e.Message+command.RequestPayload(), false);
			}
		}

		private IEnumerator ReSend() {
			yield return new WaitForSeconds (SusanooCommunicationEngine.retryInterval);
			Send (this.retryCommand);
		}

		private void OnReceive(ICommand command, string payload, string request)
		{
			// The command parses the response and decides ShouldRetry; only a final answer may
			// rewrite queued commands and free the in-flight slot.
			command.OnReceive(payload, request);
			if (command.ShouldRetry)
			{
				Retry(command, null);
			}
			else {
				if (command.ShouldModifyCommandsInQueue) {
					command.ModifyQueue (commandQueue);
				}
				commandsOnTheFly.Remove(command);
			}
		}

		private void OnReceiveRts(ICommand command, RtsResponse response)
		{
			// The RTS response is not inspected; the action only frees the in-flight slot on the
			// main thread.
			AddAction(delegate() {
				commandsOnTheFly.Remove(command);
			});
		}

		private void Send(ICommand command)
		{
			string EndPointURI = command.Server + command.EndPoint;
			ErrorEngine.Log("Request: " + command.Server + " " + command.EndPoint + ":" + command.RequestPayload());
			// The body is the single form field "payload" holding the URL-escaped request payload.
			string postData = "payload=" + WWW.EscapeURL(command.RequestPayload());

			using (WebClient webClient = new WebClient()) {
				webClient.Encoding = System.Text.Encoding.UTF8; 
				webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
				webClient.Headers.Add("Accept", "application/json");
				if (playerId != null) {
					// The player header is sent only after SetPlayerId has been called.
					webClient.Headers.Add("X-SU-XUID", playerId.ToString());
				}

				webClient.UploadStringCompleted += Completed;
				// The command rides along as UserState so Completed can recover it, and the
				// deadline starts once the upload begins.
				webClient.UploadStringAsync(new Uri(EndPointURI), null, postData, command);
				timeoutTime = Time.realtimeSinceStartup + timeout;
			}
		}

		private void Completed(object sender, UploadStringCompletedEventArgs e)
		{
			// The whole handling runs in Update. An HTTP 500 throws at once with no retry, other
			// errors go to Retry, and a success is logged and passed to OnReceive.
			AddAction(delegate() {
				timeoutTime = float.MaxValue;
				ICommand command = (ICommand)e.UserState;
				if (e.Cancelled) {
					return;
				}
				else if (e.Error != null) {
					if (e.Error is WebException) {
						WebException we = e.Error as System.Net.WebException;
						if (we != null && we.Response != null && ((HttpWebResponse)we.Response).StatusCode == HttpStatusCode.InternalServerError) {
							throw new SusanooException(MasterText.GetText(111000000), we.Message, false);
						} 
					}
					Retry(command, e.Error);
				}
				else 
				{
					ErrorEngine.Log("Response: " + e.Result);
					OnReceive(command, e.Result, command.RequestPayload());
				}
			});
		}

		private void AddAction(Action action)
		{
			lock (this)
			{//foreachはスレッドセーフでない
				actionList.Add(action);
			}
		}
	}
}
