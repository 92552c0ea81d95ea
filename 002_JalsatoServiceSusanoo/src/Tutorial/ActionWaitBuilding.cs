/*
 * Tutorial step that counts as triggered once the user data holds a field object with the tutorial
 * engine's current field object id, whatever the event or payload.
 */
using UnityEngine;
namespace Jalsato
{
	namespace Service
	{
		namespace Susanoo
		{
			namespace Tutorial
			{
				public class ActionWaitBuilding : ActionBase
				{
					public override void Init()
					{
					}
					public ActionWaitBuilding()
					{
					}
					protected override bool IsTriggered (Event e, object o)
					{
						int fieldObjectId = TutorialEngine.Instance.CurrentFieldObjectId;
						UserData.Map.MapObject buildingObj = AnimalMain.Instance.UserData.FindFieldObject( fieldObjectId );
						return buildingObj != null;
					}
				}
			}
		}
	}
}
