using System.Collections.Generic;
using UnityEngine;
using Jalsato.Ville.LitJson;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// Plays a recorded battle: the plugin starts from the replay's init data and the recorded
	/// events of "trace" (entries laid out as the real-time update entries: frame, event id,
	/// event code, player id, then the event's values) are put at their frames. Speed steps the
	/// plugin that many frames per Update; Pause holds it.
	/// </summary>
	public class ReplayEngine : BattleEngine
	{
		private readonly List<RtsClient.MultiUpdateCommand> trace = new List<RtsClient.MultiUpdateCommand>();
		private int next;

		public ReplayEngine(string replayData, Battle.Info info, ulong offenseId)
			: base(JsonMapper.ToObject(replayData)["init_data"].ToJson(), null, info, offenseId)
		{
			JsonData entries = JsonMapper.ToObject(replayData)["trace"];
			for (int i = 0; entries != null && i < entries.Count; i++) {
				JsonData entry = entries[i];
				// A recorded update packet holds its entries under "frames".
				if (entry.IsObject) {
					JsonData frames = entry["frames"];
					for (int j = 0; frames != null && j < frames.Count; j++) {
						AddEntry(frames[j]);
					}
				} else {
					AddEntry(entry);
				}
			}
			trace.Sort((a, b) => a.frameNumber.CompareTo(b.frameNumber));
			Speed = 1;
			started = true;
		}

		private void AddEntry(JsonData entry)
		{
			RtsClient.MultiUpdateCommand command = new RtsClient.MultiUpdateCommand();
			command.frameNumber = (int)entry[0];
			command.eventId = (uint)entry[1];
			command.eventCode = (uint)entry[2];
			command.playerId = (ulong)entry[3];
			switch (command.eventCode) {
			case RtsClient.BattleUpdateEventCode.AddObject:
				command.team = (int)entry[4];
				command.masterFieldObjectId = (uint)entry[5];
				command.level = (int)entry[6];
				command.position = ToVector(entry[7]);
				break;
			case RtsClient.BattleUpdateEventCode.AddUnion:
			case RtsClient.BattleUpdateEventCode.AddPointer:
				command.position = ToVector(entry[4]);
				break;
			case RtsClient.BattleUpdateEventCode.LordSkill:
				command.masterFieldObjectId = (uint)entry[4];
				break;
			case RtsClient.BattleUpdateEventCode.AddComment:
				command.position = ToVector(entry[4]);
				command.commentId = (uint)entry[5];
				break;
			}
			trace.Add(command);
		}

		private static Vector3 ToVector(JsonData v)
		{
			return new Vector3((float)v[0], (float)v[1], (float)v[2]);
		}

		/// <summary>Frames per Update: 1, 2 or 4.</summary>
		public int Speed { get; set; }

		public bool Pause { get; set; }

		public int TimeInSeconds
		{
			get { return Frame / System.Math.Max(1, GetFrameRate()); }
		}

		public int DestructionRate
		{
			get { return status.destructionRate; }
		}

		public int DefenseMateria
		{
			get { return status.numMaterias; }
		}

		public int DefenseOrb
		{
			get { return status.numOrbs; }
		}

		public override void Update()
		{
			for (int i = 0; !Pause && i < Speed && !IsFinished; i++) {
				while (next < trace.Count && trace[next].frameNumber <= Frame) {
					Apply(trace[next++]);
				}
				if (!Step()) {
					break;
				}
			}
			RefreshStatus();
			mapEngine.Update(buffer, status.numObjects, projectiles, projectiles.Length);
		}
	}
}
