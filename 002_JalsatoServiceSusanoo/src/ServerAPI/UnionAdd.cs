/*
 * Union creation command that spends resources. Its request adds the union settings to the
 * inherited resource snapshots. After a reply it can rewrite the snapshots of other queued
 * resource commands.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class UnionAdd : ResourceCommandBase<UnionAdd.Request, UnionAdd.Response>
	{
		public class Request : ResourceRequest<Request>
		{
			public string union_name;
			public uint master_field_object_id;
			public string message;
			public Union.QualifyType qualify;
			public Union.RequiredTrophy required_trophy;
			public Union.TalkType talk;
			public Union.StyleType style;
		}

		public class Response : ResponseBase<Response>
		{
			public ulong union_id;
			public uint code;
		}

		public override bool ShouldModifyCommandsInQueue
		{
			get {
				return true;
			}
		}

		public override void ModifyQueue (System.Collections.Generic.Queue<ICommand> queue)
		{
			// On a non-zero code, each queued resource command gets this request's orb and crystal
			// spend added to its before and after fields; for example, orb 100 before and 80 after
			// adds 20. Materia is not adjusted, and Convert.ToInt32 throws OverflowException if a
			// difference falls outside the int range.
			if (this.response.code != 0)
			{
				ICommand[] commands = queue.ToArray();
				for (int i = 0; i < commands.Length; i++)
				{
					IResourceCommand beCommand = commands[i] as IResourceCommand;
					if (beCommand == null)
					{
						continue;
					}
					beCommand.AddOrb(System.Convert.ToInt32(this.request.orb_before - this.request.orb_after));
					beCommand.AddCrystal(System.Convert.ToInt32(this.request.crystal_before - this.request.crystal_after));
				}
			}
		}
	}
}
