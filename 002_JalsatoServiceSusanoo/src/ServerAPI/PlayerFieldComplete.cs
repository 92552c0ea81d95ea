/*
 * Reports a finished event on a field layout, giving its event type and time. The response returns
 * soldier_progress as an array of Mission.
 */
namespace Jalsato.Service.Susanoo.ServerAPI
{
    public class PlayerFieldComplete : CommandBase<PlayerFieldComplete.Request, PlayerFieldComplete.Response>
    {
        #region Request class

        /// <summary>
        /// Members take implicit values 0 to 8 in declaration order, so inserting or reordering
        /// members changes the value each one maps to.
        /// </summary>
        public enum EventType
        {
            BuildingConstructionComplete,
            BuildingUpgradeComplete,
            LordUpgradeComplete,
            RuneReparationComplete,
            SoldierUpgradeComplete,
            SpecificSoldierProductionComplete,
            AccumulatedSoldierProductionComplete,
            MissionAcclaimComplete,
            MissionCompleteParameter
        }

        public class Request : RequestBase<Request>
        {
            public ulong field_layout_id;

            public EventType event_type;

            public long event_time;
        }
        #endregion
        #region Response class

        public class Response : ResponseBase<Response>
        {
            public Mission[] soldier_progress;
        }
        #endregion
    }
}
